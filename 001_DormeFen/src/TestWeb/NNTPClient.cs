using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;

namespace TestWeb
{
	/// <summary>
	/// One connection per instance. NewsConnect creates the stream that every other call reads and
	/// writes, so it has to come first.
	/// </summary>
	public class NNTPClient
	{
		public const String xreader = "NNTP Poster 0.0.1 (test version)";
		private Socket netNewsSocket = null;
		private NetworkStream netNewsStream = null;
		public String from = "";
		public String address = "";
		public String subject = "";
		public String group = "";
		public String body = "";

		public NNTPClient()
		{
		}

		/// <summary>
		/// Returns the server's greeting line. If resolving, connecting or reading fails, the
		/// exception message is returned in its place.
		/// </summary>
		public String NewsConnect(String serverName, Int32 port)
		{
			netNewsSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			String messageString = "";

			try
			{
				//IPアドレスの確立
				IPAddress netNewsIP = Dns.GetHostByName(serverName).AddressList[0];
				IPEndPoint netNewsEP = new IPEndPoint(netNewsIP, port);

				//nntpサーバへ接続
				netNewsSocket.Connect(netNewsEP);
				
				//Streamの作成
				netNewsStream = new NetworkStream(netNewsSocket);

				//初期メッセージ表示
				messageString = getMessage();
			}
			catch(System.Exception ex)
			{
				messageString = ex.Message;
				if(netNewsStream != null) NewsDisconnect(); else netNewsSocket.Close();
			}
			return messageString;
		}

		public String NewsDisconnect()
		{
			sendMessage("QUIT");
			String messageString = getMessage();
			netNewsStream.Close();
			netNewsStream = null;
			netNewsSocket.Close();
			netNewsSocket = null;
			return messageString;
		}

		//入力値を送る。送ったものを返す
		private String sendMessage(String input)
		{
			// NNTP commands end with CRLF. They go out as ASCII, so any non-ASCII character is
			// sent as '?'.
			String tx = input + "\r\n";
			byte[] sendBytes = Encoding.ASCII.GetBytes(tx);
			netNewsStream.Write(sendBytes, 0, sendBytes.Length);
			netNewsStream.Flush();
			return tx;
		}


		//投稿の下準備
		public void Post(String post)
		{
			// The server has to accept POST with 340 before the article is sent. Both replies are
			// read and discarded.
			sendMessage("POST");
			String mes = getMessage();
			if(!mes.StartsWith("340")) return;
			sendNewsArticle(post);
			mes = getMessage();
		}

		//本投稿
		private void sendNewsArticle(String post)
		{
			Thread.Sleep(800);

			// The article must already be 7-bit text. BeforePost produces iso-2022-jp bytes held
			// as ASCII characters.
			byte[] sendPost = Encoding.ASCII.GetBytes(post);
			netNewsStream.Write(sendPost, 0, sendPost.Length);
			netNewsStream.Flush();

			//長くなっても大丈夫なように。
			Thread.Sleep(800);
		}


		//シングルメッセージを読み取る
		private String getMessage()
		{
			StreamReader sr = new StreamReader(netNewsStream, Encoding.UTF8);
			String messageString = "", tmp = "";

			// Busy-waits until the server has sent something or closed the connection, then reads
			// exactly one line.
			while(!netNewsSocket.Poll(0, SelectMode.SelectRead))
				Thread.Sleep(0);


			try
			{
				messageString = sr.ReadLine();
				tmp = messageString + "\r\n";

                
			}
			catch(System.Exception ex)
			{
				tmp += ex.Message + "\r\n";
			}
			return tmp;
		}

		//マルチラインもしくはシングルラインのメッセージを読み取る
		private String getMultiMessage()
		{
			StreamReader sr = new StreamReader(netNewsStream, Encoding.UTF8);
			String messageString = "", tmp = "";

			while(!netNewsSocket.Poll(0, SelectMode.SelectRead))
				Thread.Sleep(0);


			try
			{
				messageString = sr.ReadLine();
				tmp = messageString + "\r\n";
				// The first three characters are the status code. 4xx and 5xx replies have no text
				// block and give an empty result, and so does a reply that cannot be read to its
				// end. Any other code reads lines up to the lone "." and includes that line.
				int resint = Int32.Parse(tmp.Substring(0,3));
				switch(resint/100)
				{
					//シングルライン用。
					case 4:
					case 5:
						tmp = "";
						break;

                    //マルチライン用
					default:
						tmp = "";
						messageString = sr.ReadLine();
						while(messageString != ".")
						{
							//"."の前に切れた
							if(messageString == null) throw new EndOfStreamException();
							// A doubled leading dot is the server's stuffing and is removed.
							tmp += (messageString.StartsWith("..") ? messageString.Substring(1) : messageString) + "\r\n";
							messageString = sr.ReadLine();
						}
						tmp += messageString + "\r\n";
						break;
				}
            
			}
			catch(System.Exception)
			{
				tmp = "";
			}
			return tmp;
		}

		//文字コードのコード化されている時の解析プログラム
		private String DecodeBcode(String ptext)
		{
			String[] list = ptext.Split('?');
			if(list[2] == "Q")
				return ptext;
			byte[] base64 = Convert.FromBase64String(list[3]);
			String decoded = Encoding.GetEncoding(list[1]).GetString(base64);
			if(list[0] == "Re: =") return "Re: " + decoded;
			return decoded;
		}

		//Content-Type:の中にcharsetが含まれているのでそれを処理する。
		private String getCharValue(String content)
		{
			String charset = "";
			Int32 semi = content.IndexOf(";", 0);
			if(semi >= 0)
				charset = content.Substring(0, semi);
			else
				charset = content;
			Int32 first = charset.IndexOf("\"", 0);
			Int32 second = charset.IndexOf("\"", first + 1);
			if(second >= 0)
				charset = charset.Substring(first + 1, second - first - 1);
			else
			{
				Int32 delimiter = charset.IndexOf("=", 0);
				charset = charset.Substring(delimiter + 1);
			}
			return charset;
		}


		//とりあえずの暫定実装。
		public String getNews()
		{
			String groupname = "microsoft.public.jp.excel";
			String con = "";

			//グループ選択
			con += sendMessage("GROUP " + groupname);
			String responseString = getMessage();
			con += responseString;
			//グループが無い時など
			if(!responseString.StartsWith("211")) return con + NewsDisconnect();

			//最後の記事を読む
			Int32 endnum = Int32.Parse(responseString.Split(' ')[3]);
			con += sendMessage("HEAD " + endnum.ToString());
			String headString = getMultiMessage();
			con += headString;

			con += sendMessage("BODY " + endnum.ToString());
			String bodyString = getMultiMessage();

			// The connection is closed before parsing, because the head and body are already held
			// as strings.
			con += NewsDisconnect();



			//文字列の処理
			NewsArticle ne = new NewsArticle(headString, bodyString);

			con += ne.GetHeaderValue("Subject") + "\r\n";
			con += ne.GetHeaders();
			con += ne.GetBody();
			con += ne.GetDate() + "\r\n";

			return con;
		}
	}
}
