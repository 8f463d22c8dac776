/*
 * Pairs a header and a body and passes most calls through to them. The constructors build an
 * article to post, an article read from the server whose body is decoded by its Content-Type, or
 * one with headers only and an empty body.
 */
using System;
using System.Text.RegularExpressions;

namespace DormeFen.NNTP
{
	/// <summary>
	/// ヘッダとボディをまとめた一記事分
	/// </summary>
	[Serializable()]
	public class NewsArticle{
		private NewsHeader header;
		private NewsBody body;

		/// <summary>
		/// ポストする記事
		/// </summary>
		public NewsArticle(string name,string address,string groups,string subject,string b){
			header=new NewsHeader(name,address,groups,subject);
			body=new NewsBody(b);
		}

		/// <summary>
		/// サーバから取った記事。ContentTypeのcharsetでボディをデコードします
		/// </summary>
		public NewsArticle(string h,string b){
			header=new NewsHeader(h);
			body=new NewsBody(b,header.GetHeaderValue("Content-Type"));
		}

		/// <summary>
		/// ヘッダだけの記事
		/// </summary>
		public NewsArticle(string h){
			header=new NewsHeader(h);
			body=new NewsBody();
		}

		public void SetHeader(string hkey,string hvalue){
			header.SetHeader(hkey,hvalue);
		}

		public string GetHeaderValue(string key){
			return header.GetHeaderValue(key);
		}

		public bool ContainsKey(string key){
			return header.ContainsKey(key);
		}

		public string GetHeaders(){
			return header.GetHeaders();
		}

		public string GetDate(){
			return header.GetDate();
		}

		public string GetSubject(){
			return header.ArticleSubject;
		}

		public string GetFrom(){
			return header.ArticleFrom;
		}

		public string GetDecodedBody(){
			return body.GetDecodedBody();
		}

		/// <summary>
		/// POSTの後に送る全文。ヘッダ、空行、"."で始まる行は"."を重ねたボディ、最後の"."の行。
		/// </summary>
		public string BeforePost(){
			// Doubles a leading dot on every line, so a body line ".x" goes out as "..x" and is
			// not taken for the terminating "." line; stuffing is applied to the encoded text
			// actually sent.
			string b=Regex.Replace(body.GetEncodedBody(),"^[.]","..",RegexOptions.Multiline);
			return header.GetHeaders()+"\r\n"+b+"\r\n.\r\n";
		}
	}
}
