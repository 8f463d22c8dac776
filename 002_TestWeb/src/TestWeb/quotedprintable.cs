/*
 * Turns quoted-printable text into raw bytes for callers that then decode them with a chosen
 * charset.
 */
using System;
using System.Text.RegularExpressions;

namespace TestWeb
{
	public class QuotedPrintable
	{
		public QuotedPrintable()
		{
		}

		/// <summary>
		/// Soft line breaks ("=\r\n") are removed first. Each =XX becomes that byte, and text
		/// between escapes becomes its ASCII bytes, so "a=3Db" gives 0x61, 0x3D, 0x62. An "=" not
		/// followed by two hex digits stays a literal character.
		/// </summary>
		public static byte[] GetBytes(string src)
		{
			Regex reg = new Regex("[=](?<bit1>[0-9a-fA-F])(?<bit2>[0-9a-fA-F])");

			string msrc = Regex.Replace(src, "=\r\n", "");

			Match mt;

			mt = reg.Match(msrc);

			int from = 0;

			System.Collections.ArrayList barray = new System.Collections.ArrayList();
			while(mt.Success == true)
			{
				string text = msrc.Substring(from, mt.Index - from);

				if(text != "")
				{
					byte[] array = System.Text.Encoding.ASCII.GetBytes(text);

					foreach(byte t in array)
						barray.Add(t);
				}

				string strbyte = mt.Groups["bit1"].Value.ToString() + mt.Groups["bit2"].Value.ToString();

				byte codebyte = Byte.Parse(strbyte, System.Globalization.NumberStyles.HexNumber);

				barray.Add(codebyte);

				from = mt.Index + 3;

				mt = mt.NextMatch();
			}

			if(from < msrc.Length)
			{
				string text = msrc.Substring(from, msrc.Length - from);

				if(text != "")
				{
					byte[] array = System.Text.Encoding.ASCII.GetBytes(text);

					foreach(byte t in array)
						barray.Add(t);
				}
			}

			byte[] ret = new byte[barray.Count];
			int count = 0;
			foreach(byte t in barray)
				ret[count++] = t;

			return ret;
		}
	}
}
