using System;
using System.Text;
using System.Text.RegularExpressions;

namespace TestWeb
{
	/// <summary>
	/// ヘッダー情報と本文情報を統合したクラス。
	/// </summary>
	public class NewsArticle
	{
		private NewsHeader header;
		private NewsBody body;

		public NewsArticle()
		{
			header = new NewsHeader();
			body = new NewsBody();
		}

		/// <summary>
		/// The header is parsed first because body decoding needs its Content-Type. If the header
		/// is missing, the returned message text has no "charset=" and the body is left as read.
		/// </summary>
		public NewsArticle(String h, String b)
		{
			header = new NewsHeader(h);
			body = new NewsBody(b, header.GetHeaderValue("Content-Type"));
		}

		#region 外部から利用するメソッド

		public String GetHeaderValue(String key)
		{
			return header.GetHeaderValue(key);
		}

		public String GetHeaders()
		{
			return header.GetHeaders();
		}

		public String GetBody()
		{
			return body.GetBody();
		}

		public String GetDate()
		{
			return header.GetDate();
		}

		#endregion

		#region 内部で利用するメソッド

		#region Post時に利用する
		/// <summary>
		/// 日本語のFrom名だったらエンコードする。
		/// </summary>
		public String EncodeFrom(String name, String address)
		{
			//日本語の奴はiso-2022-jpでエンコード
			String str = "\"" + name + "\"";
			// IsSingleByteString is true only for plain ASCII letters, digits and the like. Any other
			// name is encoded together with its surrounding quotes.
			if(!TextCheck.IsSingleByteString(name))
				str = header.GetSubjectEncode(str);
			return str + " <" + address + ">";
		}

		/// <summary>
		/// 日本語サブジェクトはエンコードする。
		/// </summary>
		public String EncodeSubject(String subject)
		{
			String str;
			if(TextCheck.IsSingleByteString(subject))
				str = subject;
			else
				str = header.GetSubjectEncode(subject);
			return str;
		}

		public String EncodeBody(String b)
		{
			return body.EncodeBody(b);
		}

		/// <summary>
		/// 投稿
		/// </summary>
		public String BeforePost(String name, String address, String group, String subject, String b)
		{
			String outstr = "";
			//ヘッダー情報を作成する。
			//and エンコード
			String strFrom = EncodeFrom(name, address);
			String strSubject = EncodeSubject(subject);
			String strBody = EncodeBody(b);

			//"."で始まる行は"."を重ねる
			if(strBody.StartsWith("."))
				strBody = "." + strBody;
			strBody = strBody.Replace("\n.", "\n..");

			DateTime DT = DateTime.Now;
			String strDate = DT.ToString("ddd, dd MMM yyyy HH':'mm':'ss zzz",
				System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat);
			// "zzz" gives an offset such as "+09:00". Dropping the colon gives "+0900", the form
			// the Date header uses.
			strDate = strDate.Substring(0, strDate.Length - 3) + strDate.Substring(strDate.Length - 2, 2);


			outstr += "From: " + strFrom + "\r\n";
			outstr += "Subject: " + strSubject + "\r\n";
			outstr += "Content-Type: text/plain; charset=\"iso-2022-jp\"\r\n";
			outstr += "Content-Transfer-Encoding: 7bit\r\n";
			outstr += "Date: " + strDate + "\r\n";
			outstr += "Newsgroups: " + group + "\r\n";
			outstr += "X-Newsreader: " + NNTPClient.xreader + "\r\n";


			
			//絶対に入れないとダメな空行
			outstr += "\r\n";

			//メッセージ本文
			outstr += strBody + "\r\n.\r\n";
			return outstr;
		}


		#endregion

		#endregion

	}

	/// <summary>
	/// NewsArticleの本体情報部分
	/// </summary>
	public class NewsBody
	{
		private String body;

		public NewsBody()
		{
			body = "";
		}

		///   <summary>
		/// メッセージ本文。変換が発生した場合はここで解けるはず。
		///   </summary>
		///   <param name="b">受け取った文字列</param>
		///   <param name="ct">ヘッダーのContent-Typeの値</param>
		public NewsBody(String b, String ct)
		{
			body = b;

			// The body was read as UTF-8 and is turned back into UTF-8 bytes, then decoded with
			// the named charset. Iso-2022-jp text is 7-bit, so this round trip keeps its bytes. An
			// unknown charset name leaves the body as read.
			Regex r = new Regex(@"charset=[""]?(?<charset>[-\w]+)[""]?[;$]?");
			Match m = r.Match(ct);
			if(m.Success)
			{
				string charset = m.Groups["charset"].Value.ToString();
				byte[] tmpbyte = Encoding.UTF8.GetBytes(body);
				try
				{
					body = Encoding.GetEncoding(charset).GetString(tmpbyte);
				}
				catch(ArgumentException)
				{
				}
			}
		}

		#region 外部から利用するメソッド
		public String GetBody()
		{
			return body;
		}
		#endregion

		#region 内部で利用するメソッド
		public String EncodeBody(String b)
		{
			// Iso-2022-jp output is 7-bit, so the ASCII string keeps every byte, escape sequences
			// included.
			byte[] tmp = Encoding.GetEncoding("iso-2022-jp").GetBytes(b);
			String str = Encoding.ASCII.GetString(tmp);
			return str;
		}
		#endregion
	}


}
