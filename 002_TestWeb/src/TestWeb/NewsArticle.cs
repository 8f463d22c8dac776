/*
 * Wraps a NewsHeader built from raw header text and forwards header lookups and listing to it.
 */
namespace TestWeb
{
	public class NewsArticle
	{
		private NewsHeader header;
		public NewsArticle()
		{
			header = new NewsHeader();
		}

		public NewsArticle(string h)
		{
			header = new NewsHeader(h);
		}

		public string GetHeaderValue(string key)
		{
			return header.GetHeaderValue(key);
		}

		public string GetHeaders()
		{
			return header.GetHeaders();
		}
	}
}
