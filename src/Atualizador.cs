using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;

namespace AtualizadorBribeNex
{
    /// <summary>
    /// Realiza a atualização do BribeNex
    /// </summary>
    /// <remarks>
    /// Está classe não deve possuir nenhuma dependência com interface gráfico (winform),
    /// geração de relatórios
    /// </remarks>
    public class Atualizador
    {

        #region Variáveis de membro

        private string arquivoAppConfig = string.Empty;
        private string arquivoDefaultHML = string.Empty;
        private string arquivoDocQualidade = string.Empty;
        private string arquivoImagemFundo = string.Empty;
        private string arquivoPatch = string.Empty;
        private string arquivoScript = string.Empty;
        private string arquivoVersao = string.Empty;
        private string diretorioAplicacao = string.Empty;
        private string diretorioAplicacaoDescompactada = string.Empty;
        private string diretorioImagemFundo = string.Empty;
        private string diretorioTrabalho = string.Empty;
        private string diretorioXMLConfiguracao = string.Empty;
        private string nomeBanco = string.Empty;
        private string senha = string.Empty;
        private string servidor = "(local)";
        private string usuario = string.Empty;

        //Controles para ignorar determinadas etapas
        private bool ignorarArquivoPatch = false;
        private bool ignorarArquivoScript = false;
        private bool ignorarArquivoVersao = false;
        private bool ignorarBackupAplicacao = false;
        private bool ignorarBackupBanco = false;

        #endregion Variáveis de membro

        #region Constantes

        //Processos do asp.net 1.1 e 2.0, respectivamente
        private const string PROCESSO_ASPNET = "aspnet_wp.exe";
        private const string PROCESSO_ASPNET_WIN2003 = "w3wp.exe";

        //Subdiretórios onde estão alguns arquivos que devem ser preservados
        private const string SUBDIRETORIO_XML_CONFIGURACAO = @"BIN\MODELOSIMPRESSAO";
        private const string SUBDIRETORIO_IMAGEM_FUNDO = "IMAGEM";

        //Arquivos que estão em SUBDIRETÓRIOS que devem ser preservados
        private const string NOME_IMAGEM_FUNDO = "imagemFundoSistema_Personalizada.jpg";
        private const string NOME_MODELO_DOC_QUALIDADE = "DocumentoModelo.doc";

        #endregion Constantes

        #region Construtores

