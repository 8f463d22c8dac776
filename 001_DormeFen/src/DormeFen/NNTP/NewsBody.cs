/*
 * Holds a news body in two forms: the text to send and the text to show. The one-argument
 * constructor encodes display text to iso-2022-jp for posting. The two-argument constructor
 * reinterprets received text using the charset in the content type.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;//DateTimeFormatInfo

namespace DormeFen.NNTP
{
	[Serializable()]
	public class NewsBody{
		private string EBody;
		private string DBody;

		public NewsBody(){
			EBody="";
			DBody="";
		}
		public NewsBody(string body){
			DBody=body;
			EBody=EncodeBody(DBody);
		}
		public NewsBody(string body,string ct){
			EBody=body;
			DBody=body;
			Regex r=new Regex("charset=[\"]?(?<charset>[-\\w]+)[\"]?[;$]?");
			//content-typeのcharsetを取得
			Match m=r.Match(ct);
			if(m.Success){
				string charset=m.Groups["charset"].Value.ToString();
				//encodeされた形の文字列をUTF8でバイト配列にする
				Byte[] bB=Encoding.UTF8.GetBytes(EBody);
				//そのバイト配列を指定された文字コードで文字列に戻す、知らない文字コードならそのまま
				try{
					// The received characters become UTF-8 bytes that are decoded with the named
					// charset; an unknown charset keeps DBody as the raw text.
					DBody=Encoding.GetEncoding(charset).GetString(bB);
				} catch(ArgumentException){}
			}
		}

		public string GetEncodedBody(){//メッセージ本体をpostとかに渡す用にする。
			return EBody;
		}

		public string GetDecodedBody(){//メッセージ本体を見る人用。
			return DBody;
		}

		/// <summary>
		/// 主文暗号化
		/// </summary>
		/// <param name="body"></param>
		/// <returns></returns>
		public string EncodeBody(string body){
			Byte[] byteDBody=Encoding.GetEncoding("iso-2022-jp").GetBytes(body);
			// Any byte above 0x7F becomes '?' here.
			string sEBody=Encoding.ASCII.GetString(byteDBody);
			return sEBody;
		}
	}
}
