/*
 * Drives the news reader's forms against a live news server on localhost. Private fields and
 * handlers are reached through reflection, and a timer closes any modal message boxes. The tests
 * rely on seeded articles in the test group: a root article, a reply to it, and a cancelled
 * article whose number is missing. Other tests post articles and read the group's last article
 * back to check the encoding.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DormeFen.Forms;
using DormeFen.NNTP;
using Xunit;

public class DormeFenTests
{
	const string Group = "microsoft.public.jp.excel";
	const string Root = "<exFQfNHiFHA.2916@TK2MSFTNGP14.phx.gbl>";
	const string Reply = "<reply1.seed@localdomain>";
	const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

	/// <summary>
	/// Reads a private instance field by name; with a wrong name GetField returns null and the call
	/// fails.
	/// </summary>
	static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, Private).GetValue(owner);
	}

	/// <summary>Runs the action while a timer closes the modal message boxes it opens.</summary>
	static void ClosingMessageBoxes(Action action)
	{
		// A Windows Forms timer ticks on the message loop that a modal box keeps running, so it
		// can close the box while action is blocked. ToArray copies the forms first because
		// closing one changes OpenForms.
		using (Timer timer = new Timer { Interval = 200 })
		{
			timer.Tick += delegate { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray()) f.Close(); };
			timer.Start();
			action();
		}
	}

	static void Handle(object form, string handler, EventArgs args)
	{
		// Handlers get a null sender.
		ClosingMessageBoxes(() => form.GetType().GetMethod(handler, Private).Invoke(form, new object[] { null, args }));
	}

	static MainForm OpenGroup()
	{
		MainForm form = new MainForm();
		// First throws when the test group is not among the configured groups.
		TreeNode group = Field<TreeView>(form, "treeGroups").Nodes.Cast<NewsGroupNode>().First(n => n.NewsGroupName == Group);
		Handle(form, "treeGroups_AfterSelect", new TreeViewEventArgs(group));
		return form;
	}

	static NewsArticleNode OpenArticle(MainForm form, string id)
	{
		NewsArticleNode node = Field<NewsArticleNodeDictionary>(form, "articleNodeDictionary").GetNewsArticleNode(id);
		Handle(form, "treeArticles_AfterSelect", new TreeViewEventArgs(node));
		return node;
	}

	static NNTPClient Connect()
	{
		NNTPClient client = new NNTPClient();
		client.NewsConnect(Nntp.Server, 119);
		return client;
	}

	static NewsArticle LastArticle()
	{
		NNTPClient client = Connect();
		client.sendMessage("GROUP " + Group);
		string article;
		// In the GROUP reply "211 count first last name" the fourth field is the last number, so
		// "211 5 1 7 g" fetches article 7; the assert checks that a 220 reply followed.
		Assert.Contains("\r\n220 ", client.GetArticle(client.getMessage().Split(' ')[3], out article));
		client.NewsDisconnect();
		// Splits at the first blank line: the head keeps its final CRLF and the body starts after
		// the four separator characters.
		int blank = article.IndexOf("\r\n\r\n");
		return new NewsArticle(article.Substring(0, blank + 2), article.Substring(blank + 4));
	}

	[Fact]
	public void MainFormListsTheConfiguredGroups()
	{
		TreeView groups = Field<TreeView>(new MainForm(), "treeGroups");
		Assert.Equal(new[] { Group, "local.test", "private.test" }, groups.Nodes.Cast<NewsGroupNode>().Select(n => n.NewsGroupName));
	}

	[Fact]
	public void SelectingAGroupThreadsRepliesAndSkipsMissingNumbers()
	{
		MainForm form = OpenGroup();
		NewsArticleNodeDictionary nodes = Field<NewsArticleNodeDictionary>(form, "articleNodeDictionary");

		Assert.Same(nodes.GroupNode, Field<TreeView>(form, "treeArticles").Nodes[0]);
		Assert.Same(nodes.GroupNode, nodes.GetNewsArticleNode(Root).Parent);
		Assert.Same(nodes.GetNewsArticleNode(Root), nodes.GetNewsArticleNode(Reply).Parent);
		Assert.Null(nodes.GetNewsArticleNode("<cancelled.seed@localdomain>"));
		// Number 3 is the cancelled article, so its slot stays empty and MakeTree skips it.
		Assert.Null(((NewsArticleDictionary)Field<System.Collections.Hashtable>(form, "articleDictionaries")[Group]).GetNewsArticle(3));

		MainForm offline = null;
		// With an unresolvable server name, opening the group must leave the article tree empty
		// rather than throw.
		Nntp.Unreachable(() => offline = OpenGroup());
		Assert.Empty(Field<TreeView>(offline, "treeArticles").Nodes);
	}

	[Fact]
	public void ASecondVisitFetchesOnlyTheNewArticles()
	{
		NewsArticleDictionary articles = new NewsArticleDictionary();
		NewsArticleNodeDictionary nodes = null;
		TreeView tree = new TreeView();
		string first = null, second = null;
		ClosingMessageBoxes(() => { NNTPClient c = Connect(); first = c.GetHeaders(Group, ref tree, ref nodes, ref articles); c.NewsDisconnect(); });
		// The second fetch must start at this End, so with End 7 it sends HEAD 7 and then HEAD 8
		// for the one new article.
		int end = articles.End;
		NNTPClient client = Connect();
		client.Post(new NewsArticle("新", "new@example.jp", Group, "新しい記事", "本文").BeforePost());
		client.NewsDisconnect();
		ClosingMessageBoxes(() => { NNTPClient c = Connect(); second = c.GetHeaders(Group, ref tree, ref nodes, ref articles); c.NewsDisconnect(); });

		Assert.Contains("HEAD " + articles.Start + "\r\n", first);
		Assert.Equal(new[] { "HEAD " + end, "HEAD " + (end + 1) }, Regex.Matches(second, "^HEAD \\d+", RegexOptions.Multiline).Cast<Match>().Select(m => m.Value));
		// The new article has no References, so it becomes the group node's last child, while the
		// reply stays under the root.
		Assert.Equal("新しい記事", nodes.GroupNode.Nodes.Cast<TreeNode>().Last().Text);
		Assert.Same(nodes.GetNewsArticleNode(Reply), nodes.GetNewsArticleNode(Root).Nodes[0]);
	}

	[Fact]
	public void SelectingAnArticleShowsItDecoded()
	{
		MainForm form = OpenGroup();
		OpenArticle(form, Reply);

		string text = Field<TextBox>(form, "txtArticle").Text;
		Assert.StartsWith("From: 山田 太郎 <taro@example.jp>\r\nSubject: Re: セルの書式について\r\nDate: " + DateTime.Now.Year + "年", text);
		Assert.Contains("\r\n\r\n書式設定で日付を選びます。\r\n", text);
	}

	[Fact]
	public void PostFormPostsTheEncodedArticle()
	{
		string subject = "投稿テスト " + Guid.NewGuid();
		PostForm form = new PostForm();
		Field<TextBox>(form, "txtName").Text = "鈴木";
		Field<TextBox>(form, "txtAddress").Text = "suzuki@example.jp";
		Field<TextBox>(form, "txtGroups").Text = Group;
		Field<TextBox>(form, "txtSubject").Text = subject;
		// A leading dot and a bare LF check dot-stuffing and line ends: the body must come back
		// with CRLF and a single dot.
		Field<TextBox>(form, "txtBody").Text = ".点で始まる行\n二行目";
		// When the server can't be reached the post form must stay open.
		Nntp.Unreachable(() => Handle(form, "btnPostArticle_Click", EventArgs.Empty));
		Assert.False(form.IsDisposed);
		Handle(form, "btnPostArticle_Click", EventArgs.Empty);

		NewsArticle article = LastArticle();
		Assert.Equal(subject, article.GetSubject());
		Assert.Equal("\"鈴木\" <suzuki@example.jp>", article.GetFrom());
		Assert.StartsWith(".点で始まる行\r\n二行目\r\n", article.GetDecodedBody());
	}

	[Fact]
	public void ReplyQuotesTheArticleAndChainsItsReferences()
	{
		MainForm form = OpenGroup();
		OpenArticle(form, Reply);
		// Called without Handle since only a non-modal PostForm opens; the newest PostForm is
		// taken as that one.
		form.GetType().GetMethod("btnReply_Click", Private).Invoke(form, new object[] { null, EventArgs.Empty });
		PostForm post = Application.OpenForms.OfType<PostForm>().Last();
		Assert.Equal("Re: Re: セルの書式について", Field<TextBox>(post, "txtSubject").Text);
		Field<TextBox>(post, "txtName").Text = "返信者";
		Field<TextBox>(post, "txtAddress").Text = "re@example.jp";
		Handle(post, "btnPostArticle_Click", EventArgs.Empty);

		NewsArticle reply = LastArticle();
		Assert.Equal("Re: Re: セルの書式について", reply.GetSubject());
		// References must be the replied article's References followed by its own Message-ID.
		Assert.Equal(Root + " " + Reply, reply.GetHeaderValue("References"));
		Assert.Contains("\r\n> 書式設定で日付を選びます。\r\n", reply.GetDecodedBody());
	}

	[Fact]
	public void AnArticleWithoutCharsetKeepsItsBodyForReply()
	{
		// With no Content-Type the body, dot line included, comes back unchanged, and BeforeRepost
		// must still accept the article.
		NewsArticle article = new NewsArticle("Subject: plain\r\nMessage-ID: <plain@x>\r\n", "plain text\r\n.\r\n");
		Assert.Equal("plain text\r\n.\r\n", article.GetDecodedBody());
		new PostForm().BeforeRepost(article);
	}

	static string OpenPrivateGroup(string password)
	{
		NNTPClient client = Connect();
		new NewsAuthentication("newsuser", password, AuthenticationType.Plain).DoAuthentication(client);
		client.sendMessage("GROUP private.test");
		string reply = client.getMessage();
		client.NewsDisconnect();
		return reply;
	}

	[Fact]
	public void PlainAuthenticationOpensPrivateGroupsOnlyWithTheRightPassword()
	{
		Assert.StartsWith("211", OpenPrivateGroup("newspass"));
		// A wrong password must get a 4xx refusal of the private group instead of 211.
		Assert.StartsWith("4", OpenPrivateGroup("wrong"));
	}

	[Fact]
	public void GetNewsReadsTheFixedArticleDecoded()
	{
		NNTPClient client = Connect();
		string text = client.getNews();
		Assert.Contains("\r\nセルの書式について\r\n", text);
		Assert.Contains("\r\nセルの書式を日付にするには？\r\n", text);
		Assert.EndsWith("秒\r\n", text);
	}

	[Fact]
	public void AnErrorReplyGivesAnEmptyBody()
	{
		NNTPClient client = Connect();
		string body;
		// 430 is the no-such-article reply, and the body must then be empty.
		Assert.Contains("\r\n430 ", client.GetBody("<missing@example.jp>", out body));
		Assert.Equal("", body);
		client.NewsDisconnect();

		NNTPClient cut = new NNTPClient();
		// The CutOff server sends a 222 reply and closes before the "." line, so the body must
		// still be empty.
		cut.NewsConnect(Nntp.Server, Nntp.CutOff("222 1 <x@y> body\r\n一行目\r\n"));
		Assert.StartsWith("BODY 1\r\n222 1 <x@y> body\r\n", cut.GetBody("1", out body));
		Assert.Equal("", body);
	}
}
