using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;//Threadを使います
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;//TreeViewで使います
using System.Collections;//ArrayListを使います。
using DormeFen.Forms;//独自フォーム

namespace DormeFen.NNTP
{
/// <summary>
/// 主にOutlookでいう全体
/// </summary>
public class NNTPClient{
	/// <summary>
	/// 自身の識別文字列
	/// </summary>
	public const String xreader = "CSNewsClient 0.0.4.0";

	/// <summary>
	/// ソケットを作っているのだぞ
	/// </summary>
	private Socket netNewsSocket = null;
	
	/// <summary>
	/// ネットワークストリームを作っているのだぞ
	/// </summary>
	private NetworkStream netNewsStream = null;

	/// <summary>
	/// 名前。PostArticleFormからここに来る。
	/// </summary>
	public string from="";
	
	/// <summary>
	/// メールアドレス。
	/// </summary>
	public string address="";

	/// <summary>
	/// 件名。
	/// </summary>
	public string subject="";

	/// <summary>
	/// ニュースグループ。
	/// </summary>
	public string group="";

	/// <summary>
	/// 本文。
	/// </summary>
	public string body="";

	/// <summary>
	/// 主なコンストラクタ
	/// </summary>
	public NNTPClient(){
	}

	/// <summary>
	/// まず使うやつ。
	/// </summary>
	/// <param name="serverName">サーバ名</param>
	/// <param name="port">ポート</param>
	/// <returns></returns>
	public string NewsConnect(string serverName, int port){
		//ソケット
		netNewsSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		//戻り値用
		string msg = "";
		// Any failure in lookup or connect closes the socket and returns "not connected" with
		// netNewsStream still null, so no command can be sent afterwards.
		try{
			//サーバ名を与えて、IPV4アドレスを持ってくる
			IPAddress serverIP = Dns.GetHostByName(serverName).AddressList[0];
			//ソケットに繋げて
			IPEndPoint ep = new IPEndPoint(serverIP,port);
			// Only the first resolved address is tried.
			netNewsSocket.Connect(ep);
			//ストリームを用意して
			netNewsStream = new NetworkStream(netNewsSocket);
		} catch (Exception){
			//繋げなかったはダメだよ
			netNewsSocket.Close();
			msg="not connected";
			return msg;
		}
		//サーバからのレスポンス
		msg = getMessage();
		// The first line read is the server's greeting reply.
		return msg;
	}

	/// <summary>
	/// 使い終わったら使うやつ。
	/// </summary>
	/// <returns></returns>
	public string NewsDisconnect(){
		//とりあえずQUIT言っとく
		sendMessage("QUIT");
		//サーバからの返答貰っとく
		string msg = getMessage();
		//ストリームを始末して
		netNewsStream.Close();
		netNewsStream = null;
		//ソケットを始末します
		netNewsSocket.Close();
		// After this a new NewsConnect is needed before any further command.
		netNewsSocket = null;
		return msg;
	}
	
	/// <summary>
	/// これも使うやつ。
	/// </summary>
	/// <param name="input"></param>
	public string sendMessage(string input){
		//コマンドは1行だけ
		if(input!=null)input=input.Replace("\r","").Replace("\n","");
		//行末に<CR,LF>付けないと動いてくれません。
		String msg = input + "\r\n";
		//バイト配列に変換して
		Byte[] writeBuffer=Encoding.ASCII.GetBytes(msg);
		//送る
		netNewsStream.Write(writeBuffer,0,writeBuffer.Length);
		netNewsStream.Flush();
		// Returns the exact text sent, CRLF included, so callers can append it to their
		// transcript.
		return msg;
	}
	
	/// <summary>
	/// ポストする時の命令。
	/// </summary>
	/// <param name="post">PostArticleFormが文字列化したものがはいります。</param>
	/// <returns></returns>
	public string Post(string post){
		string msg="";
		msg+=sendMessage("POST");
		string reply=getMessage();
		msg+=reply;
		// The article is sent as ASCII only after the server accepts POST with 340; characters
		// outside ASCII become '?', so the text must already be 7-bit. The final reply comes only
		// after the article's closing "." line.
		if(!reply.StartsWith("340"))return msg;
		msg+=sendNewsArticle(post);
		msg+=getMessage();
		return msg;
	}

	/// <summary>
	/// 記事本体をそのまま送ります。
	/// </summary>
	/// <param name="post"></param>
	private string sendNewsArticle(string post){
		//バイト配列に変換して
		Byte[] writeBuffer=Encoding.ASCII.GetBytes(post);
		//送る
		netNewsStream.Write(writeBuffer,0,writeBuffer.Length);
		netNewsStream.Flush();
		return post;
	}

