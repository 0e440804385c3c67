/*
 * Keeps a red-black tree balanced over BinaryTreeNode<T> links, storing colour in Balance as 1 for
 * red and 0 for black. The root argument is a header above the tree, and both its Left and Right
 * point at the top node, so every change of the top updates both. Insert links a red node into an
 * empty slot and walks upward recolouring and rotating. Remove unlinks a node, splicing in its
 * in-order successor when needed, and repairs a lost black level from where a node physically
 * left.
 */
using System;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	internal static class RedBlackTreeUtils<T> where T : IComparable<T>
	{
		private const int BLACK = 0;

		private const int RED = 1;

		/// <summary>
		/// Precondition: the childIndex slot of initialParent is empty, with 0 meaning left and 1
		/// right. A red new node leaves every black height unchanged, so only a red parent can
		/// break the rules.
		/// </summary>
		public static void Insert(BinaryTreeNode<T> newNode, BinaryTreeNode<T> initialParent, int childIndex, BinaryTreeNode<T> root)
		{
			G2Debug.Assert(initialParent.GetChild(childIndex) == null, "G2Debug.Assert(initialParent.GetChild(childIndex) == null);");
			G2Debug.Assert(childIndex >= 0 && childIndex <= 1, "G2Debug.Assert(childIndex >= 0 && childIndex <= 1);");
			initialParent.SetChild(childIndex, newNode);
			newNode.Parent = initialParent;
			newNode.Balance = 1;
			newNode.Left = null;
			newNode.Right = null;

			while (true)
			{
				BinaryTreeNode<T> parent = newNode.Parent;

				if (parent == root || parent.Balance == 0)
				{
					break;
				}

				BinaryTreeNode<T> grandParent = parent.Parent;

				// A red parent directly under the header is the top node; the loop stops and the
				// final line paints it black.
				if (grandParent == root)
				{
					break;
				}

				if (grandParent.Left == parent)
				{
					BinaryTreeNode<T> uncle = grandParent.Right;

					// With a red uncle, the black is pushed down from the grandparent and the
					// check repeats from it. Example: black 5 has red children 2 and 7, and 1 is
					// inserted under 2. Then 2 and 7 turn black and 5 turns red. The next pass
					// finds the header above 5 and stops, and the last line blackens 5.
					if (uncle != null && uncle.Balance == 1)
					{
						parent.Balance = 0;
						uncle.Balance = 0;
						grandParent.Balance = 1;
						newNode = grandParent;
						continue;
					}

					BinaryTreeNode<T> greatGrandParent = grandParent.Parent;

					// Zig-zag case: rotate the new node above its parent, then swap the names so
					// parent again holds the middle node for the rotation below.
					if (parent.Right == newNode)
					{
						parent.Right = newNode.Left;
						newNode.Left = parent;
						grandParent.Left = newNode;
						parent.Parent = newNode;

						if (parent.Right != null)
						{
							parent.Right.Parent = parent;
						}

						BinaryTreeNode<T> swap = parent;
						parent = newNode;
						newNode = swap;
					}

					// Rotate right at the grandparent: parent becomes the black subtree top, and
					// grandparent becomes its red right child, taking over parent's old right
					// subtree. Black heights match again, so the next pass stops at the black
					// parent.
					grandParent.Balance = 1;
					parent.Balance = 0;
					grandParent.Left = parent.Right;
					parent.Right = grandParent;

					if (greatGrandParent == root)
					{
						greatGrandParent.Left = parent;
						greatGrandParent.Right = parent;
					}
					else
					{
						greatGrandParent.SetChild(greatGrandParent.Left != grandParent, parent);
					}

					// grandParent.Parent must be read here, before the next line overwrites it.
					parent.Parent = grandParent.Parent;
					grandParent.Parent = parent;

					if (grandParent.Left != null)
					{
						grandParent.Left.Parent = grandParent;
					}
				}
				else
				{
					BinaryTreeNode<T> uncle = grandParent.Left;

					if (uncle != null && uncle.Balance == 1)
					{
						parent.Balance = 0;
						uncle.Balance = 0;
						grandParent.Balance = 1;
						newNode = grandParent;
						continue;
					}

					BinaryTreeNode<T> greatGrandParent = grandParent.Parent;

					if (parent.Left == newNode)
					{
						parent.Left = newNode.Right;
						newNode.Right = parent;
						grandParent.Right = newNode;
						parent.Parent = newNode;

						if (parent.Left != null)
						{
							parent.Left.Parent = parent;
						}

						BinaryTreeNode<T> swap = parent;
						parent = newNode;
						newNode = swap;
					}

					grandParent.Balance = 1;
					parent.Balance = 0;
					grandParent.Right = parent.Left;
					parent.Left = grandParent;

					if (greatGrandParent == root)
					{
						greatGrandParent.Left = parent;
						greatGrandParent.Right = parent;
					}
					else
					{
						greatGrandParent.SetChild(greatGrandParent.Left != grandParent, parent);
					}

					parent.Parent = grandParent.Parent;
					grandParent.Parent = parent;

					if (grandParent.Right != null)
					{
						grandParent.Right.Parent = grandParent;
					}
				}
			}
			// root.Left is the top node; painting it black absorbs a red that recolouring carried
			// up to it.
			root.Left.Balance = 0;
		}
		public static void Remove(BinaryTreeNode<T> node, BinaryTreeNode<T> root)
		{
			BinaryTreeNode<T> parent = node.Parent;
			int childIndex = (node != node.Parent.Left) ? 1 : 0;
			int fixupChildIndex = childIndex;
			BinaryTreeNode<T> physicalParent;

			// With no right child, the left child, possibly null, takes node's place, and the
			// fixup starts at the old parent on the same side.
			if (node.Right == null)
			{
				parent.SetChild(childIndex, node.Left);

				if (node.Left != null)
				{
					node.Left.Parent = parent;
				}

				physicalParent = parent;
			}
			else
			{
				BinaryTreeNode<T> candidate = node.Right;

				// node.Right has no left child, so it is the in-order successor and moves up
				// directly. The colours are swapped so node.Balance holds the colour lost at that
				// position, and the deficit sits on candidate's right.
				if (candidate.Left == null)
				{
					candidate.Left = node.Left;
					parent.SetChild(childIndex, candidate);
					candidate.Parent = parent;

					if (candidate.Left != null)
					{
						candidate.Left.Parent = candidate;
					}

					int balance = node.Balance;
					node.Balance = candidate.Balance;
					candidate.Balance = balance;
					physicalParent = candidate;
					fixupChildIndex = 1;
				}
				else
				{
					BinaryTreeNode<T> successor;

					for (successor = candidate.Left; successor.Left != null; successor = successor.Left)
					{
					}

					// Otherwise the leftmost node of the right subtree is the successor; its old
					// parent adopts its right child, and the deficit sits on that parent's left.
					candidate = successor.Parent;
					candidate.Left = successor.Right;
					successor.Left = node.Left;
					successor.Right = node.Right;
					parent.SetChild(childIndex, successor);

					if (successor.Left != null)
					{
						successor.Left.Parent = successor;
					}

					successor.Right.Parent = successor;
					successor.Parent = node.Parent;

					if (candidate.Left != null)
					{
						candidate.Left.Parent = candidate;
					}

					int balance2 = node.Balance;
					node.Balance = successor.Balance;
					successor.Balance = balance2;
					physicalParent = candidate;
					fixupChildIndex = 0;
				}
			}

			// If the top node changed, copy it into the header's other link so both still point at
			// it.
			if (parent == root)
			{
				parent.SetChild(GetOppositeChildIndex(childIndex), parent.GetChild(childIndex));
			}

			// Removing a red position keeps every black height, so no fixup is needed.
			if (node.Balance != 0)
			{
				return;
			}

			while (true)
			{
				// The subtree on side fixupChildIndex of physicalParent is one black short. A red
				// node at its top simply turns black, and reaching the header means the whole tree
				// lost one level evenly.
				BinaryTreeNode<T> child = physicalParent.GetChild(fixupChildIndex);

				if (child != null && child.Balance == 1)
				{
					child.Balance = 0;
					break;
				}

				if (physicalParent == root)
				{
					break;
				}

				parent = physicalParent.Parent;

				if (fixupChildIndex == 0)
				{
					BinaryTreeNode<T> sibling = physicalParent.Right;

					// Red sibling: rotate it above physicalParent and swap their colours so the
					// new sibling on the far side is black; parent now tracks the rotated-in node
					// for relinking below.
					if (sibling.Balance == 1)
					{
						sibling.Balance = 0;
						physicalParent.Balance = 1;
						physicalParent.Right = sibling.Left;
						sibling.Left = physicalParent;

						if (parent == root)
						{
							parent.Left = sibling;
							parent.Right = sibling;
						}
						else
						{
							parent.SetChild(parent.Left != physicalParent, sibling);
						}

						sibling.Parent = physicalParent.Parent;
						physicalParent.Parent = sibling;
						parent = sibling;
						sibling = physicalParent.Right;
						sibling.Parent = physicalParent;
					}

					// Both nephews are black: painting the sibling red evens the two sides, so the
					// deficit moves up to physicalParent and the loop continues.
					if ((sibling.Left == null || sibling.Left.Balance == 0) && (sibling.Right == null || sibling.Right.Balance == 0))
					{
						sibling.Balance = 1;
					}
					else
					{
						// Only the near nephew is red: rotate it above the sibling so the far side
						// holds the red.
						if (sibling.Right == null || sibling.Right.Balance == 0)
						{
							BinaryTreeNode<T> nephew = sibling.Left;
							nephew.Balance = 0;
							sibling.Balance = 1;
							sibling.Left = nephew.Right;
							nephew.Right = sibling;

							if (sibling.Left != null)
							{
								sibling.Left.Parent = sibling;
							}

							physicalParent.Right = nephew;
							sibling = nephew;
							sibling.Right.Parent = sibling;
						}

						// Rotate left at physicalParent: the sibling takes its colour, and
						// physicalParent and the far nephew turn black. This adds the missing
						// black, so the loop ends.
						sibling.Balance = physicalParent.Balance;
						physicalParent.Balance = 0;
						sibling.Right.Balance = 0;
						physicalParent.Right = sibling.Left;
						sibling.Left = physicalParent;

						if (parent == root)
						{
							parent.Left = sibling;
							parent.Right = sibling;
						}
						else
						{
							parent.SetChild(parent.Left != physicalParent, sibling);
						}

						sibling.Parent = physicalParent.Parent;
						physicalParent.Parent = sibling;

						if (physicalParent.Right == null)
						{
							break;
						}

						physicalParent.Right.Parent = physicalParent;
						break;
					}
				}
				else
				{
					BinaryTreeNode<T> sibling = physicalParent.Left;

					if (sibling.Balance == 1)
					{
						sibling.Balance = 0;
						physicalParent.Balance = 1;
						physicalParent.Left = sibling.Right;
						sibling.Right = physicalParent;

						if (parent == root)
						{
							parent.Left = sibling;
							parent.Right = sibling;
						}
						else
						{
							parent.SetChild(parent.Left != physicalParent, sibling);
						}

						sibling.Parent = physicalParent.Parent;
						physicalParent.Parent = sibling;
						parent = sibling;
						sibling = physicalParent.Left;
						sibling.Parent = physicalParent;
					}

					if ((sibling.Left == null || sibling.Left.Balance == 0) && (sibling.Right == null || sibling.Right.Balance == 0))
					{
						sibling.Balance = 1;
					}
					else
					{
						if (sibling.Left == null || sibling.Left.Balance == 0)
						{
							BinaryTreeNode<T> nephew = sibling.Right;
							nephew.Balance = 0;
							sibling.Balance = 1;
							sibling.Right = nephew.Left;
							nephew.Left = sibling;

							if (sibling.Right != null)
							{
								sibling.Right.Parent = sibling;
							}

							physicalParent.Left = nephew;
							sibling = nephew;
							sibling.Left.Parent = sibling;
						}

						sibling.Balance = physicalParent.Balance;
						physicalParent.Balance = 0;
						sibling.Left.Balance = 0;
						physicalParent.Left = sibling.Right;
						sibling.Right = physicalParent;

						if (parent == root)
						{
							parent.Left = sibling;
							parent.Right = sibling;
						}
						else
						{
							parent.SetChild(parent.Left != physicalParent, sibling);
						}

						sibling.Parent = physicalParent.Parent;
						physicalParent.Parent = sibling;

						if (physicalParent.Left == null)
						{
							break;
						}

						physicalParent.Left.Parent = physicalParent;
						break;
					}
				}

				// Climb one level and recompute the side; from the top node this lands on the
				// header, where the next pass stops.
				BinaryTreeNode<T> previous = physicalParent;
				physicalParent = physicalParent.Parent;
				int nextChildIndex = (physicalParent.Left != previous) ? 1 : 0;
				fixupChildIndex = nextChildIndex;
			}
		}

		private static int GetOppositeChildIndex(int childIndex)
		{
			return 1 - childIndex;
		}
	}
}
