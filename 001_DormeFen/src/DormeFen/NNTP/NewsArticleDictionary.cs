/*
 * Stores fetched articles by number and remembers the range read so far. Start and End are plain
 * values set by callers and both begin at 0, so a new dictionary makes MakeTree look only at
 * number 0.
 */
namespace DormeFen.NNTP
{
	using System;

	/// <summary>
	/// 記事番号をキーにした記事の辞書。Start と End は読んだ記事番号の範囲。
	/// </summary>
	[Serializable]
	public class NewsArticleDictionary
	{
		private System.Collections.Hashtable articleDictionary;
		private int start, end;

		public NewsArticleDictionary()
		{
			articleDictionary = new System.Collections.Hashtable();
		}

		public void AddNewsArticle( int number, NewsArticle article )
		{
			// 同じ番号はあとから来た記事で置き換える
			articleDictionary[number] = article;
		}

		public NewsArticle GetNewsArticle( int number )
		{
			// 無い番号は null
			return (NewsArticle)articleDictionary[number];
		}

		public int Start
		{
			get {
				return start;
			}

			set {
				start = value;
			}
		}

		public int End
		{
			get {
				return end;
			}

			set {
				end = value;
			}
		}
	}
}
