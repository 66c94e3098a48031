/*
 * Drives Form1 the way a user would: it fills the form's private controls through reflection, then
 * clicks the update button. All three skip boxes are checked, so only the file step runs. The test
 * checks that the button stays disabled while log text arrives, that the log is written to a file
 * automatically, and that btnSalvarLog writes a second identical file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AtualizadorBribeNex.Tests
{
    public class Form1Testes : IDisposable
    {
        private readonly Pastas pastas = new Pastas();
        private readonly Form1 janela = new Form1();

        /// <summary>
        /// Reads a private instance field of Form1 by name and casts it to T; the name must match
        /// the field exactly.
        /// </summary>
        private T Controle<T>(string nome)
        {
            return (T)typeof(Form1).GetField(nome, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(janela);
        }

        [Fact]
        public void AtualizacaoPelaJanelaGravaOLogESalvarLogGravaOutro()
        {
            pastas.MontarAplicacaoEVersao();
            Controle<TextBox>("cpoDiretorioBribeNex").Text = pastas.Aplicacao;
            Controle<TextBox>("cpoDiretorioTrabalho").Text = pastas.Trabalho;
            Controle<TextBox>("cpoArquivoVersao").Text = "versao.zip";
            Controle<TextBox>("cpoDiretorioAplicacaoDescompactada").Text = "netinf";
            Controle<CheckBox>("cpoIgnorarArquivoPatch").Checked = true;
            Controle<CheckBox>("cpoIgnorarArquivoScript").Checked = true;
            Controle<CheckBox>("cpoIgnorarBackupBanco").Checked = true;
            janela.Show();
            Button botao = Controle<Button>("button1");
            bool habilitadoDuranteAAtualizacao = false;
            // The flag is ORed on every change to the log, so it becomes true if the button was
            // enabled at any point while log text was being written.
            Controle<TextBox>("cpoLog").TextChanged += delegate { habilitadoDuranteAAtualizacao |= botao.Enabled; };

            botao.PerformClick();

            Assert.False(habilitadoDuranteAAtualizacao);
            Assert.True(botao.Enabled);

            string log = Controle<TextBox>("cpoLog").Text;
            Assert.Contains("Fim da atualização.", log);
            Assert.Equal("default do site", File.ReadAllText(Path.Combine(pastas.Aplicacao, "default.htm")));
            string arquivo = Assert.Single(Directory.GetFiles(pastas.Trabalho, "log_atualizacao_bribenex_*.txt"));
            Assert.Equal(log, File.ReadAllText(arquivo));

            // PerformClick does nothing unless the button can be selected, so the tab that holds
            // btnSalvarLog has to be shown first.
            Controle<TabControl>("tabControl1").SelectedIndex = 0;
            Controle<Button>("btnSalvarLog").PerformClick();

            string[] arquivos = Directory.GetFiles(pastas.Trabalho, "log_atualizacao_bribenex_*.txt");
            // Two files with the same pattern show that saving creates a new file and does not
            // overwrite the automatic one.
            Assert.Equal(2, arquivos.Length);
            foreach (string a in arquivos) Assert.Equal(log, File.ReadAllText(a));
        }

        public void Dispose()
        {
            janela.Dispose();
            pastas.Dispose();
        }
    }
}
