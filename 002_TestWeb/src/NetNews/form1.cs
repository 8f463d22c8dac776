/*
 * Windows Forms window with a multiline text box and two buttons. The first button connects to the
 * NNTP server named by the NewsServer app setting on port 119 and shows the reply transcript. The
 * second decodes a fixed quoted-printable string as iso-2022-jp and appends it.
 */
namespace NetNews
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using TestWeb;
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		private System.ComponentModel.Container components = null;

		public Form1()
		{
			InitializeComponent();
		}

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

		private void InitializeComponent()
		{
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();

			this.textBox1.Location = new System.Drawing.Point(8, 64);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(584, 192);
			this.textBox1.TabIndex = 0;
			this.textBox1.Text = "";

			this.button1.Location = new System.Drawing.Point(8, 8);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(184, 40);
			this.button1.TabIndex = 1;
			this.button1.Text = "button1";
			this.button1.Click += new System.EventHandler(this.button1_Click);

			this.button2.Location = new System.Drawing.Point(264, 16);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(88, 24);
			this.button2.TabIndex = 2;
			this.button2.Text = "button2";
			this.button2.Click += new System.EventHandler(this.button2_Click);

			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(600, 266);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox1);
			this.Name = "Form1";
			this.Text = "Form1";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The message loop runs on a single-threaded apartment thread, which Windows Forms
		/// requires.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			textBox1.Text = "";
			NNTPClient nntpclient = new NNTPClient();
			string message = "";
			// The greeting is read first. getNews sends GROUP and HEAD, then disconnects, so the
			// client cannot be reused after this click. Without a greeting the failure is shown.
			message += nntpclient.NewsConnect(System.Configuration.ConfigurationManager.AppSettings["NewsServer"], 119);
			if(message.StartsWith("20"))
				message += nntpclient.getNews();
			textBox1.AppendText(message);
		}


		private void button2_Click(object sender, System.EventArgs e)
		{
			string msg = "=1B$B\"(L$>5Bz$H>5Bz9-9p\"#=1B(B";
			byte[] message = QuotedPrintable.GetBytes(msg);

			// QuotedPrintable.GetBytes turns each =XX into one byte, and those bytes are then read
			// as iso-2022-jp text.
			string output = System.Text.Encoding.GetEncoding("iso-2022-jp").GetString(message);

			textBox1.AppendText(output);
		}
	}
}
