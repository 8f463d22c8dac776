/*
 * Turns a quoted-printable string into bytes. Soft line breaks "=\r\n" are removed first. Each
 * "=XX" hex pair then becomes one byte, and the text between pairs becomes ASCII bytes in order.
 * For example, "a=41b" gives 0x61, 0x41, 0x62. An "=" without two hex digits after it stays a
 * literal byte.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace DormeFen.NNTP
{
	/// <summary>
	/// QuotedPrintable型でバイト配列は帰ってくる。
	/// </summary>
	public class QuotedPrintable{
		static public byte[] GetBytes(string src){
			//QuotedPrintable形式
			Regex r=new Regex("[=](?<bit1>[0-9a-fA-F])(?<bit2>[0-9a-fA-F])");
			//=CRLFをフィルタします
			string iSrc=Regex.Replace(src,"=\r\n","");
			//変なフィルタリング
			Match m=r.Match(iSrc);
			//第n文字
			int end=0;
			//下で使われます。
			System.Collections.ArrayList array=new System.Collections.ArrayList();
			//もしマッチすれば
			for(;m.Success;m=m.NextMatch()){
				//第n文字目からn個
				string not_encoded=iSrc.Substring(end,m.Index-end);
				//通常文字をバイト配列にしてArrayListさんに渡すとバイト値の列になります
				if(not_encoded!=""){
					// Characters outside ASCII turn into '?' bytes.
					byte[] notEncBytes=Encoding.ASCII.GetBytes(not_encoded);
					//通常文字をArrayListさんに渡す。
					foreach(byte b in notEncBytes)array.Add(b);
				}
				//暗号化された文字列から16進2桁を取り出しました
				string bit=m.Groups["bit1"].Value.ToString()+m.Groups["bit2"].Value.ToString();
				//byteで格納
				byte aByte=byte.Parse(bit,System.Globalization.NumberStyles.AllowHexSpecifier);
				//暗号文の文字をArrayListさんに渡す
				array.Add(aByte);
				//次の頭3つはスルー
				end=m.Index+3;
			}
			//暗号文の後ろに通常文字が含まれている場合
			if(end<iSrc.Length){
				// Text after the last escape, such as "b" in "a=41b", is appended here.
				string not_encoded=iSrc.Substring(end,iSrc.Length-end);
				if(not_encoded!=""){
					byte[] notEncBytes=Encoding.ASCII.GetBytes(not_encoded);
					foreach(byte b in notEncBytes)array.Add(b);
				}
			}
			//最終的に帰ってくるバイト配列
			byte[] bytes=new byte[array.Count];
			// Copies the collected bytes into an array of exactly their count.
			int count=0;
			foreach(byte b in array)bytes[count++]=b;
			return bytes;
		}
	}
}
