/*
 * Turns quoted-printable text into bytes. Soft line breaks are removed, each "=XX" hex pair
 * becomes one byte, and the text between pairs is copied as ASCII bytes.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace TestWeb
{
	/// <summary>
	/// QuotedPrintableのデコード
	/// </summary>
	public class QuotedPrintable
	{
		public static byte[] GetBytes(String src)
		{
			Regex r = new Regex(@"[=](?<bit1>[0-9a-fA-F])(?<bit2>[0-9a-fA-F])");
			// Dropping "=\r\n" first keeps soft breaks out of the hex matches.
			String str = Regex.Replace(src, "=\r\n", "");
			Match m = r.Match(str);
			int end = 0;
			ArrayList arr = new ArrayList();

			
			while(m.Success)
			{
				String text = str.Substring(end, m.Index - end);
				if(text != "")
				{
					byte[] tmparray = Encoding.ASCII.GetBytes(text);
					foreach(byte x in tmparray)
							arr.Add(x);
				}

				String tmpstr = m.Groups["bit1"].Value.ToString() +
					m.Groups["bit2"].Value.ToString();
				byte tmpbyte = Byte.Parse(tmpstr, System.Globalization.NumberStyles.AllowHexSpecifier);
				arr.Add(tmpbyte);
				// Each match is three characters long. For example, "a=3Db" gives 0x61, 0x3D,
				// 0x62.
				end = m.Index + 3;
				m = m.NextMatch();
			}

			if(end < str.Length)
			{
				String text = str.Substring(end, str.Length- end );
				if(text != "")
				{
					byte[] tmparray = Encoding.ASCII.GetBytes(text);
					foreach(byte x in tmparray)
						arr.Add(x);
				}
			}


			byte[] ans = new byte[arr.Count];
			int i = 0;
			foreach(byte x in arr)
			{
				ans[i] = x;
				i++;
			}

			return ans;
		}


	}
}
