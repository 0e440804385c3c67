/*
 * Orders graph nodes so each comes after every neighbor it points to: a depth-first search appends
 * a node only after its neighbors, then TopologicalSort asserts that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
	public static class GraphUtil
	{
		private sealed class DepthFirstSearch<T>
		{
			private readonly Func<T, IEnumerable<T>> getNeighbors;
			private readonly Set<T> visitedNodes = new Set<T>();
			private readonly List<T> order = new List<T>();

			public DepthFirstSearch(IEnumerable<T> nodes, Func<T, IEnumerable<T>> getNeighbors)
			{
				this.getNeighbors = getNeighbors;

				foreach (T node in nodes)
				{
					Visit(node);
				}
			}

			public IList<T> Order
			{
				get { return order; }
			}

			private void Visit(T node)
			{
				// Skips seen nodes, which also ends cycles; for A->B->A the order is [B, A] and
				// the assert below fails.
				if (visitedNodes.Contains(node))
				{
					return;
				}

				visitedNodes.Add(node);

				foreach (T neighborNode in getNeighbors(node))
				{
					Visit(neighborNode);
				}

				order.Add(node);
			}
		}

		public static IEnumerable<T> TopologicalSort<T>(IEnumerable<T> nodes, Func<T, IEnumerable<T>> getNeighbors)
		{
			var dfs = new DepthFirstSearch<T>(nodes, getNeighbors);
			IList<T> order = dfs.Order;

			// Nodes reached only through getNeighbors also appear in the result.
			for (int i = 0; i < order.Count; ++i)
			{
				foreach (T neighbor in getNeighbors(order[i]))
				{
					int neighborIndex = order.IndexOf(neighbor);
					G2Debug.Assert(neighborIndex < i, "G2Debug.Assert(neighborIndex < i);");
				}
			}

			return order;
		}
	}
}
