/*
 * Collects folders, package and script file names, database credentials and skip flags from text
 * boxes, then hands them to Atualizador and runs it on the UI thread when button1 is clicked.
 * Progress arrives through a Mensageiro delegate bound to MostrarMensagem, which appends to the
 * log box and pumps the message loop so the form repaints during the run. The log text and
 * ultimaMsg are the state these methods share. SalvarLog writes the log text to a new file in the
 * working folder after a successful run or on demand.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace AtualizadorBribeNex
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox cpoArquivoScript;
		private System.Windows.Forms.TextBox cpoArquivoPatch;
		private System.Windows.Forms.TextBox cpoArquivoVersao;
		private System.Windows.Forms.TextBox cpoDiretorioTrabalho;
		private System.Windows.Forms.TextBox cpoDiretorioBribeNex;
		private System.Windows.Forms.TextBox cpoArquivoAppConfig;
		private System.Windows.Forms.TextBox cpoArquivoDefaultHTML;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabConfirmacaoCaminhos;
		private System.Windows.Forms.TextBox cpoUsuarioSGDB;
		private System.Windows.Forms.TextBox cpoNomeBanco;
		private System.Windows.Forms.TextBox cpoSenhaSGBD;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TextBox cpoDiretorioAplicacaoDescompactada;
		private System.Windows.Forms.TextBox cpoServidor;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.TabPage tabLog;
		private System.Windows.Forms.TextBox cpoLog;
		private System.Windows.Forms.CheckBox cpoIgnorarArquivoVersao;
		private System.Windows.Forms.CheckBox cpoIgnorarArquivoPatch;
		private System.Windows.Forms.CheckBox cpoIgnorarArquivoScript;
		private System.Windows.Forms.CheckBox cpoIgnorarBackupBanco;
		private System.Windows.Forms.Button btnSalvarLog;
		/// <summary>
		/// Text of the most recent replacing message while it is still the last entry in the log;
		/// any non-replacing message resets it to empty.
		/// </summary>
		private string ultimaMsg = string.Empty;
		private System.Windows.Forms.CheckBox cpoIgnorarBackupAplicacao;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Application.ThreadException is a static event, so this form's handler receives any
			// exception left unhandled on the UI thread, including the one rethrown by
			// button1_Click.
			System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(this.Application_ThreadException);
			// These Validating handlers are attached here rather than in InitializeComponent;
			// setting e.Cancel keeps focus in the field until its value passes.
			this.cpoDiretorioTrabalho.Validating += new System.ComponentModel.CancelEventHandler(this.cpoDiretorioTrabalho_Validating);
			this.cpoDiretorioBribeNex.Validating += new System.ComponentModel.CancelEventHandler(this.cpoDiretorioBribeNex_Validating);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabConfirmacaoCaminhos = new System.Windows.Forms.TabPage();
			this.cpoIgnorarBackupAplicacao = new System.Windows.Forms.CheckBox();
			this.btnSalvarLog = new System.Windows.Forms.Button();
			this.cpoIgnorarBackupBanco = new System.Windows.Forms.CheckBox();
			this.cpoIgnorarArquivoScript = new System.Windows.Forms.CheckBox();
			this.cpoIgnorarArquivoPatch = new System.Windows.Forms.CheckBox();
			this.cpoIgnorarArquivoVersao = new System.Windows.Forms.CheckBox();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.cpoServidor = new System.Windows.Forms.TextBox();
			this.cpoDiretorioAplicacaoDescompactada = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.cpoSenhaSGBD = new System.Windows.Forms.TextBox();
			this.cpoUsuarioSGDB = new System.Windows.Forms.TextBox();
			this.cpoNomeBanco = new System.Windows.Forms.TextBox();
			this.cpoArquivoAppConfig = new System.Windows.Forms.TextBox();
			this.cpoArquivoDefaultHTML = new System.Windows.Forms.TextBox();
			this.cpoArquivoScript = new System.Windows.Forms.TextBox();
			this.cpoArquivoPatch = new System.Windows.Forms.TextBox();
			this.cpoArquivoVersao = new System.Windows.Forms.TextBox();
			this.cpoDiretorioTrabalho = new System.Windows.Forms.TextBox();
			this.cpoDiretorioBribeNex = new System.Windows.Forms.TextBox();
			this.tabLog = new System.Windows.Forms.TabPage();
			this.cpoLog = new System.Windows.Forms.TextBox();
			this.tabControl1.SuspendLayout();
			this.tabConfirmacaoCaminhos.SuspendLayout();
			this.tabLog.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabConfirmacaoCaminhos);
			this.tabControl1.Controls.Add(this.tabLog);
			this.tabControl1.Location = new System.Drawing.Point(8, 8);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(520, 360);
			this.tabControl1.TabIndex = 0;
			// 
			// tabConfirmacaoCaminhos
			// 
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoIgnorarBackupAplicacao);
			this.tabConfirmacaoCaminhos.Controls.Add(this.btnSalvarLog);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoIgnorarBackupBanco);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoIgnorarArquivoScript);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoIgnorarArquivoPatch);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoIgnorarArquivoVersao);
			this.tabConfirmacaoCaminhos.Controls.Add(this.label12);
			this.tabConfirmacaoCaminhos.Controls.Add(this.label11);
			this.tabConfirmacaoCaminhos.Controls.Add(this.label10);
			this.tabConfirmacaoCaminhos.Controls.Add(this.label9);
			this.tabConfirmacaoCaminhos.Controls.Add(this.label8);
			this.tabConfirmacaoCaminhos.Controls.Add(this.label7);
			this.tabConfirmacaoCaminhos.Controls.Add(this.label6);
			this.tabConfirmacaoCaminhos.Controls.Add(this.label5);
			this.tabConfirmacaoCaminhos.Controls.Add(this.label4);
			this.tabConfirmacaoCaminhos.Controls.Add(this.label3);
			this.tabConfirmacaoCaminhos.Controls.Add(this.label2);
			this.tabConfirmacaoCaminhos.Controls.Add(this.label1);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoServidor);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoDiretorioAplicacaoDescompactada);
			this.tabConfirmacaoCaminhos.Controls.Add(this.button1);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoSenhaSGBD);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoUsuarioSGDB);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoNomeBanco);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoArquivoAppConfig);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoArquivoDefaultHTML);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoArquivoScript);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoArquivoPatch);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoArquivoVersao);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoDiretorioTrabalho);
			this.tabConfirmacaoCaminhos.Controls.Add(this.cpoDiretorioBribeNex);
			this.tabConfirmacaoCaminhos.Location = new System.Drawing.Point(4, 22);
			this.tabConfirmacaoCaminhos.Name = "tabConfirmacaoCaminhos";
			this.tabConfirmacaoCaminhos.Size = new System.Drawing.Size(512, 334);
			this.tabConfirmacaoCaminhos.TabIndex = 0;
			this.tabConfirmacaoCaminhos.Text = "Confirmação de Caminhos";
			// 
			// cpoIgnorarBackupAplicacao
			// 
			this.cpoIgnorarBackupAplicacao.Location = new System.Drawing.Point(328, 272);
			this.cpoIgnorarBackupAplicacao.Name = "cpoIgnorarBackupAplicacao";
			this.cpoIgnorarBackupAplicacao.Size = new System.Drawing.Size(176, 16);
			this.cpoIgnorarBackupAplicacao.TabIndex = 26;
			this.cpoIgnorarBackupAplicacao.Text = "Ignorar backup da aplicação";
			// 
			// btnSalvarLog
			// 
			this.btnSalvarLog.Location = new System.Drawing.Point(424, 296);
			this.btnSalvarLog.Name = "btnSalvarLog";
			this.btnSalvarLog.Size = new System.Drawing.Size(72, 24);
			this.btnSalvarLog.TabIndex = 25;
			this.btnSalvarLog.Text = "Salvar Log";
			this.btnSalvarLog.Click += new System.EventHandler(this.btnSalvarLog_Click);
			// 
			// cpoIgnorarBackupBanco
			// 
			this.cpoIgnorarBackupBanco.Location = new System.Drawing.Point(328, 248);
			this.cpoIgnorarBackupBanco.Name = "cpoIgnorarBackupBanco";
			this.cpoIgnorarBackupBanco.Size = new System.Drawing.Size(176, 16);
			this.cpoIgnorarBackupBanco.TabIndex = 16;
			this.cpoIgnorarBackupBanco.Text = "Ignorar backup do banco";
			// 
			// cpoIgnorarArquivoScript
			// 
			this.cpoIgnorarArquivoScript.Location = new System.Drawing.Point(440, 192);
			this.cpoIgnorarArquivoScript.Name = "cpoIgnorarArquivoScript";
			this.cpoIgnorarArquivoScript.Size = new System.Drawing.Size(64, 16);
			this.cpoIgnorarArquivoScript.TabIndex = 11;
			this.cpoIgnorarArquivoScript.Text = "Ignorar";
			// 
			// cpoIgnorarArquivoPatch
			// 
			this.cpoIgnorarArquivoPatch.Location = new System.Drawing.Point(440, 144);
			this.cpoIgnorarArquivoPatch.Name = "cpoIgnorarArquivoPatch";
			this.cpoIgnorarArquivoPatch.Size = new System.Drawing.Size(64, 16);
			this.cpoIgnorarArquivoPatch.TabIndex = 7;
			this.cpoIgnorarArquivoPatch.Text = "Ignorar";
			// 
			// cpoIgnorarArquivoVersao
			// 
			this.cpoIgnorarArquivoVersao.Location = new System.Drawing.Point(440, 120);
			this.cpoIgnorarArquivoVersao.Name = "cpoIgnorarArquivoVersao";
			this.cpoIgnorarArquivoVersao.Size = new System.Drawing.Size(64, 16);
			this.cpoIgnorarArquivoVersao.TabIndex = 5;
			this.cpoIgnorarArquivoVersao.Text = "Ignorar";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(8, 304);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(56, 16);
			this.label12.TabIndex = 24;
			this.label12.Text = "Senha";
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(8, 280);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(56, 16);
			this.label11.TabIndex = 23;
			this.label11.Text = "Usuário";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(8, 256);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(56, 16);
			this.label10.TabIndex = 22;
			this.label10.Text = "Banco";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 232);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(56, 16);
			this.label9.TabIndex = 21;
			this.label9.Text = "Servidor";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 168);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(56, 16);
			this.label8.TabIndex = 20;
			this.label8.Text = "Unzip";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 192);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(56, 16);
			this.label7.TabIndex = 19;
			this.label7.Text = "Script";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 144);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(56, 16);
			this.label6.TabIndex = 18;
			this.label6.Text = "Patch";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 120);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(56, 16);
			this.label5.TabIndex = 17;
			this.label5.Text = "Versão";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 96);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(56, 16);
			this.label4.TabIndex = 16;
			this.label4.Text = "Dir.";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 64);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(56, 16);
			this.label3.TabIndex = 15;
			this.label3.Text = "AppConfig";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 14;
			this.label2.Text = "Default";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 16);
			this.label1.TabIndex = 13;
			this.label1.Text = "Dir.Apl.";
			// 
			// cpoServidor
			// 
			this.cpoServidor.Enabled = false;
			this.cpoServidor.Location = new System.Drawing.Point(72, 232);
			this.cpoServidor.Name = "cpoServidor";
			this.cpoServidor.Size = new System.Drawing.Size(200, 20);
			this.cpoServidor.TabIndex = 12;
			this.cpoServidor.Text = "localhost (só funciona na máquina local)";
			// 
			// cpoDiretorioAplicacaoDescompactada
			// 
			this.cpoDiretorioAplicacaoDescompactada.BackColor = System.Drawing.SystemColors.Window;
			this.cpoDiretorioAplicacaoDescompactada.ForeColor = System.Drawing.SystemColors.WindowText;
			this.cpoDiretorioAplicacaoDescompactada.Location = new System.Drawing.Point(112, 168);
			this.cpoDiretorioAplicacaoDescompactada.Name = "cpoDiretorioAplicacaoDescompactada";
			this.cpoDiretorioAplicacaoDescompactada.Size = new System.Drawing.Size(320, 20);
			this.cpoDiretorioAplicacaoDescompactada.TabIndex = 8;
			this.cpoDiretorioAplicacaoDescompactada.Text = "SGE_TESTE_";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(328, 296);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 24);
			this.button1.TabIndex = 20;
			this.button1.Text = "button1";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// cpoSenhaSGBD
			// 
			this.cpoSenhaSGBD.Location = new System.Drawing.Point(72, 304);
			this.cpoSenhaSGBD.Name = "cpoSenhaSGBD";
			this.cpoSenhaSGBD.PasswordChar = '*';
			this.cpoSenhaSGBD.Size = new System.Drawing.Size(136, 20);
			this.cpoSenhaSGBD.TabIndex = 15;
			this.cpoSenhaSGBD.Text = "SENHA";
			// 
			// cpoUsuarioSGDB
			// 
			this.cpoUsuarioSGDB.Location = new System.Drawing.Point(72, 280);
			this.cpoUsuarioSGDB.Name = "cpoUsuarioSGDB";
			this.cpoUsuarioSGDB.Size = new System.Drawing.Size(136, 20);
			this.cpoUsuarioSGDB.TabIndex = 14;
			this.cpoUsuarioSGDB.Text = "sa";
			// 
			// cpoNomeBanco
			// 
			this.cpoNomeBanco.Location = new System.Drawing.Point(72, 256);
			this.cpoNomeBanco.Name = "cpoNomeBanco";
			this.cpoNomeBanco.Size = new System.Drawing.Size(136, 20);
			this.cpoNomeBanco.TabIndex = 13;
			this.cpoNomeBanco.Text = "BribeNex";
			// 
			// cpoArquivoAppConfig
			// 
			this.cpoArquivoAppConfig.Enabled = false;
			this.cpoArquivoAppConfig.Location = new System.Drawing.Point(112, 64);
			this.cpoArquivoAppConfig.Name = "cpoArquivoAppConfig";
			this.cpoArquivoAppConfig.Size = new System.Drawing.Size(320, 20);
			this.cpoArquivoAppConfig.TabIndex = 2;
			this.cpoArquivoAppConfig.Text = "bin\\config\\_App.config";
			// 
			// cpoArquivoDefaultHTML
			// 
			this.cpoArquivoDefaultHTML.Enabled = false;
			this.cpoArquivoDefaultHTML.Location = new System.Drawing.Point(112, 40);
			this.cpoArquivoDefaultHTML.Name = "cpoArquivoDefaultHTML";
			this.cpoArquivoDefaultHTML.Size = new System.Drawing.Size(320, 20);
			this.cpoArquivoDefaultHTML.TabIndex = 1;
			this.cpoArquivoDefaultHTML.Text = "default.htm";
			// 
			// cpoArquivoScript
			// 
			this.cpoArquivoScript.Location = new System.Drawing.Point(112, 192);
			this.cpoArquivoScript.Name = "cpoArquivoScript";
			this.cpoArquivoScript.Size = new System.Drawing.Size(320, 20);
			this.cpoArquivoScript.TabIndex = 10;
			this.cpoArquivoScript.Text = "_ScriptSQLServer.sql";
			// 
			// cpoArquivoPatch
			// 
			this.cpoArquivoPatch.Location = new System.Drawing.Point(112, 144);
			this.cpoArquivoPatch.Name = "cpoArquivoPatch";
			this.cpoArquivoPatch.Size = new System.Drawing.Size(320, 20);
			this.cpoArquivoPatch.TabIndex = 6;
			this.cpoArquivoPatch.Text = "Patch3100.zip";
			// 
			// cpoArquivoVersao
			// 
			this.cpoArquivoVersao.Location = new System.Drawing.Point(112, 120);
			this.cpoArquivoVersao.Name = "cpoArquivoVersao";
			this.cpoArquivoVersao.Size = new System.Drawing.Size(320, 20);
			this.cpoArquivoVersao.TabIndex = 4;
			this.cpoArquivoVersao.Text = "BribeNex3100_Homologado.zip";
			// 
			// cpoDiretorioTrabalho
			// 
			this.cpoDiretorioTrabalho.Location = new System.Drawing.Point(72, 96);
			this.cpoDiretorioTrabalho.Name = "cpoDiretorioTrabalho";
			this.cpoDiretorioTrabalho.Size = new System.Drawing.Size(360, 20);
			this.cpoDiretorioTrabalho.TabIndex = 3;
			this.cpoDiretorioTrabalho.Text = "c:\\selsalia\\migracao3100";
			// 
			// cpoDiretorioBribeNex
			// 
			this.cpoDiretorioBribeNex.Location = new System.Drawing.Point(72, 16);
			this.cpoDiretorioBribeNex.Name = "cpoDiretorioBribeNex";
			this.cpoDiretorioBribeNex.Size = new System.Drawing.Size(360, 20);
			this.cpoDiretorioBribeNex.TabIndex = 0;
			this.cpoDiretorioBribeNex.Text = "c:\\bribenex";
			// 
			// tabLog
			// 
			this.tabLog.Controls.Add(this.cpoLog);
			this.tabLog.Location = new System.Drawing.Point(4, 22);
			this.tabLog.Name = "tabLog";
			this.tabLog.Size = new System.Drawing.Size(512, 334);
			this.tabLog.TabIndex = 1;
			this.tabLog.Text = "Log";
			// 
			// cpoLog
			// 
			this.cpoLog.Location = new System.Drawing.Point(8, 8);
			this.cpoLog.Multiline = true;
			this.cpoLog.Name = "cpoLog";
			this.cpoLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.cpoLog.Size = new System.Drawing.Size(496, 320);
			this.cpoLog.TabIndex = 0;
			this.cpoLog.Text = "";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(536, 373);
			this.Controls.Add(this.tabControl1);
			this.Name = "Form1";
			this.Text = "Form1";
			this.tabControl1.ResumeLayout(false);
			this.tabConfirmacaoCaminhos.ResumeLayout(false);
			this.tabLog.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			System.Windows.Forms.Application.Run(new Form1());
		}

		private void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			// Only the exception message is shown; the full trace reaches the log only for
			// failures inside button1_Click.
			System.Windows.Forms.MessageBox.Show(this, e.Exception.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			// A non-empty log needs confirmation before a new run: No returns with nothing
			// changed, and Yes clears the log first.
			if(!this.cpoLog.Text.Equals(string.Empty))
			{
				DialogResult resultado = MessageBox.Show(this, "O log será descartado. Deseja continuar?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
				if(resultado == DialogResult.No)
					return;
				else
					this.cpoLog.Clear();
			}
			Mensageiro mensageiro = new Mensageiro(this.MostrarMensagem);
			// Arguments are positional and must follow Atualizador's constructor order. The server
			// is passed as the literal "(local)", so the disabled cpoServidor box has no effect.
			Atualizador atualizador = new Atualizador(this.cpoArquivoAppConfig.Text, this.cpoArquivoDefaultHTML.Text,
														this.cpoArquivoPatch.Text, this.cpoArquivoScript.Text, this.cpoArquivoVersao.Text,
														this.cpoDiretorioBribeNex.Text, this.cpoDiretorioAplicacaoDescompactada.Text, this.cpoDiretorioTrabalho.Text,
														this.cpoNomeBanco.Text, this.cpoSenhaSGBD.Text, "(local)", this.cpoUsuarioSGDB.Text, cpoIgnorarArquivoPatch.Checked,
														cpoIgnorarArquivoScript.Checked, cpoIgnorarArquivoVersao.Checked, cpoIgnorarBackupAplicacao.Checked, cpoIgnorarBackupBanco.Checked);
			// Showing the log tab before the run lets each message be seen as MostrarMensagem adds
			// it.
			this.tabControl1.SelectedTab = this.tabLog;
			// MostrarMensagem pumps messages, so the button stays off until this run ends.
			this.button1.Enabled = false;
			try
			{
				atualizador.Atualizar(mensageiro);
			}
			catch(Exception exc)
			{
				// On failure the stack trace goes into the log and the exception is rethrown to
				// Application_ThreadException, which shows a message box. The log file below is
				// then not written; "Salvar Log" saves what is on screen.
				this.cpoLog.Text += "\r\n" + exc.ToString();
				throw;
			}
			finally
			{
				this.button1.Enabled = true;
			}

			// Reached only when Atualizar returns normally.
			this.SalvarLog();
		}

		private void btnSalvarLog_Click(object sender, System.EventArgs e)
		{
			this.SalvarLog();
		}

		/// <summary>
		/// Grava o texto do log na pasta de trabalho
		/// </summary>
		private void SalvarLog()
		{
			// Ticks of the current time give each call a distinct file name, so earlier logs are
			// kept; StreamWriter would overwrite a file that already had the name.
			string arquivoLog = "log_atualizacao_bribenex_"+System.DateTime.Now.Ticks+".txt";
			// A relative working folder resolves against the process's current directory.
			arquivoLog = System.IO.Path.Combine(this.cpoDiretorioTrabalho.Text, arquivoLog);
			using(System.IO.StreamWriter escritor = new System.IO.StreamWriter(arquivoLog))
			{
				escritor.Write(this.cpoLog.Text);
				escritor.Close();
			}

		}

		private void cpoDiretorioTrabalho_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The working folder holds the zips and the script, and receives the backups and the log.
			if(!System.IO.Directory.Exists(this.cpoDiretorioTrabalho.Text))
			{
				MessageBox.Show(this, "O diretório de trabalho não existe: " + this.cpoDiretorioTrabalho.Text, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.Cancel = true;
			}
		}

		private void cpoDiretorioBribeNex_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The application folder may not exist yet: Atualizar creates it.
			if(this.cpoDiretorioBribeNex.Text.Equals(string.Empty))
			{
				MessageBox.Show(this, "Informe o diretório da aplicação.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Example: the log is "A\r\nB\r\n" and ultimaMsg is "B" from an earlier replacing call. A
		/// replacing "C" finds "B" at index 3, removes "B\r\n", sets ultimaMsg to "C" and appends
		/// it, leaving "A\r\nC\r\n".
		/// </summary>
		private void MostrarMensagem(string msg, bool substituir)
		{
			if(substituir)
			{
				// A replacing message cuts the log from the last place ultimaMsg appears to the
				// end, so it overwrites the previous replacing message instead of stacking below
				// it. After a non-replacing message ultimaMsg is empty and nothing is cut.
				if(!this.ultimaMsg.Equals(string.Empty))
				{
					int posicaoInicio = this.cpoLog.Text.LastIndexOf(this.ultimaMsg);
					this.cpoLog.Text = this.cpoLog.Text.Remove(posicaoInicio, this.cpoLog.Text.Length-posicaoInicio);
				}
				this.ultimaMsg = msg;
			}
			else
				this.ultimaMsg = string.Empty;
			this.cpoLog.Text += msg + "\r\n";
			// DoEvents repaints the log and handles pending input while the long run blocks the UI
			// thread.
			System.Windows.Forms.Application.DoEvents();
		}
	}
}
