/*
 * Presents a duplicate-ID fix as a two-level tree for the tree control. The roots are the
 * duplicated EntityID keys, and each root's children are EntityDataNode wrappers around the
 * entities that share that ID. Check boxes read and write the keep choice through GetKeep and
 * SetKeep, which act on the fix's owner set. SetKeep then refreshes the Configured flag and raises
 * NodesChanged for the affected group. Only NodesChanged is a real event; subscriptions to the
 * insert, remove and structure events are discarded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aga.Controls.Tree;
using RENNOTIX.Base.Model.EntityValidation;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.EntityModelFixing
{


    public sealed class DuplicateEntityIDTreeModel : ITreeModel
    {
        public IEnumerable GetChildren(TreePath treePath)
        {
            // An empty path asks for the roots, so the duplicated IDs are returned. Any other path
            // is cast as ending at an EntityID, because IsLeaf stops the control from expanding
            // entity nodes.
            if (treePath.IsEmpty())
                return fix.DuplicateEntityIDs.Keys;

            // New wrappers are built on every call, so node objects are not the same instances
            // from one call to the next.
            return from entityData in fix.DuplicateEntityIDs[(EntityID) treePath.LastNode]
                select new EntityDataNode(this, entityData);
        }

        public bool IsLeaf(TreePath treePath)
        {
            // Root nodes are EntityID values, so anything that is not an EntityDataNode can be
            // expanded.
            return treePath.LastNode is EntityDataNode;
        }

        public event EventHandler<TreeModelEventArgs> NodesChanged;

        public event EventHandler<TreeModelEventArgs> NodesInserted
        {
            add { }
            remove { }
        }

        public event EventHandler<TreeModelEventArgs> NodesRemoved
        {
            add { }
            remove { }
        }

        public event EventHandler<TreePathEventArgs> StructureChanged
        {
            add { }
            remove { }
        }

        public ReadOnlyObservableProperty<bool> Configured
        {
            get { return configured; }
        }

        private readonly ObservableProperty<bool> configured = new ObservableProperty<bool>();


        internal DuplicateEntityIDTreeModel(DuplicateEntityIDFix fix)
        {
            this.fix = fix;
        }


        internal bool GetKeep(RENNOTIX.Tools.EntityModel.EntityData entityData)
        {
            return fix.EntityIDOwners.Contains(entityData);
        }


        internal void SetKeep(RENNOTIX.Tools.EntityModel.EntityData entityData, bool newValue)
        {
            // Unchecking is ignored. An ID's owner changes only when another entity of the same
            // group is checked, so SetKeep leaves at most one owner per ID.
            if (!newValue)
                return;

            var affectedID = entityData.ID;

            // Drops any earlier owner with this ID before adding the new one. For example,
            // checking B in group {A, B} while A is kept removes A and adds B.
            fix.EntityIDOwners.RemoveWhere(keptEntityData => keptEntityData.ID == affectedID);
            fix.EntityIDOwners.Add(entityData);
            configured.Value = fix.IsConfigured;
            RaiseNodesChanged(affectedID);
        }


        private void RaiseNodesChanged(EntityID entityID)
        {
            if (NodesChanged != null)
            {
                var group = fix.DuplicateEntityIDs[entityID];
                // Reports every child of the group as changed, at indices 0 to n-1 under the ID's
                // path, so the old and new owner check boxes both repaint.
                NodesChanged(this, new TreeModelEventArgs(new TreePath(entityID),
                    Enumerable.Range(0, group.Count()).ToArray(),
                    group.Select(entityData => (object) new EntityDataNode(this, entityData)).ToArray()));
            }
        }


        private readonly DuplicateEntityIDFix fix;


        /// <summary>
        /// Used as the Tag of each leaf; its back-reference to the model lets a node control reach
        /// GetKeep and SetKeep from the node alone.
        /// </summary>
        internal sealed class EntityDataNode
        {
            internal EntityDataNode(DuplicateEntityIDTreeModel model, RENNOTIX.Tools.EntityModel.EntityData entityData)
            {
                this.model = model;
                this.entityData = entityData;
            }


            internal RENNOTIX.Tools.EntityModel.EntityData EntityData
            {
                get { return entityData; }
            }

            internal DuplicateEntityIDTreeModel Model
            {
                get { return model; }
            }


            private readonly DuplicateEntityIDTreeModel model;
            private readonly RENNOTIX.Tools.EntityModel.EntityData entityData;
        }
    }
}
