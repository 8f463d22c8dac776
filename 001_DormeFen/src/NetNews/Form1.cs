using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using TestWeb;

namespace NetNews
{
	/// <summary>
	/// Form1 の概要の説明。
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button btnPost;
		private PostForm postForm;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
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

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.btnPost = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(8, 64);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(584, 192);
			this.textBox1.TabIndex = 0;
			this.textBox1.Text = "";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(8, 8);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(184, 40);
			this.button1.TabIndex = 1;
			this.button1.Text = "button1";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// btnPost
			// 
			this.btnPost.Location = new System.Drawing.Point(248, 8);
			this.btnPost.Name = "btnPost";
			this.btnPost.Size = new System.Drawing.Size(208, 40);
			this.btnPost.TabIndex = 2;
			this.btnPost.Text = "Post";
			this.btnPost.Click += new System.EventHandler(this.btnPost_Click);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(600, 266);
			this.Controls.Add(this.btnPost);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox1);
			this.Name = "Form1";
			this.Text = "Form1";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		/// <summary>
		/// テスト
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			textBox1.Text = "";
			TestWeb.NNTPClient nntpc = new TestWeb.NNTPClient();

			String tmp = "";
			// NewsConnect must run first. getNews uses the same stream and then closes it. The
			// text shown is the greeting plus the session transcript, or the reason it failed.
			tmp += nntpc.NewsConnect(System.Configuration.ConfigurationManager.AppSettings["NewsServer"], 119);
			// Runs on the UI thread, so the window stops responding until the server has answered
			// every command.
			if(tmp.StartsWith("20"))
				tmp += nntpc.getNews();

			textBox1.AppendText(tmp);
		}

		private void btnPost_Click(object sender, System.EventArgs e)
		{
			// Each click creates a new PostForm. Earlier windows stay open, but the field refers
			// only to the latest one.
			postForm = new PostForm();
			postForm.Show();
		}
	}
}
