using System;

namespace TestWeb
{
	/// <summary>
	/// Fixed capacity: Push throws IndexOutOfRangeException when full. Pop returns null when empty.
	/// </summary>
	public class ArticleStack
	{
		private Article[] articles;
		private int stacksize;
		private int stacktop = 0;

		public ArticleStack(int size)
		{
			stacksize = size;

			articles = new Article[stacksize];
		}

		public void Push(Article a)
		{
			if(stacktop == stacksize)
				throw new System.IndexOutOfRangeException("stack size is full");

			articles[stacktop] = a;
			stacktop++;
		}

		public Article Pop()
		{
			if(stacktop == 0)
				return null;

			stacktop--;
			return articles[stacktop];
		}
	}

	public class ArticleTree
	{
		private Article threadArticle;

		public ArticleTree()
		{
			threadArticle = null;
		}

		/// <summary>
		/// The first article becomes the root. Articles without References become new threads at
		/// the end of the root's sibling chain.
		/// </summary>
		public void ConnectTree(Article a)
		{
			if(threadArticle == null)
			{
				threadArticle = a;
				return;
			}

			Article tmp = threadArticle;
			if(a.heads.ContainsKey("References") == false)
			{
				while(tmp.brother != null)
					tmp = tmp.brother;

				tmp.brother = a;
				
				return;
			}

			while(tmp != null)
			{
				// Joining tmp's References with its own Message-ID gives its full ancestry. For
				// example, "<a>" and "<b>" give "<a> <b>", and a reply whose References start
				// "<a>" shares the same thread root. tmp must have both keys or ToString throws.
				string concat = (tmp.heads["References"].ToString() + " " + tmp.heads["Message-ID"].ToString()).Trim();
			
				string[] srcs = concat.Split(' ');
				string[] dsts = a.heads["References"].ToString().Split(' ');

				// When tmp is not the ancestor at this depth of the article's References, it moves on
				// to the next sibling, or appends the article as the last sibling.
				if(srcs.Length > dsts.Length || srcs[srcs.Length - 1] != dsts[srcs.Length - 1])
				{
					if(tmp.brother == null)
					{
						tmp.brother = a;
						return;
					}
					
					tmp = tmp.brother;
					continue;
				}

				for(int i = 0; i < srcs.Length; i++)
				{
					// A direct reply becomes tmp's first child, or the last sibling of that child. A
					// deeper reply is placed the same way among tmp's children.
					if(i == srcs.Length - 1)
					{
						if(srcs.Length == dsts.Length)
						{
							if(tmp.child == null)
							{
								tmp.child = a;
								return;
							}
							else
							{
								ConnectTree(a, tmp.child);
								return;
							}
						}
						else
						{
							if(tmp.child == null)
							{
								tmp.child = a;
								return;
							}
							else
							{
								ArticleTree children = new ArticleTree();
								children.threadArticle = tmp.child;
								children.ConnectTree(a);
								return;
							}
						}
					}
				}

				tmp = tmp.brother;
			}
			ConnectTree(a, tmp);
		}

		/// <summary>
		/// Walks to the end of p's sibling chain and appends a there. p must not be null.
		/// </summary>
		public void ConnectTree(Article a, Article p)
		{
			while(p.brother != null)
				p = p.brother;

			p.brother = a;
		}
	}
}
