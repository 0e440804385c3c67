/*
 * Yields a node's whole subtree in post-order: every descendant comes before its parent, and the
 * node itself comes last.
 */
using RENNOTIX.Tools.Base;
using System.Collections.Generic;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	public static class ISequenceNodeExtensions
	{
		public static IEnumerable<ISequenceNode> GetSubNodesRecursive(this ISequenceNode node)
		{
			foreach (ISequenceNode subNode in node.SubNodes)
			{
				foreach (ISequenceNode subSubNode in subNode.GetSubNodesRecursive())
				{
					yield return subSubNode;
				}
			}
			yield return node;
		}
	}
}
