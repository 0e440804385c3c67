/*
 * Compares tree paths node by node using reference identity, and hashes with each node's identity
 * hash so that equal paths hash alike; empty paths equal only other empty paths.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Aga.Controls.Tree;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	internal sealed class TreePathEqualityComparer : IEqualityComparer<TreePath>
	{
		public bool Equals(TreePath x, TreePath y)
		{
			if (x.IsEmpty())
				return y.IsEmpty();
			if (y.IsEmpty())
				return false;

			if (x.FullPath.Length != y.FullPath.Length)
				return false;

			for (var i = 0; i < x.FullPath.Length; ++i)
				if (x.FullPath[i] != y.FullPath[i])
					return false;

			return true;
		}
		public int GetHashCode(TreePath obj)
		{
			var hasher = new Hasher();
			foreach (var node in obj.FullPath)
				hasher.Append(RuntimeHelpers.GetHashCode(node));
			return hasher.Value;
		}
	}
}
