/*
 * Exercises the second client and its form against the live server. Button1 shows the head of an
 * article fifteen numbers below the group's last, and button2 decodes a fixed quoted-printable
 * string. Posting builds an article from public fields, and ArticleTree threads articles through
 * child and brother links. Tests run serially since they read the server's latest articles.
 */
using System;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TestWeb;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TestWebTests
{
	[Fact]
	public void Button1ShowsTheDecodedHeadOfTheArticle15BelowTheLast()
	{
		string text = Nntp.Click(new NetNews.Form1(), "button1_Click", "textBox1");

		// The captured field of "211 count first last name" is the group's last article number.
		Match group = Regex.Match(text, "^211 \\d+ \\d+ (\\d+) microsoft.public.jp.excel\r$", RegexOptions.Multiline);
		Assert.True(group.Success, text);
		// Button1 is expected to show last minus 15, so with last 100 the text must contain "HEAD
		// 85".
		string number = (int.Parse(group.Groups[1].Value) - 15).ToString();
		Assert.Contains("HEAD " + number + "\r\n", text);
		string subject = Regex.Match(text, "^205 .*\r\n(.*)\r\n", RegexOptions.Multiline).Groups[1].Value;
		// Whatever the server holds at that number, the subject shown is its iso-2022-jp words decoded.
		string head, body;
		Nntp.Read("microsoft.public.jp.excel", number, out head, out body);
		// Folded header lines are joined by removing each CRLF before a space or tab, then the raw
		// Subject value is taken.
		string raw = Regex.Match(Regex.Replace(head, "\r\n(?=[ \t])", ""), "^Subject: (.*)\r$", RegexOptions.Multiline).Groups[1].Value;
		// Adjacent encoded words are joined, then each iso-2022-jp B word is base64-decoded,
		// giving the expected subject without the client's own code.
		Assert.Equal(Regex.Replace(Regex.Replace(raw, "\\?=\\s+=\\?", "?==?"), "=\\?iso-2022-jp\\?B\\?(.*?)\\?=", word =>
			Encoding.GetEncoding("iso-2022-jp").GetString(Convert.FromBase64String(word.Groups[1].Value)), RegexOptions.IgnoreCase), subject);
		Assert.Contains("Subject : " + subject + "\r\n", text);
		Assert.Contains("Message-ID : <", text);
	}

	[Fact]
	public void Button2DecodesQuotedPrintableIso2022jp()
	{
		Assert.Equal("※未承諾と承諾広告■", Nntp.Click(new NetNews.Form1(), "button2_Click", "textBox1"));
	}

	[Fact]
	public void MakeArticleAndPostPutTheArticleOnTheServer()
	{
		string subject = "投稿テスト " + Guid.NewGuid();
		NNTPClient client = new NNTPClient();
		// The fields must be set before MakeArticle, and MakeArticle must run before Post on an
		// open connection.
		client.from = "鈴木 花子";
		client.address = "hanako@example.jp";
		client.subject = subject;
		client.group = "local.test";
		client.body = "本文です。";
		Assert.StartsWith("200", client.NewsConnect(Nntp.Server, 119));
		client.MakeArticle();
		client.Post();
		client.NewsDisconnect();

		string head, body;
		Nntp.Last("local.test", out head, out body);
		NewsArticle article = new NewsArticle(head);
		Assert.Equal(subject, article.GetHeaderValue("Subject"));
		// This client writes From with no quotes around the name.
		Assert.Equal("鈴木 花子 <hanako@example.jp>", article.GetHeaderValue("From"));
	}

	[Fact]
	public void ArticleTreePutsAReplyUnderItsParent()
	{
		Article root = new Article("a", "<root@x>", "", "=?iso-2022-jp?B?GyRCJTklbCVDJUkbKEI=?=");
		Article reply = new Article("b", "<reply@x>", "<root@x>", "Re: =?iso-2022-jp?B?GyRCJTklbCVDJUkbKEI=?=");
		Article other = new Article("c", "<other@x>", "", "other");
		reply.heads.Add("Content-Type", "text/plain; charset=\"iso-2022-jp\"");
		ArticleTree tree = new ArticleTree();
		tree.ConnectTree(root);
		tree.ConnectTree(other);
		// Other is connected before reply, yet reply must still become root's child and other
		// root's brother.
		tree.ConnectTree(reply);

		Article deeper = new Article("d", "<deeper@x>", "<root@x> <reply@x>", "Re: Re: thread");
		// With References "<root@x> <reply@x>" the deeper article goes under reply, the last
		// reference.
		tree.ConnectTree(deeper);

		Assert.Same(reply, root.child);
		Assert.Same(other, root.brother);
		Assert.Same(deeper, reply.child);
		Assert.Equal("スレッド", reply.getSubject(reply.getValue("Subject")));
		Assert.Equal("返信です", reply.getBody("\u001b$BJV?.$G$9\u001b(B"));
		Assert.Contains("Message-ID : <reply@x>\r\n", reply.getAllHeads());

		// With capacity 1, a second Push throws, and Pop on an empty stack returns null.
		ArticleStack stack = new ArticleStack(1);
		stack.Push(root.child);
		Assert.Throws<IndexOutOfRangeException>(() => stack.Push(root.brother));
		Assert.Same(reply, stack.Pop());
		Assert.Null(stack.Pop());
	}

	[Fact]
	public void AnErrorReplyGivesAnEmptyMultiLineResult()
	{
		NNTPClient client = new NNTPClient();
		client.NewsConnect(Nntp.Server, 119);
		BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
		typeof(NNTPClient).GetMethod("sendMessage", flags).Invoke(client, new object[] { "HEAD <missing@example.jp>" });
		// An error reply to HEAD must give an empty result.
		Assert.Equal("", typeof(NNTPClient).GetMethod("getMultiMessage", flags).Invoke(client, null));
		client.NewsDisconnect();

		NNTPClient cut = new NNTPClient();
		cut.NewsConnect(Nntp.Server, Nntp.CutOff("221 1 <x@y> head\r\nSubject: a\r\n"));
		typeof(NNTPClient).GetMethod("sendMessage", flags).Invoke(cut, new object[] { "HEAD 1" });
		object result = null;
		// The read runs on a background thread so a reply cut off before "." can't hang the test;
		// Join gives it ten seconds.
		Thread read = new Thread(() => { result = typeof(NNTPClient).GetMethod("getMultiMessage", flags).Invoke(cut, null); cut.NewsDisconnect(); }) { IsBackground = true };
		read.Start();
		Assert.True(read.Join(10000), "the cut-off reply was waited on for ever");
		Assert.Equal("", result);
	}

	[Fact]
	public void NewsConnectReturnsTheFailureWhenNoServerAnswers()
	{
		string reply = new NNTPClient().NewsConnect(Nntp.Server, 1);
		Assert.DoesNotContain("200", reply);
		Assert.NotEqual("", reply);

		string text = null;
		Nntp.Unreachable(() => text = Nntp.Click(new NetNews.Form1(), "button1_Click", "textBox1"));
		Assert.DoesNotContain("211", text);
		Assert.NotEqual("", text);
	}
}
