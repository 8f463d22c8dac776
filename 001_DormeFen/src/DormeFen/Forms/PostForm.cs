/*
 * A form for writing a news article and sending it to the server named by the NewsServer app
 * setting on port 119. BeforeRepost can first fill the groups, subject and quoted body from an
 * existing article, and it sets refes and repost. The click handler then builds a NewsArticle from
 * the text boxes and adds References when repost is set. It connects, posts, disconnects and shows
 * the collected server replies.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using DormeFen.NNTP;

namespace DormeFen.Forms
{
	/// <summary>
	/// ポスト画面
	/// </summary>
	public class PostForm : Form
	{
		/// <summary>
		/// 名前付けるラベル
		/// </summary>
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// アドレスつけるラベル
		/// </summary>
		private System.Windows.Forms.Label label2;
		
		/// <summary>
		/// 行かせるところつけるラベル
		/// </summary>
		private System.Windows.Forms.Label label3;
		
		/// <summary>
		/// タイトルつけるラベル
		/// </summary>
		private System.Windows.Forms.Label label4;

		/// <summary>
		/// ポストするボタン
		/// </summary>
		private System.Windows.Forms.Button btnPostArticle;
		
		/// <summary>
		/// 名前書くテキスト
		/// </summary>
		private System.Windows.Forms.TextBox txtName;
		
		/// <summary>
		/// アドレス書くテキスト
		/// </summary>
		private System.Windows.Forms.TextBox txtAddress;
		
		/// <summary>
		/// 行かせるところ書くテキスト
		/// </summary>
		private System.Windows.Forms.TextBox txtGroups;
		
		/// <summary>
		/// タイトル書くテキスト
		/// </summary>
		private System.Windows.Forms.TextBox txtSubject;
		
		/// <summary>
		/// 記事本文書くテキスト
		/// </summary>
		private System.Windows.Forms.TextBox txtBody;


		/// <summary>
		/// 必要なデザイナ変数
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// 追加フィールド。再投稿用の内容が設定されたらTrueになる。
		/// </summary>
		private bool repost=false;

		/// <summary>
		/// 再投稿をする時のためのReferencesを保存します
		/// </summary>
		private string refes;

		/// <summary>
		/// コンストラクタです
		/// </summary>
		public PostForm(){
			InitializeComponent();
		}

		/// <summary>
		/// 使っているリソースを解放する
		/// </summary>
		/// <param name="disposing">管理対象リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
		protected override void Dispose(bool disposing){
			// The designer container is disposed only on an explicit Dispose, not when finalizing.
			if(disposing&&components!=null){
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent(){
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
		/// 投稿ボタンのメソッド
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnPostArticle_Click(object sender, System.EventArgs e) {
			//記事ヘッダ、タイトルとか記事本体を渡してアーティクル作る
			NewsArticle na=new NewsArticle(txtName.Text,txtAddress.Text,txtGroups.Text,txtSubject.Text,txtBody.Text);
			//再投稿の場合
			if(repost)na.SetHeader("References",refes);
			//ポスト用に暗号化したり作ったり
			string post=na.BeforePost();

			//サーバ接続ともろもろロジック
			string msg="";
			// A fresh client is used for each post, so nothing is kept open between posts.
			NNTPClient client=new NNTPClient();
			// msg starts empty, so it equals "not connected" only when NewsConnect fails;
			// otherwise it holds the server greeting.
			msg+=client.NewsConnect(System.Configuration.ConfigurationManager.AppSettings["NewsServer"],119);
			//繋げなかったら送らずに知らせて、書いた記事はこのウィンドウに残します
			if(msg=="not connected"){MessageBox.Show(msg);return;}
			// Post sends the article only after a 340 reply; otherwise it returns just the POST
			// exchange, and the disconnect below still runs.
			msg+=client.Post(post);
			msg+=client.NewsDisconnect();
			// The form closes after this whether or not the server accepted the article.
			MessageBox.Show(msg);
			//このウィンドウを閉じます
			this.Close();
		}

		/// <summary>
		/// ここから再投稿(Re:)用のメソッド
		/// </summary>
		/// <param name="article"></param>
		public void BeforeRepost(NewsArticle article){
			string mid=article.GetHeaderValue("Message-ID");
			if(article.ContainsKey("References")){
				// Chains the parent's References with its Message-ID, so "<a@x>" plus "<b@y>"
				// gives "<a@x> <b@y>".
				refes=article.GetHeaderValue("References")+" "+mid;
			} else {
				refes=mid;
			}
			string grps=article.GetHeaderValue("Newsgroups");
			string subj="Re: "+article.GetSubject();
			string body=article.GetDecodedBody();
			string from=article.GetFrom();
			
			// Prefixes "> " to each line that ends in CRLF, so "a\r\n\r\nb" becomes "> a\r\n>
			// \r\nb"; a last line without CRLF is not quoted.
			body=Regex.Replace(body,"(?<pattern>[^\r]*\r\n)","> ${pattern}");
			//本文に引用分を付加
			body=from+" さんは、"+"\r\n"+"Message-ID"+mid+"\r\n"+"で、以下のように述べました。"+"\r\n"+body;
			txtGroups.Text=grps;
			txtSubject.Text=subj;
			txtBody.Text=body;

			// Set last so the click handler adds refes as the References header.
			repost=true;
		}
	}//ポスト画面のクラス
}
