using System;
using TestWeb;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class NetNewsTests
{
	[Fact]
	public void Button1ShowsTheLastArticleDecoded()
	{
		string head, body;
		Nntp.Last("microsoft.public.jp.excel", out head, out body);
		string text = Nntp.Click(new NetNews.Form1(), "button1_Click", "textBox1");

		NewsArticle last = new NewsArticle(head, body + ".\r\n");
		Assert.Matches("[\u3040-\u30ff\u4e00-\u9fff]", last.GetHeaderValue("Subject"));
		Assert.Contains("\r\n" + last.GetHeaderValue("Subject") + "\r\n", text);
		Assert.Contains(last.GetBody() + last.GetDate() + "\r\n", text);
		Assert.Contains("このニュース記事は " + DateTime.Now.Year, text);
	}

	[Fact]
	public void BeforePostBuildsAnArticleThatPostReadsBack()
	{
		string subject = "投稿 " + Guid.NewGuid();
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
		string reply = new TestWeb.NNTPClient().NewsConnect(Nntp.Server, 1);
		Assert.DoesNotContain("200", reply);
		Assert.NotEqual("", reply);
	}
}
