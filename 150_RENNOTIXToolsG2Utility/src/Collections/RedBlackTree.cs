/*
 * Keeps elements in a red-black tree built on the inherited header node tree and counter count.
 * Insert asks BinaryTreeUtils for an empty slot, links and rebalances there through
 * RedBlackTreeUtils, and returns an iterator to the new node. Erase unlinks the iterator's node
 * and returns an iterator at its successor.
 */
using System;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	public sealed class RedBlackTree<T> : BinaryTree<T> where T : IComparable<T>
	{
		public RedBlackTree()
		{
		}

		public RedBlackTree(RedBlackTree<T> rhs) : base(rhs)
		{
		}

		public BinaryTreeIterator<T> Insert(T element)
		{
			BinaryTreeNode<T> binaryTreeNode = new BinaryTreeNode<T>(element);
			BinaryTreeNode<T> parent;
			int childIndex;
			BinaryTreeUtils<T>.FindInsertionPoint(tree, element, out parent, out childIndex);
			RedBlackTreeUtils<T>.Insert(binaryTreeNode, parent, childIndex, tree);
			if (parent == tree)
			{
				tree.RightRoot = binaryTreeNode;
				tree.LeftRoot = binaryTreeNode;
			}
			count++;
			return new BinaryTreeIterator<T>(binaryTreeNode);
		}

		public BinaryTreeIterator<T> Erase(BinaryTreeIterator<T> where)
		{
			BinaryTreeNode<T> node = where.Node;
			G2Debug.Assert(node != tree, "G2Debug.Assert((node != tree));");
			// The successor is found before Remove rewires the links around the node, so the
			// returned iterator points at what followed it.
			BinaryTreeNode<T> nextNode = BinaryTreeNode<T>.GetNextNode(node);
			RedBlackTreeUtils<T>.Remove(node, tree);
			count--;
			return new BinaryTreeIterator<T>(nextNode);
		}
	}
}
