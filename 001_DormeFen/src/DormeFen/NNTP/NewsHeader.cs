using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Globalization;

namespace DormeFen.NNTP
{
	[Serializable()]
	public class NewsHeader{
		private System.Collections.Hashtable headers;
		private System.DateTime Date;
		private string From;
		private string Subject;

		/// <summary>
		/// デコードされた件名
		/// </summary>
		public string ArticleSubject{
			get{
				return Subject;
			}
		}

		public string ArticleFrom{
			get{
				return From;
			}
		}

		/// <summary>
		/// 基本コンストラクタ
		/// </summary>
		public NewsHeader(){
			headers=new System.Collections.Hashtable();
		}


		/// <summary>
		/// ポスト画面からポスト画面まで持ってくる時などに。RFC1036で必須とされているやつ。
		/// </summary>
		/// <param name="name">Display Name部分</param>
		/// <param name="address">username部分</param>
		/// <param name="group">Newsgroups部分</param>
		/// <param name="subject">Subject部分</param>
		public NewsHeader(string name,string address,string group,string subject){
			headers=new System.Collections.Hashtable();

			string bFrom=EncodeFrom(name,address);
			headers.Add("From",bFrom);

			Subject=subject;
			headers.Add("Subject",EncodeSubject(subject));
			// SetNowDate adds the Date header with Add, so calling it twice on one instance would
			// throw on the duplicate key.
			SetNowDate();
			headers.Add("Newsgroups",group);
			headers.Add("Content-Type","text/plain; charset=\"iso-2022-jp\"");
			headers.Add("Content-Transfer-Encoding","7bit");
			headers.Add("MIME-Version","1.0");
			headers.Add("X-Newsreader", NNTPClient.xreader);
		}

		/// <summary>
		/// メッセージIDとかばりばり入れて使いたい時
		/// </summary>
		/// <param name="h">ポストされた記事の文字列</param>
		public NewsHeader(string h){
			//ヘッダ名の大文字小文字は区別しません
			headers=new System.Collections.Hashtable(StringComparer.OrdinalIgnoreCase);
			// Unfolds wrapped headers: a CRLF followed by whitespace is removed, so
			// "Subject: ab\r\n cd\r\n" becomes "Subject: ab cd\r\n".
			string src=Regex.Replace(h,"\r\n(?=[ \t])","");
			// A header is only picked up when written as "Name: value" and ended by CRLF; a last
			// line without CRLF is not matched.
			Regex rep=new Regex("(?<key>[-\\w]+): (?<value>[^\r]+)\r\n");
			//HashTableに記事のヘッダを順に登録
			for(Match m=rep.Match(src);m.Success;m=m.NextMatch()){
				string key=m.Groups["key"].Value.ToString();
				string val=m.Groups["value"].Value.ToString();
				// Only the first occurrence of a repeated header is kept.
				if(!headers.ContainsKey(key))headers.Add(key,val);
			}
			if(ContainsKey("Subject")){//上とかぶるけど。。。
				Subject=GetSubjectDecode(headers["Subject"].ToString());
			} 
			if(ContainsKey("From")){//後々表示する時のため。
				From=GetSubjectDecode(headers["From"].ToString());
			} 
			if(ContainsKey("Date"))SetDate(headers["Date"].ToString());
		}

		/// <summary>
		/// 記事ヘッダ(HashTable)から、ほしいキーの値を取り出す
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public string GetHeaderValue(string key){
			if(ContainsKey(key)){
				return headers[key].ToString();
			} else {
				// A missing key yields this fixed text, not null, so check ContainsKey first when
				// absence matters.
				return "そのキーは含まれていません。";
			}
		}
		
		/// <summary>
		/// ヘッダの全部を渡します(文字列版)
		/// </summary>
		/// <returns></returns>
		public string GetHeaders(){
			System.Collections.IDictionaryEnumerator itr=headers.GetEnumerator();
			string msg="";
			// Hashtable enumeration order is unspecified, so the output order need not match the
			// order headers were added.
			for(;itr.MoveNext();)msg+=itr.Key.ToString()+": "+itr.Value.ToString()+"\r\n";
			return msg;
			
		}

		/// <summary>
		/// HashTableにそのキーが含まれているかどうかを判定します
		/// </summary>
		/// <param name="key">調べたいヘッダのキー</param>
		/// <returns>bool値</returns>
		public bool ContainsKey(string key){
			return headers.ContainsKey(key);
		}

