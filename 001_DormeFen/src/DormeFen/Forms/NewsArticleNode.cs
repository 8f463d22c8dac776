/*
 * Builds one newsgroup's thread tree: each article becomes a node labelled with its subject and
 * holding the article, and every node is recorded by Message-ID so later replies can find their
 * parent.
 */
namespace DormeFen.Forms
{
	using System;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using DormeFen.NNTP;

	/// <summary>
	/// 記事ツリーの一記事分のノード
	/// </summary>
	public class NewsArticleNode : TreeNode
	{
		private NewsArticle article;

		public NewsArticleNode( NewsArticle newsArticle ) : base( newsArticle.GetSubject() )
		{
			article = newsArticle;
		}

		public NewsArticle Article
		{
			get {
				return article;
			}
		}

		/// <summary>
		/// Start から End までの記事を References の最後の Message-ID の記事の下に並べ、
		/// その記事が無ければ newsgroup のノードの下に置きます。
		/// </summary>
		public static TreeNode MakeTree( string group, ref NewsArticleDictionary articleDictionary, out NewsArticleNodeDictionary articleNodeDictionary )
		{
			articleNodeDictionary = new NewsArticleNodeDictionary();
			TreeNode groupNode = new NewsGroupNode( group );
			articleNodeDictionary.GroupNode = groupNode;

			// Articles are visited in ascending number, so a parent is found only if it came
			// earlier; with References "<a@x> <b@x>" and b not yet seen, the article goes under
			// the group node even if a exists.
			for ( int i = articleDictionary.Start; i <= articleDictionary.End; i++ ) {
				NewsArticle article = articleDictionary.GetNewsArticle( i );
				if ( article == null )
					continue;

				NewsArticleNode node = new NewsArticleNode( article );
				TreeNode parent = null;
				if ( article.ContainsKey( "References" ) ) {
					MatchCollection refs = Regex.Matches( article.GetHeaderValue( "References" ), "<[^>]+>" );
					if ( refs.Count > 0 )
						parent = articleNodeDictionary.GetNewsArticleNode( refs[refs.Count - 1].Value );
				}
				( parent == null ? groupNode : parent ).Nodes.Add( node );
				articleNodeDictionary.AddNewsArticleNode( article.GetHeaderValue( "Message-ID" ), node );
			}
			return groupNode;
		}
	}
}
