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
			String tmpstr = ptext;
			String[] tmpb = tmpstr.Split('?');
			if(tmpb[2] == "Q")
				return ptext;
			byte[] tmpc = Convert.FromBase64String(tmpb[3]);
			String tmpstr2 = Encoding.GetEncoding(tmpb[1]).GetString(tmpc);
			if(tmpb[0] == "Re: =") return "Re: " + tmpstr2;
			return tmpstr2;
		}

		//Content-Type:の中にcharsetが含まれているのでそれを処理する。
		private String getCharValue(String content)
		{
			String tmp1 = "";
			Int32 int1 = content.IndexOf(";", 0);
			if(int1 >= 0)
				tmp1 = content.Substring(0, int1);
			else
				tmp1 = content;
			Int32 int2 = tmp1.IndexOf("\"", 0);
			Int32 int3 = tmp1.IndexOf("\"", int2 + 1);
			if(int3 >= 0)
				tmp1 = tmp1.Substring(int2 + 1, int3 - int2 - 1);
			else
			{
				Int32 int4 = tmp1.IndexOf("=", 0);
				tmp1 = tmp1.Substring(int4 + 1);
			}
			return tmp1;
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
