using System;
using System.Collections;

namespace AtualizadorBribeNex
{

	/// <summary>
	/// Summary description for LogAtualizacaoBanco.
	/// </summary>
	public class LogAtualizacaoBanco
	{
		//Lista com todas as instruçoes com erro, indexada pelo n do erro.
		private System.Collections.ArrayList listaOcorrencias = new ArrayList();
		public LogAtualizacaoBanco()
		{
		}

		/// <summary>
		/// Entries keep call order; the same statement logged twice appears twice.
		/// </summary>
		public void RegistrarOcorrencia(String sql, System.Exception ex)
		{
			listaOcorrencias.Add(new Ocorrencia(sql, ex));
		}

		public override string ToString()
		{
			string retorno = String.Empty;
			// Each entry becomes the SQL, a line break, the error message and a closing line
			// break, so an empty log gives an empty string.
			foreach(Ocorrencia ocorrencia in listaOcorrencias)
				retorno += ocorrencia.ToString()+ "\r\n";
			return retorno;
		}
	}

	class Ocorrencia
	{
		private String sql;
		private System.Exception excecao;

		public Ocorrencia(String sql, System.Exception ex)
		{
			this.sql = sql;
			this.excecao = ex;
		}

		public override string ToString()
		{
			// Only the exception message is kept in the text; a null exception here throws.
			return sql + "\r\n"+excecao.Message;
		}
	}

	//O objeto mensageiro sera convocado para informar ao usuario quando esta sendo feito na atualizacao do banco.
	public delegate void Mensageiro( String msg, Boolean replace );
}
