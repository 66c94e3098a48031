// Substituto do SQL Server para as execuções e os testes do AtualizadorBribeNex; não é o SQL Server.
// Faz só o que as duas etapas de banco do programa usam: escuta em 127.0.0.1:1433 e fala o TDS 7.4 do
// SqlClient do Mono (PRELOGIN sem criptografia, LOGIN7 com qualquer usuário e senha, lotes SQL e RPC de
// sp_executesql com parâmetros nvarchar). O trabalho é feito pelo SQLite: cada banco é o arquivo
// <Database>.db na pasta dada como argumento (criado vazio se não existir), e
// "backup database @banco to disk = @arquivo" grava uma cópia completa do banco no arquivo indicado.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerSubstituto
{
    public class Program
    {
        //Tipos de pacote do TDS
        private const byte PACOTE_LOTE_SQL = 0x01;
        private const byte PACOTE_RPC = 0x03;
        private const byte PACOTE_RESPOSTA = 0x04;
        private const byte PACOTE_LOGIN7 = 0x10;
        private const byte PACOTE_PRELOGIN = 0x12;

        //Tokens da resposta
        private const byte TOKEN_ERRO = 0xAA;
        private const byte TOKEN_LOGINACK = 0xAD;
        private const byte TOKEN_ENVCHANGE = 0xE3;
        private const byte TOKEN_DONE = 0xFD;
        private const byte TOKEN_DONEPROC = 0xFE;
        private const ushort DONE_ERRO = 0x0002;

        //Colação SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, sem diferenciar maiúsculas, ordenação 52 (página 1252)
        private static readonly byte[] COLACAO = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private static string pastaBancos;

        public static void Main(string[] args)
        {
            pastaBancos = Path.GetFullPath(args[0]);
            TcpListener ouvinte = new TcpListener(IPAddress.Loopback, 1433);
            ouvinte.Start();
            Console.WriteLine("Substituto do SQL Server ouvindo em 127.0.0.1:1433, bancos em " + pastaBancos);
            while (true)
            {
                TcpClient cliente = ouvinte.AcceptTcpClient();
                Thread atendimento = new Thread(() => Atender(cliente));
                atendimento.IsBackground = true;
                atendimento.Start();
            }
        }

        private static void Atender(TcpClient cliente)
        {
            SqliteConnection banco = null;
            try
            {
                NetworkStream rede = cliente.GetStream();
                byte tipo;
                byte[] dados;
                while ((dados = LerMensagem(rede, out tipo)) != null)
                {
                    if (tipo == PACOTE_PRELOGIN)
                    {
                        Enviar(rede, RespostaPrelogin());
                        continue;
                    }

                    MemoryStream resposta = new MemoryStream();
                    BinaryWriter escritor = new BinaryWriter(resposta);
                    byte tokenFim = tipo == PACOTE_RPC ? TOKEN_DONEPROC : TOKEN_DONE;
                    ushort estado = 0;
                    try
                    {
                        if (tipo == PACOTE_LOGIN7)
                            banco = Entrar(dados, escritor);
                        else if (tipo == PACOTE_LOTE_SQL)
                        {
                            // O texto do lote vem em UTF-16 depois de ALL_HEADERS, cujo tamanho está nos 4 primeiros bytes.
                            int inicio = BitConverter.ToInt32(dados, 0);
                            Executar(banco, Encoding.Unicode.GetString(dados, inicio, dados.Length - inicio), new Dictionary<string, string>());
                        }
                        else if (tipo == PACOTE_RPC)
                            ExecutarRpc(banco, dados);
                        else
                            throw new NotSupportedException("Tipo de pacote não suportado: 0x" + tipo.ToString("X2"));
                    }
                    catch (Exception erro)
                    {
                        // A mensagem do SQLite volta ao cliente, que a lança como SqlException.
                        EscreverErro(escritor, tipo == PACOTE_LOGIN7 ? 18456 : 50000, erro.Message);
                        estado = DONE_ERRO;
                    }
                    escritor.Write(tokenFim);
                    escritor.Write(estado);
                    escritor.Write((ushort)0);
                    escritor.Write(0L);
                    Enviar(rede, resposta.ToArray());
                }
            }
            catch (IOException)
            {
                //O cliente fechou a conexão
            }
            finally
            {
                if (banco != null) banco.Dispose();
                cliente.Close();
            }
        }

        /// <summary>
        /// Lê uma mensagem inteira, juntando os pacotes até o que tem o estado EOM
        /// </summary>
        private static byte[] LerMensagem(Stream rede, out byte tipo)
        {
            MemoryStream mensagem = new MemoryStream();
            byte[] cabecalho = new byte[8];
            tipo = 0;
            do
            {
                if (!LerTudo(rede, cabecalho)) return null;
                tipo = cabecalho[0];
                byte[] corpo = new byte[((cabecalho[2] << 8) | cabecalho[3]) - 8];
                if (!LerTudo(rede, corpo)) return null;
                mensagem.Write(corpo, 0, corpo.Length);
            }
            while ((cabecalho[1] & 0x01) == 0);
            return mensagem.ToArray();
        }

        private static bool LerTudo(Stream rede, byte[] buffer)
        {
            int lidos = 0, n;
            while (lidos < buffer.Length)
            {
                if ((n = rede.Read(buffer, lidos, buffer.Length - lidos)) == 0) return false;
                lidos += n;
            }
            return true;
        }

        /// <summary>
        /// Envia uma resposta em pacotes de até 4096 bytes; o último leva o estado EOM
        /// </summary>
        private static void Enviar(Stream rede, byte[] dados)
        {
            int enviados = 0;
            byte numero = 1;
            do
            {
                int tamanho = Math.Min(4088, dados.Length - enviados);
                bool ultimo = enviados + tamanho == dados.Length;
                byte[] pacote = new byte[tamanho + 8];
                pacote[0] = PACOTE_RESPOSTA;
                pacote[1] = (byte)(ultimo ? 0x01 : 0x00);
                pacote[2] = (byte)(pacote.Length >> 8);
                pacote[3] = (byte)pacote.Length;
                pacote[6] = numero++;
                Buffer.BlockCopy(dados, enviados, pacote, 8, tamanho);
                rede.Write(pacote, 0, pacote.Length);
                enviados += tamanho;
            }
            while (enviados < dados.Length);
        }

        /// <summary>
        /// Opções VERSION, ENCRYPTION (não suportada, então não há TLS), INSTOPT e MARS
        /// </summary>
        private static byte[] RespostaPrelogin()
        {
            byte[] opcoes = { 0x00, 0x01, 0x02, 0x04 };
            byte[][] valores = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
            MemoryStream resposta = new MemoryStream();
            int deslocamento = opcoes.Length * 5 + 1;
            for (int i = 0; i < opcoes.Length; i++)
            {
                resposta.Write(new byte[] { opcoes[i], (byte)(deslocamento >> 8), (byte)deslocamento, 0, (byte)valores[i].Length }, 0, 5);
                deslocamento += valores[i].Length;
            }
            resposta.WriteByte(0xFF);
            foreach (byte[] valor in valores) resposta.Write(valor, 0, valor.Length);
            return resposta.ToArray();
        }

        /// <summary>
        /// Abre o banco nomeado no LOGIN7 e escreve as mudanças de ambiente e o LOGINACK
        /// </summary>
        private static SqliteConnection Entrar(byte[] login, BinaryWriter escritor)
        {
            // ibDatabase e cchDatabase ficam nos bytes 68 e 70 do LOGIN7.
            string nomeBanco = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
            SqliteConnection banco = Abrir(nomeBanco);

            EscreverToken(escritor, TOKEN_ENVCHANGE, token =>
            {
                token.Write((byte)1);
                EscreverTexto(token, nomeBanco, false);
                EscreverTexto(token, "master", false);
            });
            EscreverToken(escritor, TOKEN_ENVCHANGE, token =>
            {
                token.Write((byte)7);
                token.Write((byte)COLACAO.Length);
                token.Write(COLACAO);
                token.Write((byte)0);
            });
            EscreverToken(escritor, TOKEN_LOGINACK, token =>
            {
                token.Write((byte)1);
                token.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                EscreverTexto(token, "Microsoft SQL Server", false);
                token.Write(new byte[] { 11, 0, 0, 0 });
            });
            return banco;
        }

        private static SqliteConnection Abrir(string nomeBanco)
        {
            SqliteConnection banco = new SqliteConnection("Data Source=" + Path.Combine(pastaBancos, nomeBanco + ".db"));
            banco.Open();
            return banco;
        }

        /// <summary>
        /// Lê o RPC de sp_executesql: o comando, a declaração dos parâmetros e os valores nvarchar
        /// </summary>
        private static void ExecutarRpc(SqliteConnection banco, byte[] dados)
        {
            // Pula ALL_HEADERS, o nome ou o número do procedimento e as opções.
            int pos = BitConverter.ToInt32(dados, 0);
            int tamanhoNome = BitConverter.ToUInt16(dados, pos);
            pos += 2 + (tamanhoNome == 0xFFFF ? 2 : tamanhoNome * 2) + 2;

            List<string> valores = new List<string>();
            Dictionary<string, string> parametros = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            while (pos < dados.Length)
            {
                string nome = Encoding.Unicode.GetString(dados, pos + 1, dados[pos] * 2);
                pos += 1 + dados[pos] * 2 + 1;
                if (dados[pos] != 0xE7) throw new NotSupportedException("Tipo de parâmetro não suportado: 0x" + dados[pos].ToString("X2"));
                int tamanhoMaximo = BitConverter.ToUInt16(dados, pos + 1);
                pos += 1 + 2 + 5;

                MemoryStream valor = new MemoryStream();
                bool nulo;
                if (tamanhoMaximo == 0xFFFF)
                {
                    // nvarchar(max): tamanho total e pedaços, terminados por um pedaço vazio
                    nulo = BitConverter.ToInt64(dados, pos) == -1;
                    pos += 8;
                    for (int pedaco; !nulo && (pedaco = BitConverter.ToInt32(dados, pos)) != 0; pos += pedaco)
                        valor.Write(dados, pos += 4, pedaco);
                    if (!nulo) pos += 4;
                }
                else
                {
                    int tamanho = BitConverter.ToUInt16(dados, pos);
                    nulo = tamanho == 0xFFFF;
                    pos += 2;
                    if (!nulo)
                    {
                        valor.Write(dados, pos, tamanho);
                        pos += tamanho;
                    }
                }
                string texto = nulo ? null : Encoding.Unicode.GetString(valor.ToArray());
                valores.Add(texto);
                if (valores.Count > 2) parametros[nome] = texto;
            }
            Executar(banco, valores[0], parametros);
        }

        private static void Executar(SqliteConnection banco, string sql, Dictionary<string, string> parametros)
        {
            Match backup = Regex.Match(sql, @"^\s*backup\s+database\s+(@\w+)\s+to\s+disk\s*=\s*(@\w+)\s*$", RegexOptions.IgnoreCase);
            if (backup.Success)
            {
                using (SqliteConnection origem = Abrir(parametros[backup.Groups[1].Value]))
                using (SqliteCommand copia = new SqliteCommand("vacuum into @arquivo", origem))
                {
                    copia.Parameters.AddWithValue("@arquivo", parametros[backup.Groups[2].Value]);
                    copia.ExecuteNonQuery();
                }
                return;
            }

            using (SqliteCommand comando = new SqliteCommand(sql, banco))
            {
                foreach (KeyValuePair<string, string> parametro in parametros)
                    comando.Parameters.AddWithValue(parametro.Key, parametro.Value);
                comando.ExecuteNonQuery();
            }
        }

        private static void EscreverErro(BinaryWriter escritor, int numero, string mensagem)
        {
            EscreverToken(escritor, TOKEN_ERRO, token =>
            {
                token.Write(numero);
                token.Write((byte)1);
                token.Write((byte)16);
                EscreverTexto(token, mensagem, true);
                EscreverTexto(token, "(local)", false);
                EscreverTexto(token, string.Empty, false);
                token.Write(1);
            });
        }

        /// <summary>
        /// Texto em UTF-16 precedido do número de caracteres (2 bytes em US_VARCHAR, 1 em B_VARCHAR)
        /// </summary>
        private static void EscreverTexto(BinaryWriter escritor, string texto, bool longo)
        {
            if (longo) escritor.Write((ushort)texto.Length); else escritor.Write((byte)texto.Length);
            escritor.Write(Encoding.Unicode.GetBytes(texto));
        }

        /// <summary>
        /// Escreve um token com o tamanho do corpo em 2 bytes antes dele
        /// </summary>
        private static void EscreverToken(BinaryWriter escritor, byte token, Action<BinaryWriter> escreverCorpo)
        {
            MemoryStream corpo = new MemoryStream();
            escreverCorpo(new BinaryWriter(corpo));
            escritor.Write(token);
            escritor.Write((ushort)corpo.Length);
            corpo.WriteTo(escritor.BaseStream);
        }
    }
}
