/*
 * A generic tree where each node holds a value and an ordered list of children added through
 * AddChild. Nodes offer an indented text dump, a depth-first search that returns the path from
 * this node to the first match, and a lazy breadth-first walk over values that can prune subtrees.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL
{
    class GenericTreeNode<T>
    {
        public T Value { get; set; }

        private List<GenericTreeNode<T>> children = new List<GenericTreeNode<T>>();

        public GenericTreeNode(T value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public string Dump() { return Dump(""); }

        private string Dump(string indent)
        {
            // Each level deepens the indent by two spaces.
            string res = indent + this + "\n";

            foreach (GenericTreeNode<T> child in this.Children)
            {
                res += child.Dump(indent + "  ");
            }
            return res;
        }

        public List<GenericTreeNode<T>> SearchValues(Func<T, bool> predicate)
        {
            return SearchNodes(node => predicate(node.Value));
        }

        /// <summary>
        /// Preorder search that returns the path root-first, e.g. [this, child, grandchild], or
        /// null rather than an empty list when nothing matches.
        /// </summary>
        public List<GenericTreeNode<T>> SearchNodes(Func<GenericTreeNode<T>, bool> predicate)
        {
            // A match stops the search here, so its descendants are never tested.
            if (predicate(this))
            {
                return new List<GenericTreeNode<T>> { this };
            }

            foreach (var child in Children)
            {
                List<GenericTreeNode<T>> childRes = child.SearchNodes(predicate);

                if (childRes != null)
                {
                    // Prepending while unwinding keeps the path in root-to-match order.
                    childRes.Insert(0, this);
                    return childRes;
                }
            }
            return null;
        }

        public IEnumerable<T> ValuesBreadthFirst(Func<GenericTreeNode<T>, bool> shouldTraversePredicate = null)
        {
            Queue<GenericTreeNode<T>> queue = new Queue<GenericTreeNode<T>>();

            queue.Enqueue(this);

            while (queue.Any())
            {
                GenericTreeNode<T> node = queue.Dequeue();
                // A rejected node and its whole subtree are skipped, because its children are
                // never enqueued; this includes the start node.
                if (shouldTraversePredicate != null && !shouldTraversePredicate(node))
                    continue;

                foreach (var child in node.Children)
                {
                    queue.Enqueue(child);
                }

                yield return node.Value;
            }

        } 

        public bool HasChild(T child)
        {
            // Only direct children are checked, by value equality; a child whose Value is null
            // throws here.
            GenericTreeNode<T> childNode = children.Find(node => node.Value.Equals(child));
            return !(childNode == null);
        }

        public void AddChild(GenericTreeNode<T> childNode)
        {
            // Duplicate children are not rejected.
            children.Add(childNode);            
        }

        public IEnumerable<GenericTreeNode<T>> Children { get { return children; } }
    }
}
