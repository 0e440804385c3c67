/*
 * Implements an ordered binary tree container whose root hangs off a sentinel node; iterators walk
 * the nodes in order and use the sentinel as the end position. BinaryTree keeps the element count
 * and the sentinel, and hands searching, copying, deleting and comparing nodes to BinaryTreeUtils.
 * Begin() is the node that GetNextNode reaches from the sentinel, and End() is an iterator on the
 * sentinel itself. Range searches return half-open [begin, end) iterator pairs. Every iterator on
 * a tree stays tied to that tree's sentinel object.
 */
using System;

namespace RENNOTIX.Tools.G2Utility.Collections
{
    public class BinaryTree<T> where T : IComparable<T>
    {
        /// <summary>
        /// Number of elements; IsEmpty, equality, Clear and Assign all test this rather than the
        /// node links.
        /// </summary>
        protected int count;
        /// <summary>
        /// Sentinel node: its Right holds the root as LeftRoot, its Left holds it as RightRoot, and
        /// End() iterators point at it.
        /// </summary>
        internal SFakeTreeNode tree = new SFakeTreeNode();

        public BinaryTree()
        {
            count = 0;
            tree.Reserved1 = 0;
            tree.LeftRoot = null;
            tree.RightRoot = null;
            tree.Null = null;
        }
        public BinaryTree(BinaryTree<T> rhs)
            : this()
        {
            Assign(rhs);
        }

        /// <summary>
        /// Trees are equal when their counts match and CompareTree accepts the two root subtrees;
        /// two empty trees are equal without looking at nodes.
        /// </summary>
        public static bool operator ==(BinaryTree<T> lhs, BinaryTree<T> rhs)
        {
            if (lhs.count != rhs.count)
            {
                return false;
            }

            if (lhs.count == 0)
            {
                return true;
            }

            BinaryTreeNode<T> lnode = lhs.tree.LeftRoot;
            BinaryTreeNode<T> rnode = rhs.tree.LeftRoot;
            return BinaryTreeUtils<T>.CompareTree(lnode, rnode);
        }
        public static bool operator !=(BinaryTree<T> lhs, BinaryTree<T> rhs)
        {
            return !(lhs == rhs);
        }
        public override bool Equals(object obj)
        {
            return obj is BinaryTree<T> && this == (BinaryTree<T>)obj;
        }
        /// <summary>
        /// Builds the hash from the elements in iteration order, so trees that are equal element by
        /// element get the same value.
        /// </summary>
        public override int GetHashCode()
        {
            Hasher hasher = new Hasher();
            BinaryTreeIterator<T> iter = this.Begin();
            while (iter != this.End())
            {
                hasher.Append(iter.Current.GetHashCode());
                iter.Increment();
            }
            return hasher.Value;
        }

        /// <summary>
        /// With no root, GetNextNode is not called, and Begin() equals End().
        /// </summary>
        public BinaryTreeIterator<T> Begin()
        {
            return tree.LeftRoot != null ? new BinaryTreeIterator<T>(BinaryTreeNode<T>.GetNextNode(tree)) : this.End();
        }
        public BinaryTreeIterator<T> End()
        {
            return new BinaryTreeIterator<T>(tree);
        }

        public bool IsEmpty
        {
            get
            {
                return count == 0;
            }
        }
        public int Count
        {
            get
            {
                return count;
            }
        }

