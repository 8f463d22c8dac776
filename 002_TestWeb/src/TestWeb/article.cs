/*
 * Holds one article's headers in a Hashtable plus its body text. Its parent, brother and child
 * links let ArticleTree hang each reply under the article it answers.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace TestWeb
{
	public class Article
	{
		public Hashtable heads;
		public string body;
		public string body2;

		public Article parent;
		public Article brother;
		public Article child;

		public Article()
		{
			parent = null;
			brother = null;
			child = null;
			heads = new Hashtable();
		}

		/// <summary>
		/// Fills the four headers ArticleTree reads; it splits References and Message-ID on spaces.
		/// </summary>
		public Article(string fr, string id, string re, string sbj)
		{
			parent = null;
			brother = null;
			child = null;
			heads = new Hashtable();

			heads.Add("From", fr);
			heads.Add("Message-ID", id);
			heads.Add("References", re);
			heads.Add("Subject", sbj);
		}

		/// <summary>
		/// A missing key gives null from the Hashtable, so ToString throws NullReferenceException.
		/// </summary>
		public string getValue(string key)
		{
			return heads[key].ToString();
		}

		public string getAllHeads()
		{
			IDictionaryEnumerator e = heads.GetEnumerator();
			string s = "";
	
			while(e.MoveNext())
			{
				s = s + String.Format("{0} : {1}\r\n", e.Key, e.Value);
			}

			return s;
		}

		/// <summary>
		/// Needs a Content-Type header. With no charset in it the body is returned unchanged.
		/// Otherwise the string's UTF-8 bytes go to Encoding.Convert as if in that charset, and the
		/// result is decoded as UTF-8.
		/// </summary>
		public string getBody(string body)
		{
			System.Text.RegularExpressions.Regex reg = new Regex("charset=\"?(?<enc>[-\\w\\d]+)\"?;?");
			System.Text.RegularExpressions.Match m = reg.Match(heads["Content-Type"].ToString());
			string charset;

			if(m.Success == true)
				charset = m.Groups["enc"].Value.ToString();
			else
				charset = "";

			if(charset != "")
			{
				Encoding Src = Encoding.GetEncoding(charset);
				Encoding UTF8 = Encoding.GetEncoding("UTF-8");

				byte[] byteTrans = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(body);
				byteTrans = Encoding.Convert(Src, UTF8, byteTrans);

				string s = System.Text.Encoding.GetEncoding("UTF-8").GetString(byteTrans);
				return s;
			}
			else
				return body;
		}

		/// <summary>
		/// Concatenates only the decoded texts of B or Q encoded words, dropping the text outside
		/// them. A bad charset or bad Base64 throws.
		/// </summary>
		public string getSubject(string src)
		{
			Regex reg = new Regex("=[?](?<enc>[-\\w\\d^?]+)[?](?<form>[BQ])[?](?<src>[^?]+)[?]=");

			Match mt;
			string ret = "";

			mt = reg.Match(src);
			while(mt.Success == true)
			{
				string enc = mt.Groups["enc"].ToString();
				string form = mt.Groups["form"].ToString();
				string s = mt.Groups["src"].ToString();
	
				if(form == "B")
				{
					byte[] base64 = Convert.FromBase64String(s);
					ret += System.Text.Encoding.GetEncoding(enc).GetString(base64);
				}
				else if(form == "Q")
				{
					// Q 形式では "_" が空白
					byte[] qp = QuotedPrintable.GetBytes(s.Replace('_', ' '));
					ret += System.Text.Encoding.GetEncoding(enc).GetString(qp);
				}
				mt = mt.NextMatch();
			}

			return ret;
		}

	}
}
