/*
 * Speaks NNTP over a raw TCP socket. NewsConnect opens the connection and returns the server
 * greeting, getNews and Post exchange commands on that stream, and NewsDisconnect sends QUIT and
 * closes the stream and socket. sendMessage writes one CRLF-terminated ASCII command, getMessage
 * reads one reply line, and getMultiMessage reads a dot-terminated data block. Before Post, the
 * client needs a successful NewsConnect and a MakeArticle call that builds the article from the
 * public fields. The socket and stream fields are null until connecting and again after
 * disconnecting.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;

namespace TestWeb
{
	/// <summary>
	/// Socket を利用して NNTP クライアントを実装します。
	/// </summary>
	public class NNTPClient 
	{
		/// <summary>
		/// Sent as the X-Newsreader header value in the article MakeArticle builds.
		/// </summary>
		private const string xreader = "NNTP Web Poster 0.1 beta";
		
		/// <summary>
		/// Static, so it is shared by every instance; each constructor call resets it, and
		/// MakeArticle stores the finished article in it.
		/// </summary>
		static private string Message;
		/// 接続を行う Socket のデータを格納します。
		private Socket netNewsSocket = null;
		/// Stream のデータを格納します。
		private NetworkStream netNewsStream = null;
		/// <summary>
		/// Accumulates the article text; MakeArticle appends to it and sendNewsArticle writes it as
		/// it stands.
		/// </summary>
		private string article = "";

		public string from = "";
		public string address = "";
		public string subject = "";
		public string group = "";
		public string body = "";

		public NNTPClient()
		{
			Message = "";
		}


		/// <summary>
		/// Builds the headers, a blank line, then the body, ending with the lone "." line that
		/// closes a POST. From and Subject are iso-2022-jp bytes Base64-encoded into B encoded
		/// words, and the address follows From in angle brackets.
		/// </summary>
		public void MakeArticle()
		{
			DateTime today = System.DateTime.Now;

			article += "From: ";
			byte[] frombyte = System.Text.Encoding.GetEncoding("iso-2022-jp").GetBytes(from);
			string fromstring = System.Convert.ToBase64String(frombyte);
			fromstring = "=?iso-2022-jp?B?" + fromstring + "?=";
			article += fromstring + " <" + address + ">\r\n";

			article += "Subject: ";
			byte[] subbyte = System.Text.Encoding.GetEncoding("iso-2022-jp").GetBytes(subject);
			string subjectstring = System.Convert.ToBase64String(subbyte);
			subjectstring = "=?iso-2022-jp?B?" + subjectstring + "?=";
			article += subjectstring + "\r\n";

			article += "Content-Type: text/plain; charset=\"iso-2022-jp\"\r\n";
			article += "Content-Transfer-Encoding: 7bit\r\n";

			// The "zzz" specifier gives an offset such as "+09:00". Keeping the last two
			// characters ("00"), cutting the last three (":00") and joining them turns it into
			// "+0900".
			string strdate = today.ToString("ddd, dd MMM yyyy HH':'mm':'ss zzz", System.Globalization.DateTimeFormatInfo.InvariantInfo);
			string zone = strdate.Substring(strdate.Length - 2);
			strdate = strdate.Substring(0, strdate.Length - 3); 
			article += "Date: " + strdate + zone + "\r\n";

			article += "Newsgroups: " + group + "\r\n";
			article += "X-Newsreader: " + xreader + "\r\n";

			article += "\r\n";

			// iso-2022-jp output is 7-bit, so reading its bytes as ASCII keeps each byte as one
			// character for the ASCII write in sendNewsArticle.
			byte[] bodybyte = System.Text.Encoding.GetEncoding("iso-2022-jp").GetBytes(body);
			string bodystring = System.Text.Encoding.ASCII.GetString(bodybyte);

			article += bodystring + "\r\n.\r\n";

			Message = article;
		}


		/// <summary>
		/// サーバー（serverName）のポート（port）に接続し、サーバーから送られてくるメッセージを返します。
		/// </summary>
		/// <param name="serverName">サーバー名</param>
		/// <param name="port">ポート番号</param>
		public string NewsConnect(string serverName, int port) 
		{
			// An IPv4 TCP socket; the host name is resolved and its first address is used.
			netNewsSocket = new Socket(AddressFamily.InterNetwork,
				SocketType.Stream , ProtocolType.Tcp);

			string retMessage = "";

			try
			{
				IPAddress ip_add = Dns.GetHostByName(serverName).AddressList[0];
				IPEndPoint endPoint = new IPEndPoint(ip_add , port );
				netNewsSocket.Connect(endPoint);

				// Stream オブジェクトを生成する。
				netNewsStream = new NetworkStream(netNewsSocket);

				retMessage = getMessage();
			}
			catch(Exception e)
			{
				retMessage = e.Message;
				// When the stream exists the QUIT exchange is attempted; otherwise only the socket
				// is closed. Either way the exception text is returned in place of a greeting.
				if(netNewsStream != null) NewsDisconnect(); else netNewsSocket.Close();
			}


			return retMessage;
		}

		/// <summary>
		/// サーバーとの接続を終了し、ソケットを閉じます。
		/// </summary>
		public string NewsDisconnect() 
		{
			// Uses the stream fields directly, so it needs an open connection. Afterwards both
			// fields are null and nothing more can be sent.
			sendMessage("QUIT");			// 切断の合図を送ります。
			string retMessage = getMessage();
			netNewsStream.Close();
			netNewsStream = null;

			netNewsSocket.Close();
			netNewsSocket = null;

			return retMessage;		// 切断が成功しているか確認
		}


		/// <summary>
		/// サーバーにコマンドを送ります。
		/// </summary>
		/// <param name="input">文字列です（内容、形式が正しいか判定する機能がありません、）</param>
		private string sendMessage(string input) 
		{
			// The CRLF-terminated line is also returned so callers can add it to their transcript,
			// as getNews does.
			string message = input + "\r\n";
			Byte[] command = Encoding.ASCII.GetBytes(message);

			netNewsStream.Write(command, 0, command.Length);
			netNewsStream.Flush();
			return message;
		}

		public void Post()
		{
			sendMessage("POST");	// POST の発声
			// The article is sent only when the server accepts POST with 340; its reply is read
			// but not checked.
			if(!getMessage().StartsWith("340"))
				return;

			sendNewsArticle();

			getMessage();
		}


		private void sendNewsArticle()
		{
			System.Threading.Thread.Sleep(800);

			byte[] command = Encoding.ASCII.GetBytes(article);
			netNewsStream.Write(command, 0, command.Length);

			netNewsStream.Flush();

			System.Threading.Thread.Sleep(800);
		}


		/// <summary>
		/// サーバーからのメッセージを一行受け取ります。
		/// </summary>
		private string getMessage()
		{
			// A new reader is made on each call and decodes the reply as UTF-8.
			StreamReader streamReader = new System.IO.StreamReader(netNewsStream, Encoding.UTF8);
			string line = "";
			string retMessage = "";

			// This busy-waits with no timeout. It returns only once data is available or the
			// connection is closed, blocking the caller until then.
			while(netNewsSocket.Poll(0, SelectMode.SelectRead) == false)
				Thread.Sleep(0);

			try
			{
				line = streamReader.ReadLine();

				// At end of stream ReadLine gives null and the result is just CRLF; a read error
				// yields the exception text instead.
				retMessage = line + "\r\n";
			}
			catch(Exception e)
			{
				retMessage = retMessage + e.Message + "\r\n";
			}

			
			return	retMessage;
		}

		private string getMultiMessage()
		{
			StreamReader streamReader = new System.IO.StreamReader(netNewsStream, Encoding.UTF8);
			string line = "";
			string retMessage = "";

			while(netNewsSocket.Poll(0, SelectMode.SelectRead) == false)
				Thread.Sleep(0);

			try
			{
				line = streamReader.ReadLine();

				retMessage = line + "\r\n";

				// The first three characters are the status code. On 4xx or 5xx no data block
				// follows and the result is empty, as it is when the reply cannot be read to its
				// end. Otherwise lines are read up to the lone "." line, which is included.
				System.Int32 code = Int32.Parse(retMessage.Substring(0,3));
				switch(code / 100)
				{
					case 5:
					case 4:
						retMessage = "";
						break;
					default:
						retMessage = "";
						line = streamReader.ReadLine();
						while(line != ".")
						{
							// "." の前に接続が切れた
							if(line == null)
								throw new EndOfStreamException();
							retMessage = retMessage + line + "\r\n";
							line = streamReader.ReadLine();
						}

						retMessage = retMessage + line + "\r\n";
						break;
				}
			}
			catch(Exception)
			{
				retMessage = "";
			}
			
			return	retMessage;
		}

		private string DecodeBcode(string ptext)
		{
			// Expects a whole encoded word: "=?iso-2022-jp?B?xyz?=" splits into "=", charset,
			// form, text and "=". A Q word is returned unchanged. A leading "Re: " is kept because
			// list[0] is then "Re: =".
			string[] list = ptext.Split(new char[]{'?'} );
			
			if (list[2]=="Q")
				return ptext;

			byte[] base64 = Convert.FromBase64String(list[3]);
			string retstr = System.Text.Encoding.GetEncoding(list[1]).GetString(base64);

			if(list[0] == "Re: =")
				return "Re: " + retstr;
			else
				return retstr;
		}
		
		private string getCharValue(string content)
		{
			string charset = "";

			// Takes the part before the first ';' and returns the text between its first two
			// quotes, or else everything after '='. So charset="iso-2022-jp" gives iso-2022-jp and
			// charset=us-ascii gives us-ascii.
			int semi = content.IndexOf(";", 0);
			if(semi >= 0)
				charset = content.Substring(0, semi);
			else
				charset = content;

			int first = charset.IndexOf("\"",0);
			int second = charset.IndexOf("\"", first+1);
			if(second >= 0)
				charset = charset.Substring(first + 1, second - first - 1);
			else
			{
				int delimiter = charset.IndexOf("=", 0);
				charset = charset.Substring(delimiter+1);
			}
			return charset;
		}

		public string getNews()
		{
			string group = "microsoft.public.jp.excel";
			string message = "";

			message += sendMessage("GROUP " + group);

			string line;
			line = getMessage();
			message += line;
			// グループが無い時など
			if(!line.StartsWith("211"))
				return message + NewsDisconnect();

			string[] linelist = line.Split(new char[] { ' ' });

			// A 211 reply reads "211 count first last group", so index 3 is the last article
			// number; HEAD then asks for the article 15 below it.
			int number = Int32.Parse(linelist[3]);

			number -= 15;
			message += sendMessage("HEAD " + number.ToString());

			// The header block ends with the "." line and is read before disconnecting; the 221
			// status line itself is not in it.
			string lines = getMultiMessage();
			message += lines;

			message += NewsDisconnect();

			// The raw header text is parsed after the connection closes. The transcript returned
			// holds the commands, the replies, the decoded Subject and every parsed header.
			NewsArticle newsArticle = new NewsArticle(lines);

			message += newsArticle.GetHeaderValue("Subject") + "\r\n";

			message += newsArticle.GetHeaders();

			return message;
		}

		/// <summary>
		/// Sends the subject and message by SMTP, from and to one fixed address.
		/// </summary>
		private void sendMail(string subject, string message)
		{
			string mailaddr = "poster@mail.example";
			System.Web.Mail.SmtpMail.SmtpServer = "smtp16.odn.ne.jp";
			System.Web.Mail.SmtpMail.Send(mailaddr, mailaddr, subject, message);
		}

		private void getHeader(string headers)
		{

		}
	}
}
