using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace TestWeb
{
	/// <summary>
	/// NewsArticleのヘッダー情報を格納するクラス。
	/// </summary>
	public class NewsHeader
	{
		/// <summary>
		/// Parsed header names are looked up without regard to case, and GetHeaders lists them in
		/// hash order, not the received order.
		/// </summary>
		private Hashtable headers;
		private DateTime Date;

		public NewsHeader()
		{
			headers = new Hashtable();
		}

		/// <summary>
		/// 各ヘッダー情報の取得
		/// </summary>
		/// <param name="h">受信したヘッダー文字列</param>
		public NewsHeader(String h)
		{
			headers = new Hashtable(StringComparer.OrdinalIgnoreCase);

			//折り返しの改行を削除
			String str = Regex.Replace(h, "\r\n(?=[ \t])", "");

			// Only lines of the form "Key: value" with exactly one space after the colon are
			// taken.
			Regex r = new Regex(@"(?<key>[-\w]+): (?<value>[^\r]+)\r\n");
			for(Match m = r.Match(str);
				m.Success;
				m = m.NextMatch())
			{
				string key = m.Groups["key"].Value.ToString();
				string val = m.Groups["value"].Value.ToString();
				// A repeated header name keeps its first value.
				if(!headers.ContainsKey(key)) headers.Add(key, val);
			}

			if(ContainsKey("Subject"))
				headers["Subject"] = GetSubjectDecode(headers["Subject"].ToString());
			if(ContainsKey("From"))
				headers["From"] = GetSubjectDecode(headers["From"].ToString());
			if(ContainsKey("Date"))
				SetDate(headers["Date"].ToString());

		}


		#region 外部から利用できるメソッド
		/// <summary>
		/// ヘッダーの各値の取得
		/// </summary>
		/// <param name="key">取得したいヘッダー値のKeyを入れる。</param>
		/// <returns>Keyがなかったら、そういうメッセージを返す</returns>
		public String GetHeaderValue(String key)
		{
			// A missing key yields a message string, not null.
			if(ContainsKey(key))
				return headers[key].ToString();	
			else
				return "そのキーは含まれていません。";
		}

		/// <summary>
		/// NewsHeaderの全ヘッダー情報の取得
		/// </summary>
		/// <returns>ヘッダー情報を文字列化したもの</returns>
		public String GetHeaders()
		{
			IDictionaryEnumerator enu = headers.GetEnumerator();
			String tmp = "";
			while(enu.MoveNext())
				tmp = tmp + enu.Key.ToString() + " : " + enu.Value.ToString() + "\r\n";
			return tmp;
		}


		#endregion

		#region 内部で利用するメソッド
		/// <summary>
		/// キーワードを探す
		/// </summary>
		/// <param name="key">検索するワード</param>
		/// <returns>見つかったらtrue。なかったらfalse。</returns>
		public bool ContainsKey(String key)
		{
			return headers.ContainsKey(key);
		}

		/// <summary>
		/// エンコードヘッダをデコードする
		/// </summary>
		/// <param name="src">NewsHeaderのSubjectなどを入れる</param>
		/// <returns>デコードされた文章</returns>
		public String GetSubjectDecode(String src)
		{
			// Replaces each encoded word "=?charset?B|Q?text?=" with its decoded text. Literal
			// text in between is copied as is. For example, "Re: =?iso-2022-jp?B?...?=" gives "Re:
			// " plus the decoded subject.
			Regex r = new Regex(@"=[?](?<enc>[-\w\d^?]+)[?](?<form>[BQ])[?](?<src>[^?]+)[?]=");
			Match m;
			String str = "";
			m = r.Match(src);
			int i = 0;
			for(;
				m.Success;
				m = m.NextMatch())
			{
			//やるたびに見つかった場所のスタート位置、終了位置から求める。encoded-word同士の間の空白は除く。
				if(i == 0 || src.Substring(i, m.Index - i).Trim(' ', '\t') != "")
					str += src.Substring(i, m.Index - i);

				string enc = m.Groups["enc"].ToString();
				string form = m.Groups["form"].ToString();
				string ssrc = m.Groups["src"].ToString();
				try
				{
					if(form == "B")
					{
						byte[] tmparray1 = Convert.FromBase64String(ssrc);
						str += Encoding.GetEncoding(enc).GetString(tmparray1);
					}
					else if(form == "Q")
					{
						//Q形式では"_"が空白
						byte[] tmparray1 = QuotedPrintable.GetBytes(ssrc.Replace('_', ' '));
						str += Encoding.GetEncoding(enc).GetString(tmparray1);
					}
				}
				catch(ArgumentException)
				{
					//知らない文字コードはそのまま
					str += m.Value;
				}
				// i marks the end of the last match, so the text between matches is copied exactly
				// once.
				i = m.Index + m.Length;
			}
			if(i < src.Length)
				str += src.Substring(i, src.Length - i);
			return (str);
			
		}

		/// <summary>
		/// 掲示板に投稿する前にエンコードする
		/// </summary>
		/// <param name="src">見出しなど</param>
		/// <returns>エンコードした見出しなど</returns>
		public String GetSubjectEncode(String src)
		{
			// The whole string becomes a single encoded word, with no splitting by length.
			byte[] tmparrayb = Encoding.GetEncoding("iso-2022-jp").GetBytes(src);
			String strb = Convert.ToBase64String(tmparrayb);
			String str = "=?iso-2022-jp?B?" + strb + "?=";
			return str;
		}

		/// <summary>
		/// Dateを整形するメソッド
		/// <param name="date">ヘッダーのDate文字列</param>
		/// </summary>
		public bool SetDate(String date)
		{
			// Rewrites "+0900" as "+09:00" because the "zzz" parse needs the colon. If there is no
			// match, for example a named zone, or the date does not parse, it returns false and
			// Date keeps its default.
			Regex r = new Regex(@"(?<forward>\w{3}, \d{1,2} \w{3} \d{4} \d{2}:\d{2}:\d{2} [+-])(?<h>\d{2})(?<m>\d{2})");
			Match m = r.Match(date);
			if(m.Success)
			{
				string forward = m.Groups["forward"].Value.ToString();
				string h = m.Groups["h"].Value.ToString();
				string mi = m.Groups["m"].Value.ToString();
				string withColon = forward + h + ":" + mi;
				return DateTime.TryParseExact(withColon,
					"ddd, d MMM yyyy HH':'mm':'ss zzz",
					DateTimeFormatInfo.InvariantInfo,
					DateTimeStyles.None, out Date
					);
			}
			return false;
		}

		#endregion
		/// <summary>
		/// When no Date header was parsed, Date keeps its default value and a message says so.
		/// </summary>
		public String GetDate()
		{
			if(Date == DateTime.MinValue)
				return "時刻が指定されていません。";
			try
			{
				String date = Date.ToString("yyyy'年'MM'月'dd'日' HH':'mm':'ss", System.Globalization.DateTimeFormatInfo.CurrentInfo);
				String str = "このニュース記事は " + date + " に送信されたものです。";
				return str;
			}
			catch(System.NullReferenceException)
			{
				return "時刻が指定されていません。";
			}


		}


		/// <summary>
		/// Overwrites an existing key, otherwise adds it.
		/// </summary>
		public void SetHeader(String hkey, String hvalue)
		{
			if(ContainsKey(hkey))
				headers[hkey] = hvalue;
			else
				headers.Add(hkey, hvalue);
		}

	}
}