        /// <summary>
        /// Inicializa uma nova instância da classe Atualizador
        /// </summary>
        /// <param name="arquivoAppConfig">app.config do BribeNex (_app_config)</param>
        /// <param name="arquivoDefaultHML">Arquivo default inicial (default.html)</param>
        /// <param name="arquivoPatch">Zip contendo o patch que será aplicado (patch.zip)</param>
        /// <param name="arquivoScript">Script que será executado na base de dados (atualizacao.sql)</param>
        /// <param name="arquivoVersao">Zip contento os arquivos do BribeNex (versao.zip)</param>
        /// <param name="diretorioAplicacao">Diretório onde a aplicação será instalada (c:\inetpub\wwwroot\netinf)</param>
        /// <param name="diretorioAplicacaoDescompactada">Diretório onde o arquivo versao.zip será descompactado (netinf)</param>
        /// <param name="diretorioTrabalho">Diretório onde o arquivo versao.zip e patch.zip estão</param>
        /// <param name="nomeBanco">Nome do banco de dados</param>
        /// <param name="senha">Senha para acesso ao banco</param>
        /// <param name="servidor">Nome do servidor onde o banco está instalado</param>
        /// <param name="usuario">Usuário para acesso ao banco</param>
        /// <param name="ignorarArquivoPatch">Ignorar a descompactação do arquivo de patch?</param>
        /// <param name="ignorarArquivoScript">Ignorar a execução do arquivo de script na base de dados?</param>
        /// <param name="ignorarArquivoVersao">Ignorar a descompactação do arquivo de versão?</param>
        /// <param name="ignorarBackupAplicacao">Ignorar o backup da aplicação atual?</param>
        /// <param name="ignorarBackupBanco">Ignorar o backup do banco de dados?</param>
        public Atualizador(string arquivoAppConfig, string arquivoDefaultHML, string arquivoPatch, string arquivoScript, string arquivoVersao, string diretorioAplicacao, string diretorioAplicacaoDescompactada, string diretorioTrabalho, string nomeBanco, string senha, string servidor, string usuario, bool ignorarArquivoPatch, bool ignorarArquivoScript, bool ignorarArquivoVersao, bool ignorarBackupAplicacao, bool ignorarBackupBanco)
        {
            //Incialização dos locais dos arquivos
            this.arquivoAppConfig = Path.Combine(diretorioAplicacao, arquivoAppConfig);
            this.arquivoDefaultHML = Path.Combine(diretorioAplicacao, arquivoDefaultHML);
            // Example: diretorioAplicacao "c:\inetpub\wwwroot\netinf" gives
            // "c:\inetpub\wwwroot\netinf\IMAGEM\imagemFundoSistema_Personalizada.jpg".
            this.arquivoImagemFundo = Path.Combine(diretorioAplicacao, Path.Combine(SUBDIRETORIO_IMAGEM_FUNDO, NOME_IMAGEM_FUNDO));
            // The quality template sits directly in the application root, not in a subfolder.
            this.arquivoDocQualidade = Path.Combine(diretorioAplicacao, NOME_MODELO_DOC_QUALIDADE);
            this.arquivoPatch = Path.Combine(diretorioTrabalho, arquivoPatch);
            this.arquivoScript = Path.Combine(diretorioTrabalho, arquivoScript);
            this.arquivoVersao = Path.Combine(diretorioTrabalho, arquivoVersao);

            //Inicialização dos diretórios
            this.diretorioAplicacao = diretorioAplicacao;
            // The folder name is resolved inside the working directory, because the version zip is
            // unpacked there.
            this.diretorioAplicacaoDescompactada = Path.Combine(diretorioTrabalho, diretorioAplicacaoDescompactada);
            this.diretorioImagemFundo = Path.Combine(diretorioAplicacao, SUBDIRETORIO_IMAGEM_FUNDO);
            this.diretorioTrabalho = diretorioTrabalho;
            this.diretorioXMLConfiguracao = Path.Combine(diretorioAplicacao, SUBDIRETORIO_XML_CONFIGURACAO);

            //Inicialização dos dados de conexão com banco
            this.nomeBanco = nomeBanco;
            this.senha = senha;
            this.servidor = servidor;
            this.usuario = usuario;

            //Inicialização do controle da execução das etapas
            this.ignorarArquivoPatch = ignorarArquivoPatch;
            this.ignorarArquivoScript = ignorarArquivoScript;
            this.ignorarArquivoVersao = ignorarArquivoVersao;
            this.ignorarBackupAplicacao = ignorarBackupAplicacao;
            this.ignorarBackupBanco = ignorarBackupBanco;
        }

        #endregion Construtores

        #region Métodos de Membro

        /// <summary>
        /// Apaga o conteúdo do diretório - O diretório permanece
        /// </summary>
        /// <param name="diretorio">Nome completo do diretório. Ex: c:\dados\backup</param>
        private void ApagarConteudoDiretorio(string diretorio)
        {
            // Subfolders are emptied depth-first because Directory.Delete without the recursive
            // flag fails on a folder that is not empty. The root folder itself is kept.
            string[] diretorios = Directory.GetDirectories(diretorio);

            foreach (string caminho in diretorios)
            {
                //Primeiro remove todos os arquivos do diretório atual - Método RECURSIVO
                this.ApagarConteudoDiretorio(caminho);

                //Remove o diretório (quando o conteúdo já estiver limpo)
                Directory.Delete(caminho);
            }

            string[] arquivos = Directory.GetFiles(diretorio);
            foreach (string nome in arquivos) File.Delete(nome);
        }

