/*
 * Builds a unique temporary root that contains an "aplicacao" folder and a "trabalho" folder, used
 * as the installed site and the update's working folder. MontarAplicacaoEVersao fills the
 * application with site-specific files and writes a version zip whose contents differ from them.
 * NovoAtualizador points an Atualizador at these folders. Dispose clears file attributes first and
 * then deletes the whole root.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace AtualizadorBribeNex.Tests
{
    /// <summary>
    /// Uma pasta temporária com a aplicação instalada e a pasta de trabalho de uma atualização.
    /// </summary>
    public class Pastas : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits without hyphens, so every instance gets its own
        /// root and tests do not share files.
        /// </summary>
        public readonly string Raiz = Path.Combine(Path.GetTempPath(), "atualizador_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// These are computed from Raiz on each access; the constructor is what creates the
        /// folders.
        /// </summary>
        public string Aplicacao { get { return Path.Combine(Raiz, "aplicacao"); } }
        public string Trabalho { get { return Path.Combine(Raiz, "trabalho"); } }

        public Pastas()
        {
            Directory.CreateDirectory(Aplicacao);
            Directory.CreateDirectory(Trabalho);
        }

        public static void Escrever(string arquivo, string texto)
        {
            // Creates any missing parent folders, so nested paths such as "bin/config/_App.config"
            // can be written in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
            File.WriteAllText(arquivo, texto);
        }

        /// <summary>Cria um zip com pares de nome da entrada e conteúdo.</summary>
        public static void CriarZip(string arquivo, params string[] nomesEConteudos)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(arquivo)))
            {
                // Arguments come in name/content pairs. For example, ("a/b.txt", "x") writes one
                // entry "a/b.txt" with the UTF-8 bytes of "x".
                for (int i = 0; i < nomesEConteudos.Length; i += 2)
                {
                    zip.PutNextEntry(new ZipEntry(nomesEConteudos[i]));
                    byte[] dados = Encoding.UTF8.GetBytes(nomesEConteudos[i + 1]);
                    zip.Write(dados, 0, dados.Length);
                }
            }
        }

        /// <summary>A aplicação instalada, com os arquivos próprios do site, e o zip da versão nova.</summary>
        public void MontarAplicacaoEVersao()
        {
            // default.htm, _App.config and modelo.xml also appear in the zip with "da versao"
            // content, so a test can tell which copy survived. antigo.aspx and sub/antigo.dll
            // exist only in the application folder.
            Escrever(Path.Combine(Aplicacao, "default.htm"), "default do site");
            Escrever(Path.Combine(Aplicacao, "bin/config/_App.config"), "config do site");
            Escrever(Path.Combine(Aplicacao, "IMAGEM/imagemFundoSistema_Personalizada.jpg"), "imagem do site");
            Escrever(Path.Combine(Aplicacao, "DocumentoModelo.doc"), "documento do site");
            Escrever(Path.Combine(Aplicacao, "BIN/MODELOSIMPRESSAO/modelo.xml"), "modelo do site");
            Escrever(Path.Combine(Aplicacao, "antigo.aspx"), "antigo");
            Escrever(Path.Combine(Aplicacao, "sub/antigo.dll"), "dll antiga");
            // This read-only file lets tests check that the update clears the flag.
            File.SetAttributes(Path.Combine(Aplicacao, "DocumentoModelo.doc"), FileAttributes.ReadOnly);

            CriarZip(Path.Combine(Trabalho, "versao.zip"),
                "netinf/default.htm", "default da versao",
                "netinf/bin/config/_App.config", "config da versao",
                "netinf/BIN/MODELOSIMPRESSAO/modelo.xml", "modelo da versao",
                "netinf/novo.aspx", "novo da versao",
                "netinf/bin/novo.dll", "dll da versao");
        }

        public Atualizador NovoAtualizador(bool ignorarArquivoPatch, bool ignorarArquivoScript, bool ignorarBackupBanco)
        {
            // Only the three flags vary between tests; every other argument, including the two
            // fixed false values, stays the same.
            return new Atualizador(@"bin\config\_App.config", "default.htm", "patch.zip", "script.sql", "versao.zip",
                Aplicacao, "netinf", Trabalho, "BribeNex", "senha", "(local)", "sa",
                ignorarArquivoPatch, ignorarArquivoScript, false, false, ignorarBackupBanco);
        }

        public void Dispose()
        {
            // Directory.Delete fails on read-only files such as DocumentoModelo.doc, so every file
            // is set to Normal first.
            foreach (string arquivo in Directory.GetFiles(Raiz, "*", SearchOption.AllDirectories))
                File.SetAttributes(arquivo, FileAttributes.Normal);
            Directory.Delete(Raiz, true);
        }
    }
}