        public BinaryTreeIterator<T> Find(T element)
        {
            BinaryTreeNode<T> node = BinaryTreeUtils<T>.Find(tree.LeftRoot, element);
            return node != null ? new BinaryTreeIterator<T>(node) : End();
        }
        public BinaryTreeIterator<T> FindFirst(T element)
        {
            BinaryTreeNode<T> node = BinaryTreeUtils<T>.FindFirst(tree.LeftRoot, element);
            return node != null ? new BinaryTreeIterator<T>(node) : End();
        }
        /// <summary>
        /// Gives all elements equal to element as [begin, end); when none is found, both stay
        /// End().
        /// </summary>
        public void FindRange(out BinaryTreeIterator<T> begin, out BinaryTreeIterator<T> end, T element)
        {
            BinaryTreeNode<T> first = tree.LeftRoot;
            BinaryTreeNode<T> last;
            BinaryTreeUtils<T>.FindFirstAndLast(ref first, out last, element);
            begin = first != null ? new BinaryTreeIterator<T>(first) : End();
            // The end iterator is one past the last match, so a loop from begin to end visits
            // every match.
            end = last != null ? Increment(new BinaryTreeIterator<T>(last)) : End();
        }
        /// <summary>
        /// Gives elements in the closed interval [firstElement, lastElement] as the half-open
        /// [begin, end); an empty result is begin == end == End().
        /// </summary>
        public void FindRange(out BinaryTreeIterator<T> begin, out BinaryTreeIterator<T> end, T firstElement, T lastElement)
        {
            if (tree.LeftRoot == null)
            {
                end = begin = End();
                return;
            }

            int rv;
            // The branches below treat a positive rv as the closest node lying before the key and
            // a negative rv as lying after it.
            BinaryTreeNode<T> lower = BinaryTreeUtils<T>.FindClosest(tree.LeftRoot, firstElement, out rv);
            begin = new BinaryTreeIterator<T>(lower);
            // The node already follows firstElement, so it is the start unless it also lies past
            // lastElement.
            if (rv < 0)
            {
                if (begin.Current.CompareTo(lastElement) > 0)
                {
                    end = begin = End();
                    return;
                }
            }
            else if (rv > 0)
            {
                // Step forward to the first node not less than firstElement, giving up on reaching
                // End() or passing lastElement.
                do
                {
                    begin.Increment();
                    if (begin.Equals(End()) || begin.Current.CompareTo(lastElement) > 0)
                    {
                        end = begin = End();
                        return;
                    }
                } while (begin.Current.CompareTo(firstElement) < 0);
            }
            else
            {
                // On an exact hit, move back over duplicates so begin rests on the first node
                // equal to firstElement.
                while (!begin.Equals(Begin()))
                {
                    BinaryTreeIterator<T> prev = new BinaryTreeIterator<T>(begin);
                    prev.Decrement();
                    if (prev.Current.CompareTo(firstElement) < 0)
                    {
                        break;
                    }
                    begin = prev;
                }
            }

            // Example with elements 1,3,3,5,7 and range [3,6]: begin settles on the first 3. Here
            // the closest node is 5 or 7, and 7 steps back to 5.
            BinaryTreeNode<T> upper = BinaryTreeUtils<T>.FindClosest(tree, lastElement, out rv);
            end = new BinaryTreeIterator<T>(upper);
            if (rv > 0)
            {
                if (end.Current.CompareTo(firstElement) < 0)
                {
                    end = begin = End();
                    return;
                }
            }
            else if (rv < 0)
            {
                // The closest node lies past lastElement, so step back until reaching a node not
                // greater than it; there is nothing to step back to from Begin().
                do
                {
                    bool atBegin = end.Equals(Begin());
                    end.Decrement();
                    if (atBegin || end.Current.CompareTo(firstElement) < 0)
                    {
                        end = begin = End();
                        return;
                    }
                } while (end.Current.CompareTo(lastElement) > 0);
            }
            else
            {
                // On an exact hit, move forward over duplicates so end rests on the last node
                // equal to lastElement.
                while (true)
                {
                    BinaryTreeIterator<T> next = new BinaryTreeIterator<T>(end);
                    next.Increment();
                    if (next.Equals(End()) || next.Current.CompareTo(lastElement) > 0)
                    {
                        break;
                    }
                    end = next;
                }
            }

            // Turns the inclusive last node into the exclusive end; in the example above, end
            // moves from 5 to 7, giving 3,3,5.
            end.Increment();
        }
        /// <summary>
        /// Returns the advanced iterator so that a step can be used inside an expression.
        /// </summary>
        private static BinaryTreeIterator<T> Increment(BinaryTreeIterator<T> binaryTreeIterator)
        {
            binaryTreeIterator.Increment();
            return binaryTreeIterator;
        }

        /// <summary>
        /// Replaces the contents with a deep copy of rhs; an empty rhs leaves this tree cleared.
        /// </summary>
        public void Assign(BinaryTree<T> rhs)
        {
            this.Clear();
            if (rhs.count > 0)
            {
                count = rhs.count;
                // The copied root goes into both sentinel slots, and its Parent becomes this
                // tree's own sentinel.
                tree.LeftRoot = BinaryTreeUtils<T>.CopyTree(rhs.tree.LeftRoot);
                tree.RightRoot = tree.LeftRoot;
                tree.LeftRoot.Parent = tree;
            }
        }
        /// <summary>
        /// Nodes are deleted only if the tree holds any, and the sentinel links are reset either
        /// way.
        /// </summary>
        public void Clear()
        {
            if (count > 0)
            {
                BinaryTreeUtils<T>.DeleteTree(tree.LeftRoot);
            }
            count = 0;
            tree.LeftRoot = null;
            tree.RightRoot = null;
        }

