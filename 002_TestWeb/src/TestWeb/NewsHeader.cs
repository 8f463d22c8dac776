using System;
using System.Text.RegularExpressions;
using System.Collections;

namespace TestWeb
{
	public class NewsHeader
	{
		private Hashtable headers;
		public NewsHeader()
		{
			headers = new Hashtable();
		}

		public NewsHeader(string h)
		{
			headers = new Hashtable(StringComparer.OrdinalIgnoreCase);
			// Folded lines are unfolded by removing the CRLF before the whitespace, so
			// "Subject: a\r\n b" becomes "Subject: a b".
			string h2e = Regex.Replace(h, "\r\n(?=[ \t])", "");
			// A key must be followed by a colon and one space. The value runs to the next CR.
			Regex reg1 = new Regex("(?<key>[-\\w]+): (?<value>[^\r]+)\r\n");
			Match m;

			m = reg1.Match(h2e);
			while(m.Success == true)
			{
				string key = m.Groups["key"].Value.ToString();
				string value = m.Groups["value"].Value.ToString();
				// A repeated header name keeps its first value. Keys ignore case.
				if(!headers.ContainsKey(key))
					headers.Add(key, value);
				m = m.NextMatch();
			}

			// ここで、デコードする処理
			if(ContainsKey("Subject") == true)
				headers["Subject"] = GetSubjectCode(headers["Subject"].ToString());

			if(ContainsKey("From") == true)
				headers["From"] = GetSubjectCode(headers["From"].ToString());
		}

		/// <summary>
		/// A missing key returns a fixed message rather than null, so callers cannot tell it from a
		/// header with that value.
		/// </summary>
		public string GetHeaderValue(string key)
		{
			if(ContainsKey(key))
				return headers[key].ToString();
			else
				return "そのキーは含まれていません。";
		}

		/// <summary>
		/// Enumeration follows Hashtable order, not the order the headers arrived in.
		/// </summary>
		public string GetHeaders()
		{
			IDictionaryEnumerator e = headers.GetEnumerator();

			string ret = "";
			
			while(e.MoveNext())
			{
				ret = ret + e.Key.ToString() + " : " +
					e.Value.ToString() + "\r\n";
			}

			return ret;
		}

		public bool ContainsKey(string key)
		{
			return headers.ContainsKey(key);
		}

		/// <summary>
		/// Decodes each B or Q encoded word and keeps the text around them, so "Re: =?...?=" keeps
		/// its "Re: ". A word in an unknown charset is kept as it is.
		/// </summary>
		public string GetSubjectCode(string src)
		{
			Regex reg = new Regex("=[?](?<enc>[-\\w\\d^?]+)[?](?<form>[BQ])[?](?<src>[^?]+)[?]=");

			Match mt;
			string ret = "";
			int avail;

			mt = reg.Match(src);
			avail = 0;
			while(mt.Success == true)
			{
				// encoded-word 同士の間の空白は除く
				if(avail == 0 || src.Substring(avail, mt.Index - avail).Trim(' ', '\t') != "")
					ret += src.Substring(avail, mt.Index - avail);


				string enc = mt.Groups["enc"].ToString();
				string form = mt.Groups["form"].ToString();
				string s = mt.Groups["src"].ToString();
	
				try
				{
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
				}
				catch(ArgumentException)
				{
					ret += mt.Value;
				}
				
				avail = mt.Index + mt.Length;
				mt = mt.NextMatch();
			}

			if(avail < src.Length)
				ret += src.Substring(avail, src.Length - avail);

			return ret;
		}
	}
}
