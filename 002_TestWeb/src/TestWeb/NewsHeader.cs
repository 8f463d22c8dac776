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
			string unfolded = Regex.Replace(h, "\r\n(?=[ \t])", "");
			// A key must be followed by a colon and one space. The value runs to the next CR.
			Regex reg = new Regex("(?<key>[-\\w]+): (?<value>[^\r]+)\r\n");
			Match m;

			m = reg.Match(unfolded);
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
			int end;

			mt = reg.Match(src);
			end = 0;
			while(mt.Success == true)
			{
				// encoded-word 同士の間の空白は除く
				if(end == 0 || src.Substring(end, mt.Index - end).Trim(' ', '\t') != "")
					ret += src.Substring(end, mt.Index - end);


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
				
				end = mt.Index + mt.Length;
				mt = mt.NextMatch();
			}

			if(end < src.Length)
				ret += src.Substring(end, src.Length - end);

			return ret;
		}
	}
}
