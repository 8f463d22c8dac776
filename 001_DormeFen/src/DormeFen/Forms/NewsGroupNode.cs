/*
 * Tree node for a news group, whose tree path also names a folder under the program's startup
 * directory.
 */
namespace DormeFen.Forms
{
	using System;
	using System.Windows.Forms;

	public class NewsGroupNode : TreeNode
	{
		
		private string Group;

		public NewsGroupNode( string group ) : base( group )
		{
			Group = group;
		}

		public string NewsGroupName 
		{
			get {
				return Group;
			}

		}

		public string DirectoryFullPathName
		{
			get {
				// FullPath joins the texts of ancestor nodes with the tree's path separator, so
				// nesting becomes subfolders.
				return Application.StartupPath + "\\" + FullPath.Trim();
			}
		}

	}
}
