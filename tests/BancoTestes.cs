using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Mono.Data.Sqlite;
using Xunit;

namespace AtualizadorBribeNex.Tests
{
    /// <summary>
    /// As etapas de banco da atualização contra o substituto do SQL Server (stubs/SqlServer).
    /// </summary>
    public class BancoTestes : IDisposable
    {
        private readonly Pastas pastas = new Pastas();
        private readonly Process servidor;

        public BancoTestes()
        {
            string bancos = Path.Combine(pastas.Raiz, "bancos");
            Directory.CreateDirectory(bancos);
            Consultar(Path.Combine(bancos, "BribeNex.db"), "create table cliente (nome text); insert into cliente values ('primeiro')");

            // Both the assembly path and the folder are quoted so that paths with spaces stay as
            // single arguments.
            ProcessStartInfo inicio = new ProcessStartInfo("mono", "\"" + typeof(SqlServerSubstituto.Program).Assembly.Location + "\" \"" + bancos + "\"");
            inicio.UseShellExecute = false;
            inicio.RedirectStandardOutput = true;
            servidor = Process.Start(inicio);
            Assert.StartsWith("Substituto do SQL Server ouvindo", servidor.StandardOutput.ReadLine());
        }

        /// <summary>
        /// Returns the first column of every row, joined by commas, for example "primeiro,segundo";
        /// it returns an empty string when there are no rows.
        /// </summary>
        private static string Consultar(string arquivo, string sql)
        {
            using (SqliteConnection conexao = new SqliteConnection("Data Source=" + arquivo))
            using (SqliteCommand comando = new SqliteCommand(sql, conexao))
            {
                conexao.Open();
                List<string> linhas = new List<string>();
                using (SqliteDataReader leitor = comando.ExecuteReader())
                    while (leitor.Read()) linhas.Add(Convert.ToString(leitor[0]));
                return string.Join(",", linhas);
            }
        }

        [Fact]
        public void BackupDoBancoEScriptComUmComandoInvalido()
        {
            pastas.MontarAplicacaoEVersao();
            // There are four batches separated by GO, and the third is not valid SQL; the test
            // expects the fourth batch still to run after the third fails.
            File.WriteAllText(Path.Combine(pastas.Trabalho, "script.sql"),
                "insert into cliente (nome) values ('segundo')\nGO\nisto não é sql\nGO\ncreate table nova (id integer)\nGO\ninsert into nova values (1)\n");
            List<string> mensagens = new List<string>();

            // The arguments skip the patch but run both the database backup and the script.
            pastas.NovoAtualizador(true, false, false).Atualizar((msg, substituir) => mensagens.Add(msg));

            string banco = Path.Combine(pastas.Raiz, "bancos/BribeNex.db");
            Assert.Equal("primeiro,segundo", Consultar(banco, "select nome from cliente order by rowid"));
            Assert.Equal("1", Consultar(banco, "select id from nova"));
            Assert.Contains(mensagens, m => m.StartsWith("isto não é sql\r\n") && m.Contains("syntax error"));
            Assert.Equal("Fim da atualização.", mensagens[mensagens.Count - 1]);

            string backup = Assert.Single(Directory.GetFiles(pastas.Trabalho, "backup_BribeNex_*.bck"));
            // The backup holds only "primeiro" and no table "nova", so it must have been taken
            // before the script ran.
            Assert.Equal("primeiro", Consultar(backup, "select nome from cliente"));
            Assert.Equal("", Consultar(backup, "select name from sqlite_master where name = 'nova'"));
        }

        public void Dispose()
        {
            // WaitForExit makes sure the process is gone before the folder holding its .db files
            // is deleted.
            servidor.Kill();
            servidor.WaitForExit();
            pastas.Dispose();
        }
    }
}
