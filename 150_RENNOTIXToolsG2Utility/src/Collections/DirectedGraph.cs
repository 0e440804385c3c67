using System;
using System.Collections.Generic;
using System.IO;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// A directed graph held as the set of nodes each node refers to.
	/// </summary>
	public class DirectedGraph<T>
	{
		private readonly Dictionary<T, ISet<T>> references = new Dictionary<T, ISet<T>>();

		public DirectedGraph()
		{
		}

		public DirectedGraph(IEnumerable<T> nodes, Func<T, IEnumerable<T>> getReferences)
		{
			foreach (T node in nodes)
				references[node] = new HashSet<T>(getReferences(node));
		}

		/// <summary>
		/// Each node with the nodes it refers to.
		/// </summary>
		public Dictionary<T, ISet<T>> References
		{
			get { return references; }
		}

		public int Count
		{
			get { return references.Count; }
		}

		/// <summary>
		/// Removes the nodes and every reference to them.
		/// </summary>
		public void RemoveRange(IEnumerable<T> nodes)
		{
			foreach (T node in nodes)
			{
				references.Remove(node);
				foreach (ISet<T> targets in references.Values)
					targets.Remove(node);
			}
		}

		/// <summary>
		/// Whether to can be reached from from by following references; a node reaches itself.
		/// </summary>
		public bool IsReachable(T from, T to)
		{
			var visited = new HashSet<T>();
			var pending = new Stack<T>();
			pending.Push(from);
			while (pending.Count > 0)
			{
				T node = pending.Pop();
				if (EqualityComparer<T>.Default.Equals(node, to))
					return true;
				ISet<T> targets;
				if (visited.Add(node) && references.TryGetValue(node, out targets))
				{
					foreach (T target in targets)
						pending.Push(target);
				}
			}
			return false;
		}

		/// <summary>
		/// The edges that close a cycle, as met by a depth-first walk from the nodes in the order
		/// they were added: each pair leads from a node back to one on the walk's current path.
		/// </summary>
		public IEnumerable<KeyValuePair<T, T>> GetCyclicReferences()
		{
			var cyclicReferences = new List<KeyValuePair<T, T>>();
			Walk(cyclicReferences);
			return cyclicReferences;
		}

		/// <summary>
		/// All nodes, each after the nodes it refers to. Throws CyclicReferenceException when the
		/// graph has a cycle.
		/// </summary>
		public List<T> GetNodesOrderedDepthFirst()
		{
			var cyclicReferences = new List<KeyValuePair<T, T>>();
			List<T> order = Walk(cyclicReferences);
			if (cyclicReferences.Count > 0)
				throw new CyclicReferenceException<T>(cyclicReferences);
			return order;
		}

		/// <summary>
		/// Writes the graph as DGML, naming each node by id and label.
		/// </summary>
		public void SerializeDgml(Stream stream, Func<T, string> getId, Func<T, string> getLabel)
		{
			var dgml = new Dgml();
			foreach (KeyValuePair<T, ISet<T>> node in references)
			{
				dgml.AddNode(new Dgml.Node(getId(node.Key), getLabel(node.Key)));
				foreach (T target in node.Value)
					dgml.AddLink(new Dgml.Link(getId(node.Key), getId(target)));
			}
			dgml.Write(stream);
		}

		private List<T> Walk(List<KeyValuePair<T, T>> cyclicReferences)
		{
			var order = new List<T>();
			var onPath = new HashSet<T>();
			var visited = new HashSet<T>();
			foreach (T node in references.Keys)
			{
				if (!visited.Contains(node))
					Visit(node, visited, onPath, order, cyclicReferences);
			}
			return order;
		}

		private void Visit(T node, HashSet<T> visited, HashSet<T> onPath, List<T> order, List<KeyValuePair<T, T>> cyclicReferences)
		{
			visited.Add(node);
			onPath.Add(node);
			ISet<T> targets;
			if (references.TryGetValue(node, out targets))
			{
				foreach (T target in targets)
				{
					if (onPath.Contains(target))
						cyclicReferences.Add(new KeyValuePair<T, T>(node, target));
					else if (!visited.Contains(target))
						Visit(target, visited, onPath, order, cyclicReferences);
				}
			}
			onPath.Remove(node);
			order.Add(node);
		}
	}

	/// <summary>
	/// Thrown when a graph that must not have cycles has some.
	/// </summary>
	public class CyclicReferenceException<T> : Exception
	{
		private readonly IEnumerable<KeyValuePair<T, T>> cyclicReferences;

		public CyclicReferenceException(IEnumerable<KeyValuePair<T, T>> cyclicReferences)
			: base("The graph has cyclic references.")
		{
			this.cyclicReferences = cyclicReferences;
		}

		/// <summary>
		/// The edges that close a cycle.
		/// </summary>
		public IEnumerable<KeyValuePair<T, T>> CyclicReferences
		{
			get { return cyclicReferences; }
		}
	}
}
