/*
 * Orders elements so that each dependency target comes before the elements that depend on it,
 * using a counting topological sort. AddInitDependency(from, to) records that from waits for to.
 * GetSortedList then emits elements with nothing pending and releases dependents as their counts
 * reach zero. Elements whose count never reaches zero, such as those in a cycle, are left out of
 * the result.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityTemplate
{
	public class InitOrderSorter<T>
	{
		private List<T> elements = new List<T>();
		private Dictionary<T, EntityNode> nodes = new Dictionary<T, EntityNode>();

		public InitOrderSorter()
		{
		}

		public InitOrderSorter(IEnumerable<T> entities)
		{
			foreach (T entity in entities)
			{
				AddEntity(entity);
			}
		}

		/// <summary>
		/// Dictionary.Add throws if the same element is added twice.
		/// </summary>
		public void AddEntity(T entity)
		{
			elements.Add(entity);
			nodes.Add(entity, new EntityNode(entity));
		}

		/// <summary>
		/// A pair naming an unregistered element is ignored. A repeated pair counts only once
		/// because incoming connections form a set.
		/// </summary>
		public void AddInitDependency(T from, T to)
		{
			EntityNode fromNode = GetNode(from);
			if (fromNode == null)
			{
				return;
			}
			EntityNode toNode = GetNode(to);
			if (toNode == null)
			{
				return;
			}
			toNode.AddIncommingConnection(fromNode);
		}

		/// <summary>
		/// Example: elements [A, B] with AddInitDependency(A, B) give A a count of 1. The loop
		/// skips A, emits B, drops A to 0 and emits A, giving [B, A]. Counts are consumed, so a
		/// second call finds no count at zero and returns an empty list.
		/// </summary>
		public List<T> GetSortedList()
		{
			List<T> sorted = new List<T>();
			foreach (T element in elements)
			{
				EntityNode node = GetNode(element);
				if (node.outgoingConnectionCount == 0)
				{
					node.FillList(sorted);
				}
			}
			return sorted;
		}

		private EntityNode GetNode(T entity)
		{
			EntityNode node;
			if (!nodes.TryGetValue(entity, out node))
			{
				return null;
			}
			return node;
		}

		private class EntityNode
		{
			public T entity;
			public int outgoingConnectionCount;
			public Set<EntityNode> incommingConnections = new Set<EntityNode>();

			public EntityNode(T entity)
			{
				this.entity = entity;
			}

			public void AddIncommingConnection(EntityNode from)
			{
				if (!incommingConnections.Contains(from))
				{
					incommingConnections.Add(from);
					from.outgoingConnectionCount++;
				}
			}

			public void FillList(List<T> list)
			{
				G2Debug.Assert(outgoingConnectionCount == 0);
				// -1 marks the node as emitted, so the outer loop in GetSortedList does not emit
				// it again.
				outgoingConnectionCount = -1;
				list.Add(entity);
				foreach (EntityNode incomming in incommingConnections)
				{
					incomming.outgoingConnectionCount--;
					if (incomming.outgoingConnectionCount == 0)
					{
						incomming.FillList(list);
					}
				}
			}
		}
	}
}