	/// <summary>
	/// サーバからの返答読む
	/// </summary>
	/// <returns></returns>
	public string getMessage(){
		StreamReader sr = new StreamReader(netNewsStream,Encoding.UTF8);
		string msg = "";
		string input="";
		//待ち
		while(!netNewsSocket.Poll(0,SelectMode.SelectRead)){
			// Busy-waits with no timeout until the server has sent something or closed the
			// connection.
			System.Threading.Thread.Sleep(0);
		}
		try{//受け取る
			msg = sr.ReadLine();
			input = msg + "\r\n";
		}catch(Exception ex){//返事が無かったはダメだよ
			input = input + ex.Message + "\r\n";
		}
		//大概の時使うと思う。
		return input;
	}

	/// <summary>
	/// ARTICLEの時などにヘッダやらボディやら同時に返ってくる。そういう時はこっち
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	public string getMultiMessage(out string msg){
		StreamReader sr=new StreamReader(netNewsStream,Encoding.UTF8);
		//サーバからのレスポンス。
		string body="";
		//本体出すための文字列
		msg="";
		string input="";
		while(!netNewsSocket.Poll(0,SelectMode.SelectRead))System.Threading.Thread.Sleep(0);
		try{//うるさいので省略
			body = sr.ReadLine();
			input = body + "\r\n";
			// The first three characters are the status code; 4xx or 5xx means no data lines
			// follow, e.g. 423 / 100 = 4, and msg stays empty.
			int status=int.Parse(input.Substring(0,3));
			switch(status/100){
				case 4:
				case 5:
					return input;
			}
			body = sr.ReadLine();
			while(body!="."){
				//終わりの"."の前に切れた
				if(body==null)throw new EndOfStreamException();
				msg+=(body.StartsWith("..")?body.Substring(1):body)+"\r\n";
				body=sr.ReadLine();
			}
			// The terminating "." line is appended to msg as well.
			msg+=body+"\r\n";
		} catch(Exception ex) {
			input = input + ex.Message + "\r\n";
			//読みかけの本体は使いません
			msg="";
		}
		return input;
	}

	/// <summary>
	/// ここからたぶん下はなんか過渡期のです。気にしないで下さいすいません
	/// 私は使ってない。
	/// </summary>
	/// <param name="ptext"></param>
	/// <returns></returns>
	private string DecodeBcode (string ptext) {
	//base64デコード
	//=?ISO-2022-JP?B?GyRCIW8jSSQhbyNJJCFvI0kkIRsoQg==?=

	//分離
	char[] charVar ={'?'};
	string [] sSrc = ptext.Split(charVar);
	// Splitting "=?ISO-2022-JP?B?text?=" on '?' gives "=", charset, form, text, "="; a leading
	// "Re: " ends up in the first part.
	if(sSrc[2] == "Q"){
		return ptext;
	}
	//変換
	byte[] bSubject = Convert.FromBase64String(sSrc[3]);
	//デコード
	string note = Encoding.GetEncoding(sSrc[1]).GetString(bSubject);

	if(sSrc[0] == "Re: ="){
		return "Re: " + note;
	}else{
		return note;
	}
	}

