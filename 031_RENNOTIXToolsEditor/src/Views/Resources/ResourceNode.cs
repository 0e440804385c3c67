/*
 * Defines the resource tree's node type. Each ResourceNode holds a ResourceID, a display Text
 * taken from its CharacteristicName, a parent link and a child list kept sorted by the shared
 * Comparer. AddChild, AddChildren, RemoveChild and RemoveChildren update the child list and the
 * Parent links together; setting Parent on its own leaves the parent's list untouched. Tree paths
 * and the owning model are worked out on demand by walking up the Parent links. NodeCollection is
 * a collection that sets and clears Parent as items go in and out.
 */
using System;
using System.Collections.Generic;
using Aga.Controls.Tree;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Views.Resources
{
    internal sealed class NodeCollection : System.Collections.ObjectModel.Collection<ResourceNode>
    {
        private ResourceNode _owner;
        public NodeCollection(ResourceNode owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Removes items one at a time from the end so that each one passes through RemoveItem and
        /// has its Parent cleared.
        /// </summary>
        protected override void ClearItems()
        {
            while (this.Count != 0)
                this.RemoveAt(Count - 1);
        }

        protected override void InsertItem(int index, ResourceNode item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // An item whose Parent is already the owner is not inserted at all, so adding it a
            // second time leaves the collection unchanged.
            if (item.Parent != _owner)
            {
                item.Parent = _owner;
                base.InsertItem(index, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            ResourceNode item = this[index];
            item.Parent = null;
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, ResourceNode item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            RemoveAt(index);
            InsertItem(index, item);
        }
    }

    internal sealed class ResourceNode
    {
        private ResourceNode parent;
        private ResourceTreeModel model;

        private readonly List<ResourceNode> children;

        public static readonly ResourceTreeNodeComparer Comparer = new ResourceTreeNodeComparer();

        public ResourceNode(ResourceID id)
        {
            this.ID = id;
            this.Text = id.CharacteristicName;
            this.children = new List<ResourceNode>();
        }

        public ResourceTreeModel Model
        {
            get
            {
                // Only a node given a model directly (the root in ResourceTreeModel.Init) skips
                // this branch. Any other node copies its parent's model on first access and keeps
                // it.
                if (model == null)
                {
                    G2Debug.Assert(parent != null);
                    model = parent.Model;
                }

                return model;
            }
            set { model = value; }
        }

        /// <summary>
        /// Depth-first and post-order, and this node itself is not included. For root → A → B,
        /// enumerating from the root yields B, then A.
        /// </summary>
        public IEnumerable<ResourceNode> NodesRecursive
        {
            get
            {
                foreach (var child in this.children)
                {
                    foreach (ResourceNode node in child.NodesRecursive)
                    {
                        yield return node;
                    }

                    yield return child;
                }
            }
        }

        public List<ResourceNode> Nodes
        {
            get { return this.children; }
        }

        public ResourceNode Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public string Text { get;
            private set; }

        public bool IsLeaf
        {
            get { return this.children.Count==0; }
        }

        public ResourceID ID { get; private set; }


        public TreePath TreePath
        {
            get
            {
                // Pushes nodes up to, but not including, the parentless root. The stack's array
                // comes out top-down, so B under A gives [A, B], and the root gives an empty path.
                Stack<object> stack = new Stack<object>();
                for (ResourceNode n = this; n.Parent != null; n = n.Parent)
                    stack.Push(n);
                return new TreePath(stack.ToArray());
            }
        }

        public void ResortChildren()
        {
            this.children.Sort(Comparer);
        }


        public void AddChild(ResourceNode newChild)
        {
            newChild.parent = this;
            // BinarySearch needs the children already sorted by Comparer. When no equal node
            // exists it returns the complement of the insertion point, which ~pos turns back into
            // an index.
            int pos = this.children.BinarySearch(newChild, Comparer);
            if (pos < 0)
            {
                pos = ~pos;
            }
            this.children.Insert(pos, newChild);
        }



        public void AddChildren(IList<ResourceNode> newChildren, Boolean sortChildren)
        {
            foreach (ResourceNode n in newChildren)
                n.parent = this;

            // With sortChildren false the list keeps the given order. ResortChildren must run
            // before AddChild relies on sorted order again.
            this.children.AddRange(newChildren);
            if (sortChildren)
                this.children.Sort(Comparer);

        }

        public void RemoveChild(ResourceNode childNode)
        {
            childNode.parent = null;
            this.children.Remove(childNode);
        }

        public void RemoveChildren()
        {
            children.Run(node=>node.Parent=null);
            this.children.Clear();
        }



        public TreePath ParentTreePath
        {
            // A direct child of the root also gets an empty path, because the root's TreePath is
            // empty.
            get { return Parent == null ? TreePath.Empty : Parent.TreePath; }
        }

        public override string ToString()
        {
            return this.ID.ToString();
        }
    }
}
