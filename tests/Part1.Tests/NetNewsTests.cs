/*
 * Checks the other news client and its form against the same live server. Tests run one at a time
 * because they post articles and then read whatever is last in a group.
 */
using System;
using System.Reflection;
using TestWeb;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class NetNewsTests
{
	[Fact]
	public void Button1ShowsTheLastArticleDecoded()
	{
		// The last article is made known first, whatever the server held before.
		string subject = "表示 " + Guid.NewGuid();
		TestWeb.NNTPClient client = new TestWeb.NNTPClient();
		client.NewsConnect(Nntp.Server, 119);
		// Posting first makes this test's article the group's last one, so button1 has a known
		// subject to show.
		client.Post(new NewsArticle().BeforePost("佐藤", "sato@example.jp", "microsoft.public.jp.excel", subject, "本文です。"));
		client.NewsDisconnect();
		string text = Nntp.Click(new NetNews.Form1(), "button1_Click", "textBox1");

		string head, body;
		Nntp.Last("microsoft.public.jp.excel", out head, out body);
		// Nntp.Last drops the terminating dot line, so it is appended again before the article is
		// built.
		NewsArticle last = new NewsArticle(head, body + ".\r\n");
		Assert.Contains("\r\n" + subject + "\r\n", text);
		Assert.StartsWith("本文です。", last.GetBody());
		// The shown text must carry the body followed directly by the date line.
		Assert.Contains(last.GetBody() + last.GetDate() + "\r\n", text);
		Assert.Contains("このニュース記事は " + DateTime.Now.Year, text);
	}

	[Fact]
	public void BeforePostBuildsAnArticleThatPostReadsBack()
	{
		string subject = "投稿 " + Guid.NewGuid();
		// Lines are split by bare LF and the second starts with a dot, to check that both survive
		// the post.
		string post = new NewsArticle().BeforePost("佐藤", "sato@example.jp", "microsoft.public.jp.excel", subject, "一行目です。\n.点で始まる二行目\n三行目");
		TestWeb.NNTPClient client = new TestWeb.NNTPClient();
		client.NewsConnect(Nntp.Server, 119);
		client.Post(post);
		client.NewsDisconnect();

		string head, body;
		Nntp.Last("microsoft.public.jp.excel", out head, out body);
		NewsArticle article = new NewsArticle(head, body);
		Assert.Equal(subject, article.GetHeaderValue("Subject"));
		Assert.Equal("\"佐藤\" <sato@example.jp>", article.GetHeaderValue("From"));
		Assert.StartsWith("一行目です。\r\n.点で始まる二行目\r\n三行目", article.GetBody());
	}

	[Fact]
	public void NewsConnectReturnsTheFailureWhenNoServerAnswers()
	{
		// Port 1 has no server, so NewsConnect must return a failure text, neither empty nor a 200
		// greeting.
		string reply = new TestWeb.NNTPClient().NewsConnect(Nntp.Server, 1);
		Assert.DoesNotContain("200", reply);
		Assert.NotEqual("", reply);

		string text = null;
		Nntp.Unreachable(() => text = Nntp.Click(new NetNews.Form1(), "button1_Click", "textBox1"));
		Assert.DoesNotContain("211", text);
		Assert.NotEqual("", text);
	}

	[Fact]
	public void RepeatedAndLowerCaseHeadersAreRead()
	{
		// Two Subject lines check that the first one wins, and a lower-case content-type that its
		// charset is still used.
		NewsArticle article = new NewsArticle("Subject: first\r\nSubject: second\r\ncontent-type: text/plain; charset=iso-2022-jp\r\n", "\u001b$BJV?.$G$9\u001b(B\r\n");
		Assert.Equal("first", article.GetHeaderValue("Subject"));
		Assert.Equal("返信です\r\n", article.GetBody());
	}

	[Fact]
	public void AReplyCutOffBeforeItsEndGivesAnEmptyResult()
	{
		TestWeb.NNTPClient client = new TestWeb.NNTPClient();
		// The reply ends before its "." line, so getMultiMessage must return an empty string.
		client.NewsConnect(Nntp.Server, Nntp.CutOff("221 1 <x@y> head\r\nSubject: a\r\n"));
		BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
		typeof(TestWeb.NNTPClient).GetMethod("sendMessage", flags).Invoke(client, new object[] { "HEAD 1" });
		Assert.Equal("", typeof(TestWeb.NNTPClient).GetMethod("getMultiMessage", flags).Invoke(client, null));
	}
}
