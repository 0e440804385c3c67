/*
 * A generic ordered tree where each node holds one value, a parent link and a list of children.
 * Add, the Insert methods and the Remove methods keep the parent link and the child list in step.
 * Methods that move a node detach it from its old parent first, so a node sits in one child list
 * at a time. Select drives the query, ForEach and ForAll helpers with a lazy, non-recursive
 * pre-order walk over the subtree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TelmeVex
{
	public class NxTreeNode<T>
	{
		T mData;
		NxTreeNode<T> mParent;
		List<NxTreeNode<T>> mSubNodes = new List<NxTreeNode<T>>();

		public NxTreeNode(T data)
		{
			mData = data;
		}

		public T Data
		{
			get { return mData; }
			set { mData = value; }
		}

		/// <summary>
		/// Lets a node stand where its data is expected; the node must not be null.
		/// </summary>
		public static implicit operator T(NxTreeNode<T> node)
		{
			return node.mData;
		}

		public NxTreeNode<T> Parent
		{
			get { return mParent; }
		}

		public NxTreeNode<T> this[int index]
		{
			get { return mSubNodes[index]; }
		}

		public int SubNodeCount
		{
			get { return mSubNodes.Count; }
		}

		/// <summary>
		/// Counts this node plus all descendants: a leaf gives 1, and a node with two leaf children
		/// gives 3.
		/// </summary>
		public int DeepCount
		{
			get
			{
				int count = 0;
				foreach (NxTreeNode<T> b in mSubNodes)
				{
					count += b.DeepCount;
				}
				return count + 1;
			}
		}

		public IEnumerable<NxTreeNode<T>> SubNodes
		{
			get { return mSubNodes; }
		}

		public bool IsFirstSibling
		{
			get
			{
				if (mParent == null) return false;
				return mParent.mSubNodes[0] == this;
			}
		}

		public bool IsLastSibling
		{
			get
			{
				if (mParent == null) return false;
				return mParent.mSubNodes[mParent.mSubNodes.Count - 1] == this;
			}
		}

		public int Index
		{
			get
			{
				if (mParent != null)
				{
					return mParent.mSubNodes.IndexOf(this);
				}
				return -1;
			}
		}

		public NxTreeNode<T> NextSibling
		{
			get
			{
				if (mParent == null) return null;
				int i = mParent.mSubNodes.IndexOf(this);
				if (i + 1 >= mParent.mSubNodes.Count) return null;
				return mParent.mSubNodes[i + 1];
			}
		}

		public NxTreeNode<T> PrevSibling
		{
			get
			{
				if (mParent == null) return null;
				int i = mParent.mSubNodes.IndexOf(this);
				if (i <= 0) return null;
				return mParent.mSubNodes[i - 1];
			}
		}

		public NxTreeNode<T> Root
		{
			get
			{
				var node = this;
				while (node.mParent != null)
				{
					node = node.mParent;
				}
				return node;
			}
		}

		public int Level
		{
			get
			{
				int level = 0;
				for (var node = this; node.mParent != null; node = node.mParent)
				{
					level++;
				}
				return level;
			}
		}

		/// <summary>
		/// True only for strict ancestors, so neither IsUnder nor Contains(node) holds for a node
		/// and itself.
		/// </summary>
		public bool IsUnder(NxTreeNode<T> node)
		{
			for (var o = mParent; o != null; o = o.mParent)
			{
				if (o == node)
					return true;
			}
			return false;
		}

		public bool Contains(NxTreeNode<T> node)
		{
			return node.IsUnder(this);
		}

		public bool Contains(T data)
		{
			return Find(data) != null;
		}

		/// <summary>
		/// Pre-order search that returns the first node whose data equals the argument; each
		/// visited node's data must be non-null because Equals is called on it.
		/// </summary>
		public NxTreeNode<T> Find(T data)
		{
			if (mData.Equals(data)) return this;
			foreach (var f in mSubNodes)
			{
				var r = f.Find(data);
				if (r != null) return r;
			}
			return null;
		}

		public void RemoveFromParent()
		{
			if (mParent != null)
			{
				mParent.mSubNodes.Remove(this);
				mParent = null;
			}
		}

		/// <summary>
		/// Detaching first keeps the links consistent; adding a node that is already under this
		/// parent moves it to the end.
		/// </summary>
		public NxTreeNode<T> Add(NxTreeNode<T> node)
		{
			node.RemoveFromParent();
			mSubNodes.Add(node);
			node.mParent = this;
			return node;
		}

		public NxTreeNode<T> Insert(NxTreeNode<T> node, int index)
		{
			node.RemoveFromParent();
			mSubNodes.Insert(index, node);
			node.mParent = this;
			return node;
		}

		public NxTreeNode<T> InsertBefore(NxTreeNode<T> node, NxTreeNode<T> before)
		{
			// null means insert at the end.
			node.RemoveFromParent();
			// If before is not a child, IndexOf gives -1 and List.Insert throws
			// ArgumentOutOfRangeException.
			var index = (before == null) ? mSubNodes.Count : mSubNodes.IndexOf(before);
			mSubNodes.Insert(index, node);
			node.mParent = this;
			return node;
		}

		public NxTreeNode<T> InsertAfter(NxTreeNode<T> node, NxTreeNode<T> after)
		{
			// null means insert at the beginning
			node.RemoveFromParent();
			// If after is not a child, IndexOf gives -1, so the node lands at index 0, the same as
			// passing null.
			var index = (after == null) ? 0 : 1 + mSubNodes.IndexOf(after);
			mSubNodes.Insert(index, node);
			node.mParent = this;
			return node;
		}

		public bool Remove(NxTreeNode<T> node)
		{
			if (node.mParent == this)
			{
				mSubNodes.Remove(node);
				node.mParent = null;
				return true;
			}
			return false;
		}

		public bool Remove(T data)
		{
			foreach (var f in mSubNodes)
			{
				if (f.mData.Equals(data))
				{
					f.RemoveFromParent();
					return true;
				}
			}
			return false;
		}

		public void RemoveAt(int index)
		{
			mSubNodes[index].RemoveFromParent();
		}

		/// <summary>
		/// The children become roots but keep their own subtrees.
		/// </summary>
		public void Clear()
		{
			foreach (var f in mSubNodes)
				f.mParent = null;
			mSubNodes.Clear();
		}

		public IEnumerable<NxTreeNode<T>> Select(Predicate<NxTreeNode<T>> condition)
		{
			// check the node and its descendants
			NxTreeNode<T> node = this;
			// index drives the walk: -1 yields the current node, a valid child index descends into
			// that child, and a value past the end climbs to the parent. Descending sets -2 so the
			// increment gives -1; climbing sets the child's position so the increment resumes at
			// the next sibling. With children A and B: yield this, enter A, yield A, climb with
			// index 1, enter B, yield B, climb with index 2, stop.
			int index = -1;
			bool left = true;
			while (left)
			{
				if (index == -1)
				{
					if (condition(node)) yield return node;
				}
				else if (index < node.mSubNodes.Count)
				{
					node = node.mSubNodes[index];
					index = -2;
				}
				else if (node == this)
				{
					// The walk stops back at the starting node, so nodes outside this subtree are
					// never visited.
					left = false;
				}
				else
				{
					index = node.mParent.mSubNodes.IndexOf(node);
					node = node.mParent;
				}
				index++;
			}
			yield break;
		}

		public IEnumerable<T> Select(Predicate<T> condition)
		{
			foreach (var node in Select((NxTreeNode<T> n) => condition(n.mData)))
			{
				yield return node.mData;
			}
		}

		public void ForEach(Action<NxTreeNode<T>> action)
		{
			foreach (var node in Select((NxTreeNode<T> n) => true))
			{
				action(node);
			}
		}

		public void ForEach(Action<T> action)
		{
			foreach (var node in Select((NxTreeNode<T> n) => true))
			{
				action(node.mData);
			}
		}

		public void ForAll(Predicate<NxTreeNode<T>> condition, Action<NxTreeNode<T>> action)
		{
			foreach (var n in Select(condition))
			{
				action(n);
			}
		}

		public void ForAll(Predicate<T> condition, Action<T> action)
		{
			foreach (var node in Select((NxTreeNode<T> n) => condition(n.mData)))
			{
				action(node.mData);
			}
		}

		public string Dump1()
		{
			var sb = new StringBuilder();
			sb.AppendLine(mData.ToString());
			foreach (var f in mSubNodes)
			{
				f.Dump1(sb, "|..");
			}
			return sb.ToString();
		}

		void Dump1(StringBuilder result, string indent)
		{
			result.Append(indent);
			result.AppendLine(mData.ToString());

			indent += "|..";
			foreach (var f in mSubNodes)
			{
				f.Dump1(result, indent);
			}
		}

		public string Dump2()
		{
			var result = new StringBuilder();
			var node = this;
			int index = -1;
			bool left = true;
			while (left)
			{
				if (index == -1)
				{
					result.AppendLine(Dump2(node));
				}
				else if (index < node.mSubNodes.Count)
				{
					node = node.mSubNodes[index];
					index = -2;
				}
				else if (node == this)
				{
					left = false;
				}
				else
				{
					index = node.mParent.mSubNodes.IndexOf(node);
					node = node.mParent;
				}
				index++;
			}
			return result.ToString();
		}

		/// <summary>
		/// Level is measured to the overall root, so Dump2 on a non-root node indents its first
		/// line, unlike Dump1.
		/// </summary>
		string Dump2(NxTreeNode<T> node)
		{
			string s = "";
			for (int n = 0; n < node.Level; n++)
				s += "|..";
			return s + node.mData.ToString();
		}
	}
}