	/// <summary>
	/// charsetを取る奴。未だに使ってない。
	/// </summary>
	/// <param name="content"></param>
	/// <returns></returns>
	private string getCharValue( string content )
	{
		string iso = "";

		int intCount = content.IndexOf(";");
		if ( intCount >= 0 ){
			iso = content.Substring(0,intCount);
		}else{
			iso = content;
		}

		// Example: 'charset="iso-2022-jp"' gives iso-2022-jp; without quotes the text after '=' is
		// taken, so "charset=utf-8; x" gives utf-8.
		intCount = iso.IndexOf(@"""");
		int intCount2 = iso.IndexOf(@"""",intCount+1);
		if ( intCount2 >= 0 ){
			iso = iso.Substring(intCount+1,intCount2-intCount-1);
		}else{
			intCount = iso.IndexOf("=");
			iso = iso.Substring(intCount+1);
		}
		return iso;
	}


	//暫定
	public string getNews(){
		string group="microsoft.public.jp.excel";
		//server responses
		string msg="";
		msg += sendMessage("GROUP " + group);
		string gmsg = getMessage();
		msg += gmsg;
		//グループが無い時など
		if(!gmsg.StartsWith("211"))return msg;
		string[] ssrc;
		char[] charVar={' '};
		//レスポンスコード、記事数、最初の記事番号、最後の記事番号
		ssrc=gmsg.Split(charVar);
		// The GROUP reply is "211 count first last", so index 3 is the last article number.
		int last=int.Parse(ssrc[3]);
		string msgInfo="<exFQfNHiFHA.2916@TK2MSFTNGP14.phx.gbl>";
		//本体の暗号化されたもの
		string header;
		string body;
		//テスト
		msg+=this.sendMessage("HEAD " + msgInfo);
		msg+=getMultiMessage(out header);
		//本体の暗号化されたもの
		msg += header;
		//本体取る
		msg+=this.sendMessage("BODY " + msgInfo);
		//暗号化されたもの
		msg += getMultiMessage(out body);
		msg += body;
		//デコードした結果
		//ニュースアーティクル（一記事分）
		NewsArticle newsMsg=new NewsArticle(header,body);
		//件名
		msg += newsMsg.GetSubject() +"\r\n";
		//ヘッダ
		msg+=newsMsg.GetHeaders();
		//取り出した本体。
		msg +=newsMsg.GetDecodedBody();
		//投稿日。
		msg += newsMsg.GetDate() + "\r\n";
		//終わり
		return msg;
	}

	/// <summary>
	/// 指定したnewsgroupのサーバにあるヘッダをくらって記事ツリーに反映させる。
	/// </summary>
	/// <param name="group">newsgroupの名前</param>
	/// <param name="articleTreeView">更新するツリーのビュー</param>
	/// <param name="articleNodeDictionary">記事のキーが記事のidのディレクトリ</param>
	/// <param name="articleDictionary">記事のキーが記事のidのディレクトリ</param>
	/// <returns></returns>
	public string GetHeaders(string group,ref TreeView articleTreeView,ref NewsArticleNodeDictionary articleNodeDictionary,ref NewsArticleDictionary articleDictionary){
		//戻り値
		string msg="";
		string smsg="";
		msg+=sendMessage("GROUP "+group);
		smsg+=getMessage();
		//グループが無い時など
		if(!smsg.StartsWith("211"))return msg+smsg;
		string[] ssrc;
		char[] charVar={' '};
		ssrc=smsg.Split(charVar);
		//最小記事番号と最大記事番号
		int first=int.Parse(ssrc[2]);
		int end=int.Parse(ssrc[3]);
		//前回のendを最初にする。
		if(articleDictionary.End>0){
			first=articleDictionary.End;
		} else {
			articleDictionary.Start=first;
		}
		articleDictionary.End=end;
		MessageBox.Show(group + " " + first + " " + end);
		//0件ではない限り
		if(end>=first){
			//指定範囲の記事のヘッダをくらってdictionaryに登録する
			for(int i=first;i<=end;i++){
				msg+=sendMessage("HEAD "+i);
				string header;
				msg+=getMultiMessage(out header);
				msg+=header;
				// Only replies with at least one "Name: value" line become articles; an error
				// reply leaves header empty and is skipped.
				if(Regex.IsMatch(header,"[-\\w\\d]: [^\r]+\r\n")){
					NewsArticle ar=new NewsArticle(header);
					articleDictionary.AddNewsArticle(i,ar);
				}
			}
		}
		//newsgroupのノードを作る。
		TreeNode tnode=NewsArticleNode.MakeTree(group,ref articleDictionary,out articleNodeDictionary);
		//表示する。
		articleTreeView.Nodes.Add(tnode);
		return msg;
	}


	/// <summary>
	/// 記事と指定した番号の空のbodyを取る
	/// </summary>
	/// <param name="id">おくりたいid(message-idでも記事番号でも行ける)</param>
	/// <param name="body">取られたbodyを返すための文字列</param>
	/// <returns>サーバからのレスポンス</returns>
	public string GetBody(string id,out string body){
		//戻り値用
		string msg="";
		//サーバに送る
		msg+=sendMessage("BODY "+id);
		//空のbody作るのは面倒くさいので関数内でやります
		msg+=getMultiMessage(out body);
		// body is empty when the server answered 4xx or 5xx.
		msg+=body;
		return msg;
	}


	/// <summary>
	/// 記事を取る試みです。
	/// </summary>
	/// <param name="id"></param>
	/// <param name="article"></param>
	/// <returns></returns>
	public string GetArticle(string id,out string article){
		//戻り値用
		string msg="";
		//サーバに送る
		msg+=sendMessage("ARTICLE "+id);
		//空のbody作るのは面倒くさいので関数内でやります
		msg+=getMultiMessage(out article);
		msg+=article;
		return msg;
	}
}
}