        /// <summary>
        /// Exchanges the whole sentinel objects rather than their links, so an End() iterator taken
        /// earlier now matches the other tree's End().
        /// </summary>
        public void Swap(BinaryTree<T> other)
        {
            int howMany = count;
            count = other.count;
            other.count = howMany;

            SFakeTreeNode temp = tree;
            tree = other.tree;
            other.tree = temp;

            // Makes each root's Parent the sentinel that its tree now owns.
            if (other.tree.LeftRoot != null)
            {
                other.tree.LeftRoot.Parent = other.tree;
            }
            if (tree.LeftRoot != null)
            {
                tree.LeftRoot.Parent = tree;
            }
        }
        /// <summary>
        /// The root as read through the sentinel's Left slot.
        /// </summary>
        internal BinaryTreeNode<T> Root()
        {
            return tree.RightRoot;
        }
        /// <summary>
        /// Sentinel node holding default(T) data; the properties below rename its Balance, Parent,
        /// Left and Right for tree bookkeeping.
        /// </summary>
        internal sealed class SFakeTreeNode : BinaryTreeNode<T>
        {
            public SFakeTreeNode()
                : base(default(T))
            {
                Parent = null;
                Left = null;
                Right = null;
            }

            /// <summary>
            /// Write-only alias of Balance, set to 0 by the tree constructor.
            /// </summary>
            public int Reserved1
            {
                set
                {
                    this.Balance = value;
                }
            }
            public BinaryTreeNode<T> Null
            {
                set
                {
                    this.Parent = value;
                }
            }
            /// <summary>
            /// Alias of the sentinel's Left link, while LeftRoot below aliases its Right link.
            /// </summary>
            public BinaryTreeNode<T> RightRoot
            {
                get
                {
                    return this.Left;
                }
                set
                {
                    this.Left = value;
                }
            }
            public BinaryTreeNode<T> LeftRoot
            {
                get
                {
                    return this.Right;
                }
                set
                {
                    this.Right = value;
                }
            }
        }
    }
    /// <summary>
    /// Position in a tree's in-order sequence, kept as a single node reference; moves go through
    /// GetNextNode and GetPreviousNode.
    /// </summary>
    public sealed class BinaryTreeIterator<T> where T : IComparable<T>
    {
        private BinaryTreeNode<T> currentNode;
        public BinaryTreeIterator(BinaryTreeIterator<T> rhs) : this(rhs.currentNode) { }

        /// <summary>
        /// Setting Current writes straight into the node, and the node stays at its place in the
        /// tree.
        /// </summary>
        public T Current { get { return currentNode.Data; } set { currentNode.Data = value; } }

        /// <summary>
        /// Iterators are equal only when they hold the very same node object, so End() values from
        /// one tree match each other.
        /// </summary>
        public static bool operator ==(BinaryTreeIterator<T> lhs, BinaryTreeIterator<T> rhs)
        {
            return ((object)lhs.currentNode == (object)rhs.currentNode);
        }
        public static bool operator !=(BinaryTreeIterator<T> lhs, BinaryTreeIterator<T> rhs)
        {
            return !(lhs == rhs);
        }
        public override bool Equals(object obj)
        {
            return obj is BinaryTreeIterator<T> && this == (BinaryTreeIterator<T>)obj;
        }
        /// <summary>
        /// Hashes the node reference to agree with ==, and gives 0 when there is no node.
        /// </summary>
        public override int GetHashCode()
        {
            return currentNode == null ? 0 : this.currentNode.GetHashCode();
        }

        public void Increment()
        {
            currentNode = BinaryTreeNode<T>.GetNextNode(currentNode);
        }
        public void Decrement()
        {
            currentNode = BinaryTreeNode<T>.GetPreviousNode(currentNode);
        }

        internal BinaryTreeIterator(BinaryTreeNode<T> node)
        {
            currentNode = node;
        }

        internal BinaryTreeNode<T> Node
        {
            get
            {
                return currentNode;
            }
        }
    }
}
