using System;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.Collections {
    /// <summary>
    /// Tree node with parent links. Each tree here hangs from a root sentinel: the top data node is
    /// the sentinel's Left child, and the sentinel stands for End during iteration.
    /// </summary>
    class BinaryTreeNode<T>
    {
        internal const Int32 CHILD_INDEX_LEFT = 0;
        internal const Int32 CHILD_INDEX_RIGHT = 1;

        //
        // Construction.
        //
        public BinaryTreeNode(T data)
        {
            Data = data;
        }

        //
        // Properties.
        //
        public T Data { get; set; }
        /// <summary>
        /// Balance is only stored and copied in this file; it is not worked out here.
        /// </summary>
        public int Balance { get; set; }
        public BinaryTreeNode<T> Parent { get; set; }
        public BinaryTreeNode<T> Left { get; set; }
        public BinaryTreeNode<T> Right { get; set; }
            
        /// <summary>
        /// In-order successor. After the last node the result is the sentinel above the top node,
        /// which means End.
        /// </summary>
        public static BinaryTreeNode<T> GetNextNode( BinaryTreeNode<T> node )
        {
            //
            // Move to the lowest node on our "right".
            if(node.Right != null)
            {
                node = node.Right;
                while(node.Left != null)
                    node = node.Left;
            }
            else
            {
                //
                // If we don't have a "right", move back up the tree until we are either
                // at the root or we find a node which is a left node.
                if(node.Parent != null && node == node.Parent.Left)
                    node = node.Parent;
                else
                {
                    // Coming up from a right child, climb until the current node is a left child;
                    // that node's parent is next. If the climb reaches the top first, the top node
                    // is returned.
                    while (node.Parent != null && node.Parent.Left != node)
                        node = node.Parent;
                    if (node.Parent != null)
                        node = node.Parent;
                }
            }
            //
            // By this point, if we are at root, then result is End, else
            // properly modelled subnode.
            return node;
        }

        /// <summary>
        /// Mirror of GetNextNode: in-order predecessor, climbing from left children.
        /// </summary>
        public static BinaryTreeNode<T> GetPreviousNode( BinaryTreeNode<T> node )
        {
            //
            // Move to the bottom-lowest node on our "left".
            if(node.Left != null)
            {
                node = node.Left;
                while(node.Right != null)
                    node = node.Right;
            }
            else
            {
                //
                // If we don't have a "left", move back up the tree until we are either
                // at the root or we find a node which is a right child.
                if(node.Parent != null && node == node.Parent.Right)
                    node = node.Parent;
                else
                {
                    while (node.Parent != null && node.Parent.Right != node)
                        node = node.Parent;
                    if (node.Parent != null)
                        node = node.Parent;
                }
            }
            //
            // By this point, if we are at root, then result is End, else
            // properly modelled subnode.
            return node;
        }

        public BinaryTreeNode<T> GetChild( Int32 n )
        {
            return n == CHILD_INDEX_LEFT ? Left : Right;
        }

        /// <summary>
        /// true selects Right and false selects Left.
        /// </summary>
        public void SetChild( bool right, BinaryTreeNode<T> child )
        {
            SetChild( right ? CHILD_INDEX_RIGHT : CHILD_INDEX_LEFT, child );
        }

        /// <summary>
        /// Any index other than CHILD_INDEX_LEFT sets Right.
        /// </summary>
        public void SetChild( Int32 n, BinaryTreeNode<T> child )
        {
            if(n == CHILD_INDEX_LEFT)
                Left = child;
            else
                Right = child;
        }
    };

    static class BinaryTreeUtils<T> where T : IComparable<T>
    {
        //
        // Tree traversal.
        //
        public static Boolean CompareTree( BinaryTreeNode<T> node1, BinaryTreeNode<T> node2 )
        {
            BinaryTreeNode<T> root1 = node1.Parent;
            BinaryTreeNode<T> root2 = node2.Parent;
            while(node1.Left != null)
                node1 = node1.Left;
            while(node2.Left != null)
                node2 = node2.Left;
            do
            {
                if(!IsEqual( node1.Data, node2.Data) )
                    return false;

                node1 = BinaryTreeNode<T>.GetNextNode( node1 );
                node2 = BinaryTreeNode<T>.GetNextNode( node2 );
            }
            while(node1 != root1 && node2 != root2);

            // If we have different number of nodes, this is an error.
            G2Debug.Assert(node1 == root1 && node2 == root2); // Not the same number of nodes in tree!
            return true;
        }

        /// <summary>
        /// Copies the subtree under source without recursion. It returns the copied node where the
        /// walk ends, and the copy's top node has a null Parent for the caller to link.
        /// </summary>
        public static BinaryTreeNode<T> CopyTree( BinaryTreeNode<T> source )
        {
            G2Debug.Assert(source != null);
            BinaryTreeNode<T> root = source.Parent;
            BinaryTreeNode<T> nodeCopy = new BinaryTreeNode<T>( source.Data );
            nodeCopy.Balance = source.Balance;
            // Left and Right are reset on each new copy before its children are filled in, so no
            // node is left with a stale link.
            nodeCopy.Left = null; // Necessary for root entry (identical to right, but later).
            nodeCopy.Right = null;

            while(true)
            {
                //
                // Create copies down the left side of the tree (and right)
                // until we reach the left bottom. <source> is the driver here.
                while(source.Left != null)
                {
                    nodeCopy.Left = new BinaryTreeNode<T>( source.Left.Data );
                    nodeCopy.Left.Balance = source.Left.Balance;
                    nodeCopy.Left.Parent = nodeCopy;
                    source = source.Left;
                    nodeCopy = nodeCopy.Left;
                }
                // The source has no more left children here, so the copy gets none either.
                nodeCopy.Left = null; // No more left for these nodes.
                //
                // At this point, we have at least a leaf or branch.  We go up until we find
                // a node with a right subtree, recursing into that.
                while(true)
                {
                    if(source.Right != null)
                    {
                        nodeCopy.Right = new BinaryTreeNode<T>( source.Right.Data );
                        nodeCopy.Right.Balance = source.Right.Balance;
                        nodeCopy.Right.Parent = nodeCopy;
                        source = source.Right;
                        nodeCopy = nodeCopy.Right;
                        break;
                    }
                    nodeCopy.Right = null;
                    //
                    // Traverse back up the source tree, and the destination tree, until we
                    // come up from a left node; at the top of the tree everything is copied.
                    BinaryTreeNode<T> previousSource;
                    // Climb both trees together until the step came up from a left child, whose
                    // parent still has a right subtree to copy. Reaching the source's top level
                    // ends the copy.
                    do
                    {
                        if(source.Parent == root)
                            return nodeCopy;
                        previousSource = source;
                        source = source.Parent;
                        nodeCopy = nodeCopy.Parent;
                    }
                    while(previousSource != source.Left);
                }
            }
        }

        /// <summary>
        /// Unlinks every node below the parent of the given node, working bottom-up and clearing
        /// each child link in its parent. The top node's own link from its parent is left in place.
        /// </summary>
        public static void DeleteTree( BinaryTreeNode<T> node )
        {
            G2Debug.Assert(node != null);
            BinaryTreeNode<T> root = node.Parent;

            while(true)
            {
                while(node.Left != null)
                    node = node.Left;
                if(node.Right != null)
                {
                    node = node.Right;
                    continue;
                }
                // This node is a leaf here, since it has neither a left nor a right child.
                var parent = node.Parent;
                //
                // If we encountered the root, we've already unlinked all the nodes.
                if(parent == root)
                    break;
                // Otherwise, zero our parent.
                if(parent.Left == node)
                    parent.Left = null;
                else
                    parent.Right = null;
                node = parent;
            }
        }
        //
        // Finding element for insertion: e.g. the lowest element
        // where insertion is possible.
        public static void FindInsertionPoint( BinaryTreeNode<T> root, T element, out BinaryTreeNode<T> insertNode, out Int32 childIndex)
        {
            BinaryTreeNode<T> node = root.Left;
            childIndex = BinaryTreeNode<T>.CHILD_INDEX_LEFT;
            insertNode = root; // <- This will change on each iteration.

            while(node != null)
            {
                if(node.Data.CompareTo( element ) < 0)
                    childIndex = BinaryTreeNode<T>.CHILD_INDEX_RIGHT;
                else
                    childIndex = BinaryTreeNode<T>.CHILD_INDEX_LEFT;
                //
                // Set the insertion point to the current node
                insertNode = node;
                //
                // Get the next node, based on our comparison.
                node = node.GetChild( childIndex );
            }
        }
        //
        // Find the (possibly insertion) location of element, starting
        // at given node.  We track the last comparison in an out parameter
        // since the final node might not be good enough for an equality check.
        public static BinaryTreeNode<T> FindClosest(BinaryTreeNode<T> node, T element, out Int32 lastElementToNodeComparison)
        {
            G2Debug.Assert(node != null);
            do
            {
                lastElementToNodeComparison = element.CompareTo( node.Data );
                if(lastElementToNodeComparison > 0)
                {
                    if(node.Right != null)
                        node = node.Right;
                    else
                        return node;
                }
                else if(lastElementToNodeComparison < 0)
                {
                    if(node.Left != null)
                        node = node.Left;
                    else
                        return node;
                }
                else
                    return node;
            }
            while (true) ;
        }

        /// <summary>
        /// Tests equality as neither element being less than the other, so CompareTo only needs to
        /// give a consistent order.
        /// </summary>
        public static BinaryTreeNode<T> Find( BinaryTreeNode<T> node, T element )
        {
            while(node != null)
            {
                if(node.Data.CompareTo( element ) < 0)
                    node = node.Right;
                else if(element.CompareTo( node.Data ) < 0)
                    node = node.Left;
                else
                {
                    G2Debug.Assert(IsEqual(node.Data, element));
                    return node;
                }
            }
            //
            // Not found.
            return null;
        }

        public static BinaryTreeNode<T> FindFirst( BinaryTreeNode<T> node, T element )
        {
            while(node != null)
            {
                if(node.Data.CompareTo( element ) < 0)
                    node = node.Right;
                else if(element.CompareTo( node.Data ) < 0)
                    node = node.Left;
                else
                {
                    // Follows left children while they are still equal to element, which moves
                    // toward the first duplicate in order.
                    while(node.Left != null && node.Left.Data.CompareTo(element) >= 0 && element.CompareTo(node.Left.Data) >= 0)
                        node = node.Left;
                    // Exhausted left weaving, recurse deeper into left subtree since we may have skipped a level.
                    if(node.Left != null)
                    {
                        var deeperTree = FindFirst( node.Left, element );
                        if(deeperTree != null)
                            return deeperTree;
                    }
                    return node;
                }
            }
            // Not found.
            return null;
        }

        public static BinaryTreeNode<T> FindLast( BinaryTreeNode<T> node, T element )
        {
            while(node != null)
            {
                if(node.Data.CompareTo( element ) < 0)
                    node = node.Right;
                else if(element.CompareTo( node.Data ) < 0)
                    node = node.Left;
                else
                {
                    // Mirror of FindFirst: follows equal right children, then searches the right
                    // subtree for a later duplicate.
                    while(node.Right != null && node.Right.Data.CompareTo(element) >= 0 && element.CompareTo(node.Right.Data) >= 0)
                        node = node.Right;
                    // Exhausted right weaving, recurse deeper into right subtree since we may have skipped a level.
                    if(node.Right != null)
                    {
                        var deeperTree = FindLast( node.Right, element );
                        if(deeperTree != null)
                            return deeperTree;
                    }
                    return node;
                }
            }
            // Not found.
            return null;
        }

        /// <summary>
        /// On entry first holds the node to search from. On exit first and last hold the outermost
        /// matches, or both are null when there is no match.
        /// </summary>
        public static void FindFirstAndLast(ref BinaryTreeNode<T> first, out BinaryTreeNode<T> last, T element)
        {
            BinaryTreeNode<T> node = first;
            first = last = null;

            while (node != null)
            {
                if(node.Data.CompareTo( element ) < 0)
                    node = node.Right;
                else if(element.CompareTo( node.Data ) < 0)
                    node = node.Left;
                else
                {
                    first = FindFirst( node, element );
                    last = FindLast( node, element );
                    return;
                }
            }
        }

        private static Boolean IsEqual( T lhs, T rhs )
        {
            return lhs.CompareTo( rhs ) == 0;
        }
    }
}
