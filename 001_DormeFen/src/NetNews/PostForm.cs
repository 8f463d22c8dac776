/*
 * Lets the user write and send a news article. The name, address, groups, subject and body boxes
 * feed NewsArticle.BeforePost, which builds the full article text. That text is shown in a message
 * box, and then sent on its own NNTPClient connection to the NewsServer app setting on port 119.
 * The connection is opened, used for POST, and closed in that order. A greeting not starting with
 * "20" is shown, and nothing is posted.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NetNews
{
	/// <summary>
	/// Summary description for PostForm.
	/// </summary>
	public class PostForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtAddress;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox txtGroups;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txtSubject;
		private System.Windows.Forms.Button btnPostArticle;
		private System.Windows.Forms.TextBox txtBody;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PostForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			this.label1 = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtAddress = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtGroups = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.txtSubject = new System.Windows.Forms.TextBox();
			this.btnPostArticle = new System.Windows.Forms.Button();
			this.txtBody = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(32, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(128, 24);
			this.label1.TabIndex = 0;
			this.label1.Text = "名前(&N)";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(184, 8);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(400, 19);
			this.txtName.TabIndex = 1;
			this.txtName.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(32, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(128, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "メールアドレス(&A)";
			// 
			// txtAddress
			// 
			this.txtAddress.Location = new System.Drawing.Point(184, 40);
			this.txtAddress.Name = "txtAddress";
			this.txtAddress.Size = new System.Drawing.Size(400, 19);
			this.txtAddress.TabIndex = 4;
			this.txtAddress.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(32, 72);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(128, 23);
			this.label3.TabIndex = 5;
			this.label3.Text = "ニュースグループ(&G)";
			// 
			// txtGroups
			// 
			this.txtGroups.Location = new System.Drawing.Point(184, 72);
			this.txtGroups.Name = "txtGroups";
			this.txtGroups.Size = new System.Drawing.Size(400, 19);
			this.txtGroups.TabIndex = 6;
			this.txtGroups.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(32, 104);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(128, 23);
			this.label4.TabIndex = 7;
			this.label4.Text = "題名(&S)";
			// 
			// txtSubject
			// 
			this.txtSubject.Location = new System.Drawing.Point(184, 104);
			this.txtSubject.Name = "txtSubject";
			this.txtSubject.Size = new System.Drawing.Size(400, 19);
			this.txtSubject.TabIndex = 8;
			this.txtSubject.Text = "";
			// 
			// btnPostArticle
			// 
			this.btnPostArticle.Location = new System.Drawing.Point(216, 136);
			this.btnPostArticle.Name = "btnPostArticle";
			this.btnPostArticle.Size = new System.Drawing.Size(224, 24);
			this.btnPostArticle.TabIndex = 9;
			this.btnPostArticle.Text = "送信";
			this.btnPostArticle.Click += new System.EventHandler(this.btnPostArticle_Click);
			// 
			// txtBody
			// 
			this.txtBody.Location = new System.Drawing.Point(8, 168);
			this.txtBody.Multiline = true;
			this.txtBody.Name = "txtBody";
			this.txtBody.Size = new System.Drawing.Size(576, 240);
			this.txtBody.TabIndex = 10;
			this.txtBody.Text = "";
			// 
			// PostForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(592, 414);
			this.Controls.Add(this.txtBody);
			this.Controls.Add(this.btnPostArticle);
			this.Controls.Add(this.txtSubject);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.txtGroups);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.txtAddress);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.label1);
			this.Name = "PostForm";
			this.Text = "PostForm";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// 投稿処理
		/// </summary>
		private void btnPostArticle_Click(object sender, System.EventArgs e)
		{
			//準備
			TestWeb.NewsArticle newart = new TestWeb.NewsArticle();
			// Non-ASCII names and subjects come back as iso-2022-jp encoded words, and body lines
			// starting with "." are doubled. The text already ends with the lone "." line, so Post
			// sends it unchanged.
			String content = newart.BeforePost(
				txtName.Text, txtAddress.Text,
				txtGroups.Text, txtSubject.Text,
				txtBody.Text);

			MessageBox.Show(content);
			
			//投稿
			TestWeb.NNTPClient net = new TestWeb.NNTPClient();
			// Each post opens its own connection and runs connect, POST and QUIT in that order.
			// Post needs the stream opened here. Without a greeting nothing is sent and the
			// failure is shown.
			String greeting = net.NewsConnect(System.Configuration.ConfigurationManager.AppSettings["NewsServer"], 119);
			// NewsConnect returns the exception message instead of throwing and has already closed
			// the socket, so returning here skips NewsDisconnect.
			if(!greeting.StartsWith("20"))
			{
				MessageBox.Show(greeting);
				return;
			}
			net.Post(content);
			net.NewsDisconnect();
		}
	}
}
