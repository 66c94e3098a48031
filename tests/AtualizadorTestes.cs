/*
 * Tests that run Atualizador.Atualizar against the temporary folders built by Pastas and check the
 * files it leaves behind. Each test instance gets its own Pastas and its own message list, and
 * Dispose deletes the folder afterwards. A test first sets up the application and the zips, then
 * builds the updater, then calls Atualizar with Registrar as the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace AtualizadorBribeNex.Tests
{
    public class AtualizadorTestes : IDisposable
    {
        private readonly Pastas pastas = new Pastas();
        private readonly List<string> mensagens = new List<string>();

        /// <summary>
        /// Ignores the substituir flag and appends every message, so tests can check the last
        /// message or search for one anywhere in the log.
        /// </summary>
        private void Registrar(string msg, bool substituir)
        {
            mensagens.Add(msg);
        }

        private string Ler(string relativo)
        {
            return File.ReadAllText(Path.Combine(pastas.Aplicacao, relativo));
        }

        /// <summary>
        /// The version zip has "da versao" copies of default.htm, _App.config and modelo.xml, and
        /// the patch has its own novo.aspx. The asserts expect the patch copy to win for novo.aspx
        /// and the site copies of those three files to survive. They also expect antigo.aspx and
        /// sub/ to be gone and the old dll to be present in the backup zip.
        /// </summary>
        [Fact]
        public void AtualizaAplicacaoPreservandoArquivosDoSite()
        {
            pastas.MontarAplicacaoEVersao();
            Pastas.CriarZip(Path.Combine(pastas.Trabalho, "patch.zip"), "netinf/novo.aspx", "novo do patch");

            // The arguments mean the patch is applied, while the script and the database backup
            // are skipped.
            pastas.NovoAtualizador(false, true, true).Atualizar(Registrar);

            Assert.Equal("novo do patch", Ler("novo.aspx"));
            Assert.Equal("dll da versao", Ler("bin/novo.dll"));
            Assert.Equal("default do site", Ler("default.htm"));
            Assert.Equal("config do site", Ler("bin/config/_App.config"));
            Assert.Equal("imagem do site", Ler("IMAGEM/imagemFundoSistema_Personalizada.jpg"));
            Assert.Equal("documento do site", Ler("DocumentoModelo.doc"));
            Assert.Equal(new[] { "modelo.xml" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(pastas.Aplicacao, "BIN/MODELOSIMPRESSAO")), Path.GetFileName));
            Assert.Equal("modelo do site", Ler("BIN/MODELOSIMPRESSAO/modelo.xml"));
            Assert.False(File.Exists(Path.Combine(pastas.Aplicacao, "antigo.aspx")));
            Assert.False(Directory.Exists(Path.Combine(pastas.Aplicacao, "sub")));
            // DocumentoModelo.doc was made read-only during setup, so this loop expects the update
            // to clear that flag on every file.
            foreach (string arquivo in Directory.GetFiles(pastas.Aplicacao, "*", SearchOption.AllDirectories))
                Assert.Equal((FileAttributes)0, File.GetAttributes(arquivo) & FileAttributes.ReadOnly);
            Assert.Equal("Fim da atualização.", mensagens[mensagens.Count - 1]);

            string backup = Assert.Single(Directory.GetFiles(pastas.Trabalho, "backup_bribenex_*.zip"));
            using (ZipFile zip = new ZipFile(backup))
            using (StreamReader leitor = new StreamReader(zip.GetInputStream(zip.GetEntry("sub/antigo.dll"))))
                Assert.Equal("dll antiga", leitor.ReadToEnd());
        }

        [Fact]
        public void PrimeiraInstalacaoCriaAPastaDaAplicacaoComOsArquivosDaVersao()
        {
            pastas.MontarAplicacaoEVersao();
            // Only the application folder is removed; versao.zip stays in Trabalho, so this
            // simulates a first install.
            Directory.Delete(pastas.Aplicacao, true);

            pastas.NovoAtualizador(true, true, true).Atualizar(Registrar);

            Assert.Equal("default da versao", Ler("default.htm"));
            Assert.Equal("config da versao", Ler("bin/config/_App.config"));
            Assert.Equal("modelo da versao", Ler("BIN/MODELOSIMPRESSAO/modelo.xml"));
            Assert.Contains("O backup da aplicação foi ignorado.", mensagens);
            Assert.Equal("Fim da atualização.", mensagens[mensagens.Count - 1]);
        }

        [Fact]
        public void ZipAusenteInterrompeAtualizacao()
        {
            // Nothing is created in Trabalho here, so versao.zip is missing and the error message
            // must name its full path.
            ArgumentException erro = Assert.Throws<ArgumentException>(() => pastas.NovoAtualizador(true, true, true).Atualizar(Registrar));
            Assert.Equal("Arquivo não encontrado: " + Path.Combine(pastas.Trabalho, "versao.zip"), erro.Message);
        }

        [Fact]
        public void EntradaForaDaPastaDeTrabalhoEhRecusada()
        {
            // If this entry were extracted into Trabalho, "../" would place it in Raiz, which is
            // why Raiz is checked for fora.txt below.
            Pastas.CriarZip(Path.Combine(pastas.Trabalho, "versao.zip"), "../fora.txt", "fora");

            Assert.Throws<InvalidOperationException>(() => pastas.NovoAtualizador(true, true, true).Atualizar(Registrar));
            Assert.False(File.Exists(Path.Combine(pastas.Raiz, "fora.txt")));
        }

        public void Dispose()
        {
            pastas.Dispose();
        }
    }
}
