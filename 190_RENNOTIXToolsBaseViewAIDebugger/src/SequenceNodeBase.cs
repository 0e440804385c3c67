/*
 * Implements a tree node for the sequence editor control: a name, a parent link and an ordered
 * child list, with renaming, dropping and insertion checks all answered as off. Children are added
 * or reordered through InsertNode, which also sets the child's parent, and are taken out through
 * RemoveChildNode. Dispose disposes each child and then clears the list and the parent link, after
 * which removal is skipped and CanDeleteChildNode returns false. The virtual members let a
 * subclass change the name, colours, heights and context commands.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.SequenceEditorControl;
using BehaviorTreePacker;
using RENNOTIX.Tools.Exchange;

namespace RENNOTIX.ToolsBase.View.AIDebugger
{
    public class SequenceNodeBase : ISequenceNode, IHasToolTip, ISelectionItem
    {
        protected string name;
        private ISequenceNode parent;
        private List<ISequenceNode> children = new List<ISequenceNode>();
        protected bool disposed = false;

        #region ISequenceNode Members

        public SequenceNodeBase(ISequenceNode inParent)
        {
            parent = inParent;
        }

        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// ID mirrors Name and ignores assignment, so it changes only through Name or Rename.
        /// </summary>
        public virtual string ID
        {
            get { return name; }
            set { /* NOP */ }
        }

        public virtual bool IsTrackGroup
        {
            get { return true; }
        }

        public virtual bool CanRename
        {
            get { return false; }
        }

        public virtual bool HasErrors
        {
            get { return false; }
        }

        /// <summary>
        /// Accepts any name, including empty or duplicate ones.
        /// </summary>
        public bool CheckNewName(string newname)
        {
            return true;
        }

        public System.Drawing.Image Icon
        {
            get { return null; }
        }

        public string Tooltip
        {
            get { return ""; }
        }

        public string Comment
        {
            get { return ""; }
        }

        public ISequenceNode Parent
        {
            get { return parent; }
        }

        public IEnumerable<ISequenceNode> SubNodes
        {
            // ToArray hands out a snapshot, so callers may add or remove children while
            // enumerating it.
            get { return children.ToArray(); }
        }

        public IEnumerable<ISequenceNode> ReverseSubNodes
        {
            get
            {
                // Unlike SubNodes, this iterates the live list by index as the caller advances,
                // not a copy.
                for (int i = children.Count - 1; i >= 0; i--)
                    yield return children[i];
            }
        }

        public ISequenceNode LastSubNode
        {
            get
            {
                if (children.Count > 0)
                    return children[children.Count - 1];
                return null;
            }
        }

        public ISequenceNode FirstSubNode
        {
            get
            {
                if (children.Count > 0)
                    return children[0];
                return null;
            }
        }

        public int SubNodeCount
        {
            get { return children.Count;  }
        }

        public virtual bool CanInsertNode(ISequenceNode node)
        {
            return false;
        }

        public bool CanDeleteChildNode(ISequenceNode node)
        {
            // The node asked about is ignored; the answer depends only on whether this node has
            // been disposed.
            return !disposed;
        }

        public void DeleteChildNode(ISequenceNode node)
        {
        }

        public void RemoveChildNode(ISequenceNode node)
        {
            // After disposal the list is already empty, so the request is skipped. The removed
            // node's parent link is left unchanged.
            if (!disposed)
                children.Remove(node);
        }

        public virtual System.Drawing.Color CustomBackColor
        {
            get { return System.Drawing.Color.Empty; }
        }
        public virtual System.Drawing.Color CustomForeColor
        {
            get { return System.Drawing.Color.Empty; }
        }

        public virtual int DefaultHeight
        {
            get { return 18; }
        }

        public virtual int EditHeight
        {
            get { return 18; }
        }

        public bool FixedHeight
        {
            get { return true; }
        }

        public virtual void AddContextCommandsToList(SequenceEditorControl editor, HitTestInfo hitTestInfo, List<System.Windows.Forms.ToolStripItem> commands)
        {
        }

        public virtual bool CanCreateNodesFromDrag(System.Windows.Forms.DragEventArgs e, ref string[] nodelabels)
        {
            return false;
        }

        public virtual ISequenceNode[] CreateNodesFromDrag(System.Windows.Forms.DragEventArgs e)
        {
            return null;
        }

        public virtual void InsertNode(ISequenceNode node, ISequenceNode before)
        {
            // Removing first lets a node already in the list move instead of appearing twice. The
            // target index is then computed on the shortened list.
            if (children.Contains(node))
                children.Remove(node);

            int ins = children.Count;
            // Example with children A, B, C: InsertNode(C, A) removes C, finds A at index 0 and
            // gives C, A, B. A null before appends. If before is not in the list, or is the node
            // itself, the index is -1 and Insert throws ArgumentOutOfRangeException.
            if (before != null)
                ins = children.IndexOf(before);
            children.Insert(ins, node);

            // The parent link is set through the private field, so node must be a
            // SequenceNodeBase. Otherwise child is null and the next line throws after the node
            // has already been inserted.
            SequenceNodeBase child = node as SequenceNodeBase;
            child.parent = this;
        }

        public virtual void Rename(string newName)
        {
            name = newName;
        }

        public void ChangeComment(string newComment)
        {
        }

        public void MoveTrackHeader(ISequenceNode node, ISequenceNode before)
        {
            InsertNode(node, before);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Each child is disposed before the list is cleared, so one call releases the
                    // whole subtree below this node.
                    foreach (ISequenceNode c in children)
                        c.Dispose();
                    children.Clear();
                    parent = null;
                }
            }
            // This is set even when disposing is false, so any later call skips the cleanup block.
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

#endregion
    }
}
