/*
 * Hashtable from article id to its article tree node, with a separately settable group node.
 */
namespace DormeFen.NNTP
{
	using System;
	using System.Windows.Forms;

	[Serializable]
	public class NewsArticleNodeDictionary
	{
		private System.Collections.Hashtable articleNodeDictionary;
		private System.Windows.Forms.TreeNode	groupNode;

	
		public NewsArticleNodeDictionary()
		{
			articleNodeDictionary = new System.Collections.Hashtable();
		}

		/// <summary>
		/// A null id makes Hashtable.ContainsKey throw ArgumentNullException, and both the add and
		/// the lookup call this first.
		/// </summary>
		public bool ContainsNode( string id )  
		{
			return articleNodeDictionary.ContainsKey( id );
		}

		/// <summary>
		/// A duplicate id replaces the stored node rather than throwing, as a bare Hashtable.Add
		/// would.
		/// </summary>
		public void AddNewsArticleNode( string id, DormeFen.Forms.NewsArticleNode articleNode )  
		{
			if ( ContainsNode(id) )
				articleNodeDictionary[id] = articleNode;
			else
				articleNodeDictionary.Add( id, articleNode );

			return;
		}

		/// <summary>
		/// An unknown id yields null instead of an exception.
		/// </summary>
		public DormeFen.Forms.NewsArticleNode GetNewsArticleNode( string id )  
		{

			if ( ContainsNode(id) )
				return (DormeFen.Forms.NewsArticleNode)articleNodeDictionary[id];
			else
				return null;

		}

		public TreeNode GroupNode 
		{
			get {
				return groupNode;
			}

			set {
				groupNode = value;
			}
		}
	}
}
