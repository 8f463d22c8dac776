/*
 * Checks whether a string holds only a narrow set of ASCII characters.
 */
using System;
using System.Text.RegularExpressions;

namespace TestWeb
{
	/// <summary>
	/// 日本語が含まれているかを探します
	/// </summary>
	public class TextCheck
	{
		/// <summary>
		/// 文章に漢字、かな、カナが含まれていないかを確認します
		/// </summary>
		public static bool IsSingleByteString(String src)
		{
			// An empty string fails the "+" and counts as not single-byte.
			Regex reg = new Regex("^[a-zA-z0-9\\.\\,\\s]+$");
			if(reg.IsMatch(src))
				return true;
			else
				return false;
		}
	}
}
