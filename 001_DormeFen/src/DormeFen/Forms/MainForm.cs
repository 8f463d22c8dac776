/*
 * Runs the news reader's main window. The constructor reads the login and the comma-separated
 * group list from the application settings. Selecting a group or an article opens a new NNTP
 * connection through Connect, fetches, and disconnects again. Each group keeps its own article
 * dictionary across selections. The thread-node lookup is filled through GetHeaders. The article
 * last shown is kept so the reply button can hand it to a PostForm.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Windows.Forms;
using DormeFen.NNTP;

namespace DormeFen.Forms
{
	/// <summary>
	/// メイン画面
	/// </summary>
	public class MainForm : Form
	{
		/// <summary>
		/// newsgroupのツリー
		/// </summary>
		private System.Windows.Forms.TreeView treeGroups;

		/// <summary>
		/// 記事のツリー
		/// </summary>
		private System.Windows.Forms.TreeView treeArticles;

		/// <summary>
		/// 記事を見せるテキスト
		/// </summary>
		private System.Windows.Forms.TextBox txtArticle;

		/// <summary>
		/// 投稿ボタン
		/// </summary>
		private System.Windows.Forms.Button btnPost;

		/// <summary>
		/// 返信ボタン
		/// </summary>
		private System.Windows.Forms.Button btnReply;

		/// <summary>
		/// newsgroupごとの記事の辞書。次に開いた時は前回のEndから読みます
		/// </summary>
		private Hashtable articleDictionaries=new Hashtable();

		/// <summary>
		/// 記事のキーが記事のidのディレクトリ
		/// </summary>
		private NewsArticleNodeDictionary articleNodeDictionary;

		/// <summary>
		/// 設定の認証
		/// </summary>
		private NewsAuthentication authentication;

		/// <summary>
		/// 見せている記事
		/// </summary>
		private NewsArticle article;

		/// <summary>
		/// コンストラクタです。設定のnewsgroupを並べます
		/// </summary>
		public MainForm(){
			InitializeComponent();
			// Enum.Parse needs AuthType to name one of AuthenticationType's members exactly, such
			// as Plain; a missing or unknown value throws here and the form is never built.
			authentication=new NewsAuthentication(ConfigurationManager.AppSettings["User"],ConfigurationManager.AppSettings["Password"],
				(AuthenticationType)Enum.Parse(typeof(AuthenticationType),ConfigurationManager.AppSettings["AuthType"]));
			// Names are split on commas and trimmed, so "a, b" gives groups a and b; a repeated
			// name adds a second tree node, but its dictionary entry is replaced by a new empty
			// one.
			foreach(string group in ConfigurationManager.AppSettings["NewsGroups"].Split(',')){
				treeGroups.Nodes.Add(new NewsGroupNode(group.Trim()));
				articleDictionaries[group.Trim()]=new NewsArticleDictionary();
			}
		}

		#region Windows フォーム デザイナで生成されたコード
		private void InitializeComponent(){
			this.treeGroups = new System.Windows.Forms.TreeView();
			this.treeArticles = new System.Windows.Forms.TreeView();
			this.txtArticle = new System.Windows.Forms.TextBox();
			this.btnPost = new System.Windows.Forms.Button();
			this.btnReply = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// treeGroups
			// 
			this.treeGroups.Location = new System.Drawing.Point(8, 40);
			this.treeGroups.Name = "treeGroups";
			this.treeGroups.Size = new System.Drawing.Size(200, 520);
			this.treeGroups.TabIndex = 2;
			this.treeGroups.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeGroups_AfterSelect);
			// 
			// treeArticles
			// 
			this.treeArticles.Location = new System.Drawing.Point(216, 40);
			this.treeArticles.Name = "treeArticles";
			this.treeArticles.Size = new System.Drawing.Size(568, 240);
			this.treeArticles.TabIndex = 3;
			this.treeArticles.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeArticles_AfterSelect);
			// 
			// txtArticle
			// 
			this.txtArticle.Location = new System.Drawing.Point(216, 288);
			this.txtArticle.Multiline = true;
			this.txtArticle.Name = "txtArticle";
			this.txtArticle.ReadOnly = true;
			this.txtArticle.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtArticle.Size = new System.Drawing.Size(568, 272);
			this.txtArticle.TabIndex = 4;
			this.txtArticle.Text = "";
			// 
			// btnPost
			// 
			this.btnPost.Location = new System.Drawing.Point(8, 8);
			this.btnPost.Name = "btnPost";
			this.btnPost.Size = new System.Drawing.Size(96, 24);
			this.btnPost.TabIndex = 0;
			this.btnPost.Text = "投稿";
			this.btnPost.Click += new System.EventHandler(this.btnPost_Click);
			// 
			// btnReply
			// 
			this.btnReply.Location = new System.Drawing.Point(112, 8);
			this.btnReply.Name = "btnReply";
			this.btnReply.Size = new System.Drawing.Size(96, 24);
			this.btnReply.TabIndex = 1;
			this.btnReply.Text = "返信";
			this.btnReply.Click += new System.EventHandler(this.btnReply_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(792, 568);
			this.Controls.Add(this.btnReply);
			this.Controls.Add(this.btnPost);
			this.Controls.Add(this.txtArticle);
			this.Controls.Add(this.treeArticles);
			this.Controls.Add(this.treeGroups);
			this.Name = "MainForm";
			this.Text = "DormeFen";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main(){
			// STAThread on Main is required for Windows Forms to run its message loop.
			Application.Run(new MainForm());
		}

		/// <summary>
		/// サーバに繋いで設定の認証をします。繋げなかったら知らせてnullを返します
		/// </summary>
		private NNTPClient Connect(){
			NNTPClient client=new NNTPClient();
			// Port 119 is the standard NNTP port; only the host name comes from settings.
			string msg=client.NewsConnect(ConfigurationManager.AppSettings["NewsServer"],119);
			// Only the exact reply text "not connected" counts as failure, and every caller must
			// check for null and stop.
			if(msg=="not connected"){MessageBox.Show(msg);return null;}
			authentication.DoAuthentication(client);
			return client;
		}

		/// <summary>
		/// newsgroupを選んだら記事のヘッダを読んでツリーにします
		/// </summary>
		private void treeGroups_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e){
			string group=((NewsGroupNode)e.Node).NewsGroupName;
			NewsArticleDictionary articleDictionary=(NewsArticleDictionary)articleDictionaries[group];
			NNTPClient client=Connect();
			if(client==null)return;
			// Clearing comes after Connect succeeds, so an unreachable server leaves the previous
			// thread tree on screen.
			treeArticles.Nodes.Clear();
			client.GetHeaders(group,ref treeArticles,ref articleNodeDictionary,ref articleDictionary);
			client.NewsDisconnect();
			treeArticles.ExpandAll();
		}

		/// <summary>
		/// 記事を選んだらボディを読んで見せます
		/// </summary>
		private void treeArticles_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e){
			// The group node at the root of this tree is not a NewsArticleNode, so selecting it
			// does nothing.
			NewsArticleNode node=e.Node as NewsArticleNode;
			if(node==null)return;
			string body;
			NNTPClient client=Connect();
			if(client==null)return;
			// The body is fetched by Message-ID rather than by number; rebuilding the article from
			// the node's headers lets its Content-Type charset decode the body.
			client.GetBody(node.Article.GetHeaderValue("Message-ID"),out body);
			client.NewsDisconnect();
			article=new NewsArticle(node.Article.GetHeaders(),body);
			txtArticle.Text="From: "+article.GetFrom()+"\r\n"+"Subject: "+article.GetSubject()+"\r\n"+"Date: "+article.GetDate()+"\r\n\r\n"+article.GetDecodedBody();
		}

		private void btnPost_Click(object sender, System.EventArgs e){
			new PostForm().Show();
		}

		private void btnReply_Click(object sender, System.EventArgs e){
			// Reply does nothing until an article has been selected and shown.
			if(article==null)return;
			PostForm postForm=new PostForm();
			postForm.BeforeRepost(article);
			postForm.Show();
		}
	}
}
