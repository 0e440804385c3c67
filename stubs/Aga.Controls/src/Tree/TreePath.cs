// Stands in for Aga.Controls.Tree.TreePath of the Aga.Controls tree view library.
using System;
using System.Linq;

namespace Aga.Controls.Tree
{
	/// <summary>
	/// The nodes from the top of a tree model down to one node; the empty path is the root.
	/// </summary>
	public class TreePath
	{
		public static readonly TreePath Empty = new TreePath();

		private readonly object[] path;

		public TreePath()
		{
			path = new object[0];
		}

		public TreePath(object node)
		{
			path = new[] { node };
		}

		public TreePath(object[] path)
		{
			this.path = path ?? new object[0];
		}

		public TreePath(TreePath parent, object node)
		{
			path = parent.FullPath.Concat(new[] { node }).ToArray();
		}

		public object[] FullPath
		{
			get { return path; }
		}

		public object FirstNode
		{
			get { return path.Length > 0 ? path[0] : null; }
		}

		public object LastNode
		{
			get { return path.Length > 0 ? path[path.Length - 1] : null; }
		}

		public bool IsEmpty()
		{
			return path.Length == 0;
		}

		/// <summary>The nodes from the top down, parted by "/": a Node by its Text, any other by its ToString.</summary>
		public override string ToString()
		{
			return string.Join("/", path.Select(n => n is Node node ? node.Text : n.ToString()));
		}
	}
}