		/// <summary>
		/// 件名読み取り用。文字列を渡せば、元に戻してくれます。
		/// </summary>
		/// <param name="src">デコードを行いたい任意の文字列</param>
		/// <returns>任意に変換された文字列</returns>
		public string GetSubjectDecode(string src){
			//デコードしたい=?ISO-2022-JP?B?GyRCIW8jSSRJIW8jSSRJIW8jSSRJGyhC?=みたいな文字列を読み取り
			Regex r=new Regex("=[?](?<enc>[-\\w\\d^?]+)[?](?<form>[BQ])[?](?<src>[^?]+)[?]=");
			//RegexのMatch
			Match m;
			//テキストストリーム型
			string sDecodedSubject="";
			//基本的にこれは最初は0
			m=r.Match(src);
			// End of the previous encoded word; text between encoded words is copied through
			// unchanged.
			int MatchEnd=0;
			//マッチする部分がある限りループ
			for(;m.Success;m=m.NextMatch()){
				//読み飛ばす部分はそのまま挿入、ただしencoded-word同士の間の空白は除く
				if(MatchEnd==0||src.Substring(MatchEnd,m.Index-MatchEnd).Trim(' ','\t')!="")sDecodedSubject+=src.Substring(MatchEnd,m.Index-MatchEnd);
				//charsetならcharset,B暗号化かQ暗号化かの形式,暗号化された文
				string enc=m.Groups["enc"].ToString(),form=m.Groups["form"].ToString(),bSrc=m.Groups["src"].ToString();
				//テキストにしたバイトストリーム
				try{
					if(form=="B"){
						// Bad Base64 throws FormatException, which is not caught here; an unknown
						// charset name leaves the encoded word as it is.
						byte[] bSubject=Convert.FromBase64String(bSrc);
						sDecodedSubject+=Encoding.GetEncoding(enc).GetString(bSubject);
					} else if(form=="Q"){
						//Q形式では"_"が空白
						byte[] bSubject=QuotedPrintable.GetBytes(bSrc.Replace('_',' '));
						sDecodedSubject+=Encoding.GetEncoding(enc).GetString(bSubject);
					}
				} catch(ArgumentException){
					sDecodedSubject+=m.Value;
				}
				//もう一度読みます
				MatchEnd=m.Index+m.Length;
			}
			//読み取られていない部分があるなら、
			if(MatchEnd<src.Length)sDecodedSubject+=src.Substring(MatchEnd,src.Length-MatchEnd);
			//元に戻した件名を渡す。
			return sDecodedSubject;
		}

		/// <summary>
		/// 文字列をiso-2022-jpのBase64形式に暗号化する
		/// </summary>
		/// <param name="src"></param>
		/// <returns></returns>
		public string GetSubjectEncode(string src){
			// Example: "abc" gives bytes 61 62 63, Base64 "YWJj", result "=?iso-2022-jp?B?YWJj?=".
			byte[] bSubject=Encoding.GetEncoding("iso-2022-jp").GetBytes(src);
			string sCoded=Convert.ToBase64String(bSubject);
			string msg = "=?iso-2022-jp?B?" + sCoded + "?=";
			return msg;
		}

		/// <summary>
		/// 記事を投稿する時の用
		/// 2バイト文字が無ければ暗号化しない
		/// </summary>
		/// <param name="subject">テキストのままの件名</param>
		/// <returns>2バイト文字を含んでいれば暗号化された件名</returns>
		public string EncodeSubject(string subject){
			if(TextCheck.IsSingleByteString(subject)){
				return subject;
			} else {
				//暗号化
				return GetSubjectEncode(subject);
			}
		}

		/// <summary>
		/// 名前とアドレスから、投稿する時に使うFrom部分を作る
		/// </summary>
		/// <param name="name"></param>
		/// <param name="address"></param>
		/// <returns></returns>
		public string EncodeFrom(string name,string address){
			string disp="\""+name+"\"";
			// From keeps the unencoded form for display; only the returned value goes into the
			// header.
			From=disp+" <"+address+">";
			if(!TextCheck.IsSingleByteString(name)){
				disp=GetSubjectEncode(disp);
			}
			return disp+" <"+address+">";
		}

		/// <summary>
		/// 文字列からだと面倒くさいのでDateTime型にお願いします
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		private bool SetDate(string date){
			//まず日付のパターンを見てからパースしましょって話です
			Regex r=new Regex("(?<forward>\\w{3}, \\d{1,2} \\w{3} \\d{4} \\d{2}:\\d{2}:\\d{2} [+-])(?<h>\\d{2})(?<m>\\d{2})");
			Match m=r.Match(date);
			if(m.Success){
				//時差の符号までの部分
				string forward=m.Groups["forward"].Value.ToString();
				//時差の上2桁と
				string h=m.Groups["h"].Value.ToString();
				//下2桁
				string min=m.Groups["m"].Value.ToString();
				//時差の部分をコロン区切りにしてる
				string af=forward+h+":"+min;
				//時差修正、うまくいけばtrueを
				return DateTime.TryParseExact(af,"ddd, d MMM yyyy HH':'mm':'ss zzz",DateTimeFormatInfo.InvariantInfo,DateTimeStyles.None,out Date);
			} else {
				//うまくいかなければfalseを
				return false;
			}
		}

		/// <summary>
		/// 投稿する時に現在時刻を記事に付ける
		/// </summary>
		private void SetNowDate(){
			Date=DateTime.Now;
			//ここから時差表示の変な冒険の始まりです
			string res=Date.ToString("ddd, d MMM yyyy HH':'mm':'ss zzz",DateTimeFormatInfo.InvariantInfo);
			// zzz produces "+09:00"; cutting out the colon gives "+0900", the form used in the
			// Date header.
			res=res.Substring(0,res.Length-3)+res.Substring(res.Length-2,2);
			//ここまで
			headers.Add("Date",res);
		}
		
		/// <summary>
		/// 記事view用。投稿時刻を日本語表示で持ってくる。
		/// </summary>
		/// <returns></returns>
		public string GetDate(){
			//Dateヘッダが無いか読めなかった
			if(Date==DateTime.MinValue)return "時刻が指定されていません。";
			try{
				string dateSchars=Date.ToString("yyyy'年'MM'月'dd'日' HH'時'mm'分'ss'秒'",DateTimeFormatInfo.CurrentInfo);
				return dateSchars;
			} catch(System.NullReferenceException){
				return "時刻が指定されていません。";
			}
		}

		public void SetHeader(string hkey,string hvalue){
			// Replaces an existing value instead of throwing, as Hashtable.Add would on a
			// duplicate key.
			if(ContainsKey(hkey))headers[hkey]=hvalue;else headers.Add(hkey,hvalue);
		}
	}
}