        /// <summary>
        /// Inicia o processo de atualização
        /// </summary>
        /// <param name="dlgMensageiro">Delegate usado para enviar as mensagens de log</param>
        public void Atualizar(Mensageiro dlgMensageiro)
        {
            //ZIP da nova versão
            if (!this.ignorarArquivoVersao)
            {
                dlgMensageiro("Descompactando arquivo da versão nova...", false);
                // Both zips are unpacked into the working directory. File.Create truncates
                // existing files, so entries in the patch overwrite the matching files from the
                // version. That is why the patch has to come right after the version.
                this.DescompactarArquivo(this.arquivoVersao, this.diretorioTrabalho, true, dlgMensageiro);
            }
            else
            {
                dlgMensageiro("O arquivo zip da versão nova foi ignorado.", false);
            }



            //ZIP do patch
            //Precisa descompactar o patch logo após a versão por que caso contrário o bribenexVersion.xml não vai refletir o patch
            if (!this.ignorarArquivoPatch)
            {
                dlgMensageiro("Descompactando arquivo do patch...", false);
                this.DescompactarArquivo(this.arquivoPatch, this.diretorioTrabalho, true, dlgMensageiro);
            }
            else
            {
                dlgMensageiro("O arquivo zip do patch foi ignorado.", false);
            }

            //Faz o backup de todos os arquivos que são específicos de cada aplicação
            dlgMensageiro("Fazendo backup do arquivo default.htm...", false);
            // These settings files are copied before anything is deleted. They are moved back
            // after the new version has been put in place, so the site keeps its own
            // configuration.
            string backupDefault = this.FazerCopiaSegurancaArquivo(this.arquivoDefaultHML);
            dlgMensageiro("Backup do default.htm com sucesso em: " + backupDefault, false);

            dlgMensageiro("Fazendo backup do arquivo _app.config...", false);
            string backupAppConfig = this.FazerCopiaSegurancaArquivo(this.arquivoAppConfig);
            dlgMensageiro("Backup do _app.config com sucesso em: " + backupAppConfig, false);

            dlgMensageiro("Fazendo backup da imagem de fundo...", false);
            string backupImagemFundo = this.FazerCopiaSegurancaArquivo(this.arquivoImagemFundo);
            dlgMensageiro("Backup da imagem de fundo com sucesso em: " + backupImagemFundo, false);

            dlgMensageiro("Fazendo backup do documento modelo da qualidade...", false);
            string backupDocumentoQualidade = this.FazerCopiaSegurancaArquivo(this.arquivoDocQualidade);
            dlgMensageiro("Backup do documento modelo da qualidade com sucesso em: " + backupDocumentoQualidade, false);

            //o diretório de XML de configuração normalmente está dentro do diretório da Aplicação
            //Quando presente, será movido para o diretório de trabalho
            string backupDiretorioXMLConfiguracao = string.Empty;
            dlgMensageiro("Fazendo backup dos XML de configuração...", false);
            // When the folder is missing, no backup path is recorded, and the restore step below
            // is skipped.
            if (Directory.Exists(this.diretorioXMLConfiguracao))
            {
                // Keeps only the last folder name by cutting the parent path off and stripping the
                // separators. For "...\BIN\MODELOSIMPRESSAO" the parent is "...\BIN", which leaves
                // "MODELOSIMPRESSAO". The backup therefore lands at
                // diretorioTrabalho\MODELOSIMPRESSAO.
                string subDiretorio = this.diretorioXMLConfiguracao.Replace(Directory.GetParent(this.diretorioXMLConfiguracao).FullName, string.Empty).Replace(@"\", string.Empty);
                string destinoBackup = Path.Combine(this.diretorioTrabalho, subDiretorio);

                //Remove o diretório de destino, caso exista
                if (Directory.Exists(destinoBackup)) Directory.Delete(destinoBackup, true);

                // The folder is moved rather than copied because the whole application directory
                // is emptied further down. While the move is in effect, the working directory
                // holds the only copy of these templates.
                Directory.Move(this.diretorioXMLConfiguracao, destinoBackup);
                dlgMensageiro("Backup do XML de configuração com sucesso em: " + destinoBackup, false);
                backupDiretorioXMLConfiguracao = destinoBackup;
            }
            else
            {
                dlgMensageiro("Não foram encontrados arquivos XML de configuração.", false);
            }

            //Faz o backup do banco de dados e da aplicação atual
            if (!this.ignorarBackupBanco)
            {
                dlgMensageiro("Fazendo backup do banco de dados...", false);
                // Ticks makes the file name unique for each run, so earlier backups in the working
                // directory are never overwritten.
                string nomeArquivoBackup = "backup_" + this.nomeBanco + "_" + DateTime.Now.Ticks + ".bck";
                string arquivoBackupBanco = Path.Combine(this.diretorioTrabalho, nomeArquivoBackup);
                this.FazerBackupBanco(this.servidor, this.usuario, this.senha, this.nomeBanco, arquivoBackupBanco);
                dlgMensageiro("Backup do banco gerado com sucesso em: " + arquivoBackupBanco, false);
            }
            else
            {
                dlgMensageiro("O backup do banco de dados foi ignorado.", false);
            }

            dlgMensageiro("Finalizando processos do aspnet...", false);
            // The worker processes are stopped before the backup and the removal, so that files
            // they keep open can be zipped and deleted.
            this.MatarProcesso(PROCESSO_ASPNET);
            this.MatarProcesso(PROCESSO_ASPNET_WIN2003);

            if (!ignorarBackupAplicacao && Directory.Exists(this.diretorioAplicacao))
            {
                dlgMensageiro("Fazendo backup da aplicação atual (pode levar alguns minutos)...", false);
                string nomeArquivoBackupAplicacao = "backup_bribenex_" + DateTime.Now.Ticks + ".zip";
                string arquivoZipBackupAplicacao = Path.Combine(this.diretorioTrabalho, nomeArquivoBackupAplicacao);
                this.FazerBackupAplicacao(this.diretorioAplicacao, arquivoZipBackupAplicacao);
                dlgMensageiro("Backup da aplicação gerado com sucesso em: " + arquivoZipBackupAplicacao, false);
            }
            else
            {
                dlgMensageiro("O backup da aplicação foi ignorado.", false);
            }

            if (Directory.Exists(this.diretorioAplicacao))
            {
                dlgMensageiro("Removendo a aplicação atual (BribeNex)...", false);

                //Remove o conteúdo do diretório da aplicação
                this.ApagarConteudoDiretorio(this.diretorioAplicacao);

                dlgMensageiro("Aplicação removida.", false);
            }

            //Recria o diretório da aplicação caso não exista - os arquivos novos serão inseridos aqui
            if (!Directory.Exists(this.diretorioAplicacao)) Directory.CreateDirectory(this.diretorioAplicacao);

            dlgMensageiro("Copiando os arquivos da nova versão (pode levar alguns minutos)...", false);
            //Copia os arquivos da NOVA versão, para o NOVO local
            this.MoverConteudoDiretorio(this.diretorioAplicacaoDescompactada, this.diretorioAplicacao);
            dlgMensageiro("Arquivos copiados.", false);


            //Restaura os arquivos da aplicação (os que estão em uso)
            if (File.Exists(backupDefault))
            {
                // The file shipped with the new version is discarded in favour of the site's own
                // copy.
                if (File.Exists(this.arquivoDefaultHML)) File.Delete(this.arquivoDefaultHML);
                dlgMensageiro("Restaurando o arquivo default.html...", false);
                File.Move(backupDefault, this.arquivoDefaultHML);
                dlgMensageiro("Arquivo restaurado.", false);
            }
            else
            {
                dlgMensageiro("Backup do arquivo default.html não foi feito. Você vai ter que modificá-lo manualmente.", false);
            }

            //Faz o contrário do "fazer o backup", ou seja, copia do local temporário para o local original
            if (backupDiretorioXMLConfiguracao != null && !backupDiretorioXMLConfiguracao.Equals(string.Empty))
            {
                dlgMensageiro("Restaurando os arquivos XML de configuração...", false);

                // Directory.Move fails if the target exists, so the folder that came with the new
                // version is deleted first. The saved templates then replace it completely.
                if (Directory.Exists(this.diretorioXMLConfiguracao)) Directory.Delete(this.diretorioXMLConfiguracao, true);
                else
                {
                    //gera o diretório e apaga, apenas para disparar uma exception quando necessário
                    Directory.CreateDirectory(this.diretorioXMLConfiguracao);
                    Directory.Delete(this.diretorioXMLConfiguracao, true);
                }

                // This needs the parent BIN folder to exist. The new version supplies it, or the
                // CreateDirectory call above makes it.
                Directory.Move(backupDiretorioXMLConfiguracao, this.diretorioXMLConfiguracao);
                dlgMensageiro("Arquivos restaurados.", false);
            }



            if (File.Exists(backupAppConfig))
            {
                if (File.Exists(this.arquivoAppConfig)) File.Delete(this.arquivoAppConfig);
                dlgMensageiro("Restaurando o arquivo _app.config...", false);
                File.Move(backupAppConfig, this.arquivoAppConfig);
                dlgMensageiro("Arquivo restaurado.", false);
            }
            else
            {
                dlgMensageiro("Backup do arquivo _app.config não foi feito. Você vai ter que modificá-lo manualmente.", false);
            }

            if (File.Exists(backupImagemFundo))
            {
                // The new version may not contain the image folder, so it is created before the
                // image is moved back.
                if (!Directory.Exists(this.diretorioImagemFundo)) Directory.CreateDirectory(this.diretorioImagemFundo);
                if (File.Exists(this.arquivoImagemFundo)) File.Delete(this.arquivoImagemFundo);
                dlgMensageiro("Restaurando a imagem de fundo...", false);
                File.Move(backupImagemFundo, this.arquivoImagemFundo);
                dlgMensageiro("Arquivo restaurado.", false);
            }
            else
            {
                dlgMensageiro("Backup da imagem de fundo não foi feito.", false);
            }

            if (File.Exists(backupDocumentoQualidade))
            {
                // This guards the move in case the application directory is missing.
                if (!Directory.Exists(this.diretorioAplicacao)) Directory.CreateDirectory(this.diretorioAplicacao);
                if (File.Exists(this.arquivoDocQualidade)) File.Delete(this.arquivoDocQualidade);
                dlgMensageiro("Restaurando o modelo de documento da qualidade...", false);
                File.Move(backupDocumentoQualidade, this.arquivoDocQualidade);
                dlgMensageiro("Arquivo restaurado.", false);
            }
            else
            {
                dlgMensageiro("Backup do modelo de documento da qualidade não foi feito.", false);
            }

            if (!this.ignorarArquivoScript)
            {
                dlgMensageiro("Executando o script no banco de dados (pode levar alguns minutos)...", false);
                LogAtualizacaoBanco ocorrencias = this.ExecutarScriptAtualizacaoBanco(this.servidor, this.usuario, this.senha, this.nomeBanco, this.arquivoScript);
                dlgMensageiro("Erros reportados:", false);
                // The log lists each command that failed together with its error. The update
                // carries on even when errors are reported.
                dlgMensageiro(ocorrencias.ToString(), false);
                dlgMensageiro("Fim dos erros.", false);
            }
            else
            {
                dlgMensageiro("O script de atualização foi ignorado.", false);
            }

            dlgMensageiro("Removendo flags read only...", false);
            this.RemoverAtributoReadOnly(this.diretorioAplicacao);
            dlgMensageiro("Removidas.", false);

            dlgMensageiro("Executando o patch... TODO", false);
            this.ExecutarPatch();

            dlgMensageiro("Finalizando processos do aspnet...", false);
            // The workers are stopped again at the end, so that no worker keeps running with the
            // previous files loaded.
            this.MatarProcesso(PROCESSO_ASPNET);
            this.MatarProcesso(PROCESSO_ASPNET_WIN2003);

            dlgMensageiro("Fim da atualização.", false);

        }

        /// <summary>
        /// Descompacta todos os arquivos contidos num zip
        /// </summary>
        /// <param name="arquivoZip">ZIP</param>
        /// <param name="diretorioDestino">Caminho onde os arquivos serão descompactados</param>
        /// <param name="criarDiretorioSeNaoExistir">Indica se, caso necessário, o diretório de destino deve ser criado</param>
        /// <param name="dlgMensageiro">Delegate para envio de message de log</param>
        private void DescompactarArquivo(string arquivoZip, string diretorioDestino, bool criarDiretorioSeNaoExistir, Mensageiro dlgMensageiro)
        {
            Byte[] buffer = new Byte[2048];
            ZipEntry entry;

            if (!File.Exists(arquivoZip)) throw new ArgumentException("Arquivo não encontrado: " + arquivoZip);
            if (!Directory.Exists(diretorioDestino))
                if (criarDiretorioSeNaoExistir) Directory.CreateDirectory(diretorioDestino);
                else throw new InvalidOperationException("Não existe o diretório de destino para descompactar o arquivo. Diretório: " + diretorioDestino + " Arquivo: " + arquivoZip);

            string diretorioBase = Path.GetFullPath(diretorioDestino);
            if (!diretorioBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                diretorioBase += Path.DirectorySeparatorChar;

            FileStream fs = File.OpenRead(arquivoZip);
            using (ZipInputStream inputStream = new ZipInputStream(fs))
            {
                while ((entry = inputStream.GetNextEntry()) != null)
                {
                    // For a directory entry the file name is empty. In that case only the folder
                    // is created and no file is written.
                    string nomeDiretorio = Path.GetDirectoryName(entry.Name);
                    string nomeArquivo = Path.GetFileName(entry.Name);

                    string caminhoEntrada = Path.GetFullPath(Path.Combine(diretorioDestino, entry.Name));
                    string caminhoDiretorio = Path.GetFullPath(Path.Combine(diretorioDestino, nomeDiretorio));
                    // Rejects any entry whose full path would fall outside the destination, such
                    // as a name containing "..\". The base carries a trailing separator, so
                    // "C:\trab2" is not accepted as lying inside "C:\trab". The directory part
                    // gets a separator appended so that entries at the zip root, whose directory
                    // equals the base itself, still pass.
                    if (!caminhoEntrada.StartsWith(diretorioBase, StringComparison.OrdinalIgnoreCase) ||
                        !(caminhoDiretorio + Path.DirectorySeparatorChar).StartsWith(diretorioBase, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidOperationException("Entrada do arquivo compactado fora do diretório de destino. Entrada: " + entry.Name + " Arquivo: " + arquivoZip);

                    if (!Directory.Exists(caminhoDiretorio)) Directory.CreateDirectory(caminhoDiretorio);

                    if (!nomeArquivo.Equals(string.Empty))
                    {
                        using (FileStream outBuffer = File.Create(caminhoEntrada))
                        {
                            //Envia um pouco de informação de progresso...
                            dlgMensageiro(inputStream.Position.ToString("#,###") + " de " + fs.Length.ToString("#,###"), true);

                            int size = 2048;
                            while (true)
                            {
                                // Read returns 0 at the end of the current entry, not at the end
                                // of the zip. The next GetNextEntry call continues from there.
                                size = inputStream.Read(buffer, 0, buffer.Length);
                                if (size > 0) outBuffer.Write(buffer, 0, size); else break;
                            }
                        }
                    }
                }
            }
        }

        private void ExecutarPatch()
        {

        }

        private LogAtualizacaoBanco ExecutarScriptAtualizacaoBanco(string servidor, string usuario, string senha, string nomeBanco, string arquivoScript)
        {
            LogAtualizacaoBanco log = new LogAtualizacaoBanco();
            // The whole script is read up front. A missing file throws before any connection is
            // made.
            string[] comandos = this.ObterComandos(arquivoScript);
            //Executa o script na base de dados
            string strConexao = "Server=" + servidor + ";User Id=" + usuario + ";Pwd=" + senha + ";Database=" + nomeBanco;
            SqlConnection connection = new SqlConnection(strConexao);

            if (comandos != null)
            {
                try
                {
                    // Commands run one at a time on a single connection, in the order they appear
                    // in the file, and without a surrounding transaction.
                    connection.Open();
                    //Arquivo que veio do cliente . Sintaxe: comando go comando go
                    foreach (string comando in comandos)
                    {
                        try
                        {
                            SqlCommand cmd = new SqlCommand(comando, connection);
                            // Each batch gets up to 300 seconds before it times out.
                            cmd.CommandTimeout = 300;
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception erro)
                        {
                            // A failing command is recorded and execution moves on to the next
                            // one. Only a failure to open the connection stops the whole script.
                            log.RegistrarOcorrencia(comando, erro);
                        }
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (connection != null) connection.Close();
                }
            }

            return log;
        }

        private void FazerBackupBanco(string servidor, string usuario, string senha, string nomeBanco, string arquivoDestino)
        {
            string sConnDB = "Server=" + servidor + ";User Id=" + usuario + ";Pwd=" + senha + ";Database=" + nomeBanco;
            SqlConnection db = new SqlConnection(sConnDB);

            try
            {
                // The database name and the file path are passed as parameters instead of being
                // joined into the SQL text. The timeout is 300 seconds.
                string sSql = "backup database @nomeBanco to disk = @arquivoDestino";
                SqlCommand oCmd = new SqlCommand(sSql, db);
                oCmd.Parameters.AddWithValue("@nomeBanco", nomeBanco);
                oCmd.Parameters.AddWithValue("@arquivoDestino", arquivoDestino);
                oCmd.CommandTimeout = 300;
                db.Open();
                oCmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Close is called only when Open succeeded.
                if (db != null && db.State.Equals(ConnectionState.Open))
                    db.Close();
            }
        }

        /// <summary>
        /// Faz o backup de um diretório para um arquivo zip
        /// </summary>
        /// <param name="diretorio">Caminho a ser "zipado"</param>
        /// <param name="arquivoZipDestino">Arquivo zip gerado</param>
        private void FazerBackupAplicacao(string diretorio, string arquivoZipDestino)
        {
            if (!Directory.Exists(diretorio)) throw new ArgumentException("Caminho não encontrado: " + diretorio);

            // Every file of the directory and of its subfolders is listed, so the zip holds the
            // whole application.
            string[] arquivos = Directory.GetFiles(diretorio, "*", SearchOption.AllDirectories);
            using (ZipOutputStream saida = new ZipOutputStream(File.Create(arquivoZipDestino)))
            {
                // Level 9 is the highest compression level SharpZipLib offers.
                saida.SetLevel(9);
                byte[] buffer = new byte[4096];

                foreach (string nome in arquivos)
                {
                    // The entry is named by the path relative to the directory, with "/" separators.
                    ZipEntry entrada = new ZipEntry(ZipEntry.CleanName(nome.Substring(diretorio.Length)));
                    entrada.DateTime = DateTime.Now;

                    saida.PutNextEntry(entrada);

                    using (FileStream fs = File.OpenRead(nome))
                    {
                        int sourceBytes;
                        do
                        {
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            // The last pass writes 0 bytes, which adds nothing to the entry.
                            saida.Write(buffer, 0, sourceBytes);
                        }
                        while (sourceBytes > 0);
                    }
                }

                saida.Finish();
                saida.Close();
            }
        }



        private string FazerCopiaSegurancaArquivo(string origem)
        {
            string destino = Path.Combine(this.diretorioTrabalho, Path.GetFileName(origem));
            // The path is returned even when the source does not exist and nothing was copied.
            // Each restore step decides by checking File.Exists on this path. Every file is stored
            // under its bare file name in the working directory, so the preserved files must all
            // have different names.
            if (File.Exists(origem)) File.Copy(origem, destino, true);
            return destino;
        }

        private void MatarProcesso(string nomeProcesso)
        {
            // GetProcessesByName expects the name without ".exe". This kills every process with
            // that name on the machine, not only the ones serving this site.
            Process[] processos = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(nomeProcesso));
            foreach (Process p in processos) p.Kill();
        }

        private void MoverConteudoDiretorio(string diretorioOrigem, string diretorioDestino)
        {
            //Copiando os diretórios
            string[] diretorios = Directory.GetDirectories(diretorioOrigem);
            string novoCaminho;
            foreach (string caminho in diretorios)
            {
                // Builds the target by cutting the source prefix off the subfolder path. For
                // origem "C:\trab\netinf" and caminho "C:\trab\netinf\bin" the result is destino +
                // "\bin". This relies on diretorioDestino having no trailing separator.
                novoCaminho = diretorioDestino + caminho.Remove(caminho.IndexOf(diretorioOrigem), diretorioOrigem.Length);
                // Directory.Move needs source and target on the same volume, and it leaves the
                // unpacked folder empty afterwards.
                Directory.Move(caminho, novoCaminho);
            }

            //Copiando os arquivos
            string[] arquivos = Directory.GetFiles(diretorioOrigem);
            // File.Move throws if a file of the same name already exists in the target. Callers
            // empty the target before calling this.
            foreach (string nome in arquivos) File.Move(nome, Path.Combine(diretorioDestino, Path.GetFileName(nome)));
        }

        private string[] ObterComandos(string arquivoScript)
        {
            StreamReader stream = null;
            try
            {
                stream = new StreamReader(arquivoScript);
                string comando = stream.ReadToEnd();
                // The script is split on "go" when it has a non-word character on each side, as in
                // "a\ngo\nb", which gives "a" and "b". Those surrounding characters are consumed.
                // A "go" at the very start or end of the file, with nothing before or after it,
                // does not split.
                Regex regex = new Regex(@"\W[Gg][Oo]\W");
                return regex.Split(comando);
            }
            catch
            {
                throw;
            }
            finally
            {
                if (stream != null) stream.Close();
            }
        }

        /// <summary>
        /// Remove o atributo read only de todos os arquivos de um diretório
        /// </summary>
        /// <param name="diretorioBase"></param>
        private void RemoverAtributoReadOnly(string diretorioBase)
        {
            string[] diretorios = Directory.GetDirectories(diretorioBase);
            // Subfolders are handled first, depth-first, and then the files at this level.
            foreach (string d in diretorios) this.RemoverAtributoReadOnly(d);

            string[] arquivos = Directory.GetFiles(diretorioBase);
            FileAttributes atributoAntigo;
            foreach (string caminhoArquivo in arquivos)
            {
                atributoAntigo = File.GetAttributes(caminhoArquivo);
                // Setting Normal replaces every attribute, so flags such as hidden or archive are
                // also cleared on read-only files. Files that are not read-only keep their
                // attributes.
                if ((atributoAntigo & FileAttributes.ReadOnly) != 0)
                    File.SetAttributes(caminhoArquivo, FileAttributes.Normal);
            }
        }

        #endregion Métodos de Membro

    }
}
