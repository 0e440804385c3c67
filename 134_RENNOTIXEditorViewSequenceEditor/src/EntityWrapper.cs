/*
 * Presents a scene entity as a node in the sequence editor's track tree, keeping a list of child
 * nodes in step with the entity's tracks-and-groups property, which is a list of entity
 * references. Children are built from that property on construction. InsertNode, DeleteChildNode
 * and RemoveChildNode edit the list, then write the whole list back through entity commands while
 * a scope flag mutes the wrapper's own change handler. Changes that come from elsewhere, such as
 * undo or redo, go the other way: the handler rebuilds the children from the property and reuses
 * nodes that still match. Dragging entity references onto a node creates entity-group tracks for
 * entities not yet targeted anywhere in the sequence, and wrappers must be disposed explicitly to
 * detach the handler and dispose their children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.UserDialog;

using System.Windows.Forms;
using System.Drawing;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.View.SequenceEditor.Constraints;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;


namespace RENNOTIX.Editor.View.SequenceEditor
{
    class EntityWrapper : ISequenceNode, IDisposable, IHasToolTip, ISelectionItem
    {
        /// <summary>
        /// Entity property holding the ordered child tracks and groups as a
        /// List&lt;EntityReference&gt;; the child list is read from it and written back to it.
        /// </summary>
        private const string TRACKS_AND_GROUPS_PROPERTY_NAME = "m_aTracksAndGroups";

        private Entity entityInstance;
        private ISequenceNode parent;
        private bool disposed = false;

        /// <summary>
        /// The order here is written to the tracks property as is. Children removed by
        /// DeleteChildNode, a rebuild or disposal are disposed; RemoveChildNode only drops them.
        /// </summary>
        private readonly List<ISequenceNode> children = new List<ISequenceNode>();
        /// <summary>
        /// Set while this wrapper writes the tracks property itself, so OnEntityPropertyChange
        /// ignores that change instead of rebuilding children it has just arranged.
        /// </summary>
        protected readonly ScopeFlag propertyChangeIsTriggeredBySelf = new ScopeFlag();

        public EntityWrapper(Entity entityInstance, ISequenceNode parent)
        {
            // Only a SequenceEntityWrapper may be a root; every other wrapper needs a parent,
            // which the SequenceEntityWrapper property and RaiseNodeChange rely on when climbing
            // upward.
            G2Debug.Assert(this is SequenceEntityWrapper || parent != null);

            this.entityInstance = entityInstance;
            this.parent = parent;
            // Children come from the property's current value before the handler is attached;
            // later changes to it are handled by OnEntityPropertyChange.
            AddChildrenFromEntityProperty();

            entityInstance.EntityPropertyChanged += OnEntityPropertyChange;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first call does work: children are disposed, then the handler is detached and
        /// references are cleared, after which EntityInstance returns null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    ClearAndDisposeChildren();

                    entityInstance.EntityPropertyChanged -= OnEntityPropertyChange;

                    // Clear references
                    entityInstance = null;
                    parent = null;
                }
            }
            disposed = true;
        }

        protected bool IsDisposed
        {
            get { return disposed; }
        }

        /// <summary>
        /// Runs only when Dispose was never called, since Dispose suppresses finalization; it only
        /// reports the leak and does no cleanup.
        /// </summary>
        ~EntityWrapper()
        {
            G2Debug.Fail("EntityWrapper.Dispose() was not called. Memory leak!");
        }

        public virtual bool IsTrackGroup { get { return false; } }

        public virtual bool CanCreateNodesFromDrag(DragEventArgs e, ref string[] nodelabels)
        {
            return false;
        }

        public virtual ISequenceNode[] CreateNodesFromDrag(DragEventArgs e)
        {
            return null;
        }

        public Entity EntityInstance
        {
            get { return entityInstance; }
        }

        public virtual string Name
        {
            get { return entityInstance.Name; }
        }

        /// <summary>
        /// The base identifier is the entity name, the same value as Name.
        /// </summary>
        public virtual string ID
        {
            get
            {
                return entityInstance.Name;
            }
        }

        public virtual void Rename(string newName)
        {
            // The rename command is issued inside a named composite scope that is committed only
            // after RenameEntity returns.
            using (var scope = new CompositeCommandScope("Sequence editor: Rename node"))
            {
                CoreEntityCommands.RenameEntity(entityInstance, newName);
                scope.Commit();
            }
        }

        public virtual bool CanRename
        {
            get { return true; }
        }

        public virtual bool HasErrors
        {
            get { return false; }
        }

        public bool CheckNewName(string newname)
        {
            return true;
        }

        public virtual Image Icon
        {
            get { return null; }
        }

        public string Tooltip
        {
            get { return Name; }
        }

        public string Comment
        {
            get
            {
                object data;
                // The comment lives in the entity's extra data under "GraphComment"; a missing
                // entry yields an empty string.
                if (entityInstance.TryGetExtraData("GraphComment", out data))
                    return data.ToString();
                return "";
            }
        }

        public void ChangeComment(string newComment)
        {
            CoreEntityCommands.SetExtraData("Sequence editor: Changed node comment", entityInstance, "GraphComment", newComment);
        }

        public ISequenceNode Parent
        {
            get { return parent; }
        }

        public IEnumerable<ISequenceNode> SubNodes
        {
            // Returns a copy so callers can keep iterating while children are inserted, removed or
            // rebuilt.
            get { return children.ToArray(); }
        }

        public virtual bool CanInsertNode(ISequenceNode node)
        {
            return false;
        }

        /// <summary>
        /// Moves a node under this wrapper, optionally before insertBefore, and writes the new
        /// order. Example: children [A, B, C] and InsertNode(C, A): C's parent is this, so
        /// RemoveChildNode gives [A, B] and writes the property once; A is at index 0, giving [C,
        /// A, B], which is written again.
        /// </summary>
        public void InsertNode(ISequenceNode node, ISequenceNode insertBefore = null)
        {
            // Detaching drops the node from the old parent's list and rewrites that parent's
            // tracks property.
            if (node.Parent != null)
                ((EntityWrapper)node.Parent).RemoveChildNode(node);

            // Covers a node already listed here whose Parent points elsewhere or is null, so a
            // reorder does not leave a duplicate entry.
            if (children.Contains(node))
                children.Remove(node);

            if (insertBefore != null)
            {
                int index = children.IndexOf(insertBefore);
                children.Insert(index, node);
            }
            else
                children.Add(node);
            var entityNode = node as EntityWrapper;
            // The node must be an EntityWrapper; its parent field is set directly because Parent
            // has no setter.
            entityNode.parent = this;
            UpdateTracksAndGroupsProperty();
        }

        public void MoveTrackHeader(ISequenceNode node, ISequenceNode before)
        {
            // Both property writes of a move are issued inside one composite scope that is
            // committed together.
            using (var scope = new CompositeCommandScope("Sequence editor: Move track header"))
            {
                InsertNode(node, before);
                scope.Commit();
            }
        }

        public bool CanDeleteChildNode(ISequenceNode node)
        {
            return !disposed;
        }

        public void DeleteChildNode(ISequenceNode node)
        {
            if (!disposed)
            {
                // A node not listed here is ignored, so a second call for the same node does
                // nothing.
                if (children.Remove(node))
                {
                    // The entity is read and deleted before the node is disposed, because disposal
                    // clears the wrapper's EntityInstance.
                    CoreEntityCommands.DeleteEntity(((EntityWrapper)node).EntityInstance);
                    // The children of the child node are not added as root node in the model of the form, so we need to dispose it manually.
                    node.Dispose();

                    UpdateTracksAndGroupsProperty();
                }
            }
        }

        /// <summary>
        /// Removes a child node without doing anything else. Can be used when we want to:
        /// 1. Forget about the node - DeleteChildNode was already called (child node was deleted by another form), so we should forget about the node and not remove ourselves.
        /// 2. Remove the node - When having a child node with multiple parent nodes (Iconnectors with multiple input/ouput), we remove all parent nodes except one via this method.
        /// </summary>
        /// <param name="node"></param>
        public void RemoveChildNode(ISequenceNode node)
        {
            if (!disposed)
            {
                if (children.Remove(node))
                {
                    UpdateTracksAndGroupsProperty();
                }
            }
        }

        public Color CustomBackColor
        {
            get { return Color.Empty; }
        }

        public Color CustomForeColor
        {
            get { return Color.Empty; }
        }

        public virtual int DefaultHeight
        {
            get { return 45; }
        }

        public virtual int EditHeight
        {
            get { return 0; }
        }

        public bool FixedHeight { get { return false; } }

        public virtual void AddContextCommandsToList(SequenceEditorControl editor, HitTestInfo hitTestInfo, List<ToolStripItem> commands)
        {
        }

        // Gets teh hosting sequence entity wrapper from this entity wrapper - may be the same.
        public SequenceEntityWrapper SequenceEntityWrapper
        {
            get
            {
                var entityWrapper = this;
                // Climbs parent links to the root. The cast throws if the root is not a
                // SequenceEntityWrapper, which matches the constructor's rule for roots.
                while (entityWrapper.parent != null)
                {
                    entityWrapper = (EntityWrapper)entityWrapper.parent;
                }
                return (SequenceEntityWrapper)entityWrapper;
            }
        }

        /// <summary>
        /// Passes the flag down the whole subtree; each child must be an EntityWrapper for the
        /// cast.
        /// </summary>
        protected virtual void PreviewEnableChanged(bool enable)
        {
            foreach (var subNode in children)
            {
                ((EntityWrapper) subNode).PreviewEnableChanged(enable);
            }
        }

        // dig to root to trigger change event on Sequence Entity Node
        protected virtual void RaiseNodeChange()
        {
            // Starts at the parent and climbs to the topmost node; nothing is raised if that node
            // does not implement ISequence.
            var node = parent;
            while(node.Parent != null)
            {
                node = node.Parent;
            }

            if (node is ISequence)
                ((EntityWrapper)node).RaiseNodeChange();
        }

        protected bool CanAcceptEntityCreateNodeSource(DragEventArgs e, ref string[] labels)
        {
            List<EntityReference> entityList = new List<EntityReference>();
            // Only a List<EntityReference> payload is read; any other drag data leaves the list
            // empty, so the drag is refused.
            if (e.Data.GetDataPresent(typeof(List<EntityReference>)))
            {
                entityList.AddRange(((List<EntityReference>)e.Data.GetData(typeof(List<EntityReference>))).ToArray());
            }

            // References already targeted by an entity-group track anywhere in the sequence are
            // dropped, so a drag of only known entities is refused.
            RemoveExistingEntities(ref entityList);

            if (entityList.Count == 0)
            {
                return false;
            }

            var entityService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            // References resolve in the DOM service's current scene; an unresolved one reaches the
            // constraint check as null.
            var entities = entityList.Select(entityService.CurrentScene.FindEntity).ToArray();
            var constraintResult = SequenceEditorConstraints.CheckCreateEntityTracksConstraint(entityInstance, entities);

            if (!constraintResult.IsAllowed)
            {
                return false;
            }
            
            // labels is only overwritten on success, and the Link effect marks the drag as
            // accepted.
            labels = entities.Select(entity => entity.Name).ToArray();
            e.Effect = DragDropEffects.Link;
            return true;
        }

        /// <summary>
        /// Performs the drop after the same payload filtering as the drag test. It returns the
        /// created nodes, or null when the payload is missing or nothing is left after filtering.
        /// </summary>
        protected ISequenceNode[] CreateNodesFromEntitySource(DragEventArgs e)
        {
            var entityList = new List<EntityReference>();

            if (e.Data.GetDataPresent(typeof(List<EntityReference>)))
            {
                entityList.AddRange(((List<EntityReference>)e.Data.GetData(typeof(List<EntityReference>))).ToArray());

                RemoveExistingEntities(ref entityList);

                if (entityList.IsEmpty())
                    return null;

                // The created nodes get this wrapper as parent but are not added to children here.
                return CreateEntityGroups(entityList);
            }
            return null;
        }

        /// <summary>
        /// Removes at most one matching entry per track, found with IndexOf's equality. Example:
        /// the list [a, b, a] with one track targeting a leaves [b, a].
        /// </summary>
        protected void RemoveExistingEntities(ref List<EntityReference> entityList)
        {
            // Searches every node under the root sequence, not only this wrapper's children.
            foreach (var child in SequenceEntityWrapper.GetSubNodesRecursive())
            {
                if (child is EntityTrackGroupWrapper)
                {
                    EntityTrackGroupWrapper track = (EntityTrackGroupWrapper)child;
                    if (track.TargetEntityRef != null)
                    {
                        var tmp = track.TargetEntityRef;
                        EntityReference tEnityRef = tmp as EntityReference;
                        int index = entityList.IndexOf(tEnityRef);
                        if (index != -1)
                        {
                            entityList.RemoveAt(index);
                        }
                    }
                }
            }
        }

        private ISequenceNode[] CreateEntityGroups(IEnumerable<EntityReference> entityList)
        {
            // With no scene nothing can be resolved, so an empty array is returned rather than
            // null.
            var scene = EntityInstance.Scene;

            if (scene == null)
                return new ISequenceNode[0];

            // EntityRef to Entity.
            var entityDict = entityList.Select(r => new { Entity = scene.FindEntity(r), Ref = r }).Where(p => p.Entity != null).GroupBy(p => p.Entity).ToDictionary(g => g.Key, g => g.First().Ref);

            // entityDict above keeps one reference per resolved entity, the first one seen.
            // Example: refs r1 and r2 both resolving to E, plus an unresolved r3, give { E: r1 },
            // so E gets a single track.
            var ctx = SequenceEntityWrapper.EntityInstance;
            // Checked against the root sequence entity, while the drag test checks this node's own
            // entity. An unresolved reference is passed on as null, which refuses the whole drop.
            var constraintResult = SequenceEditorConstraints.CheckCreateEntityTracksConstraint(ctx, entityList.Select(scene.FindEntity));

            // May show a dialog and returns an updated result; if the document cannot be made
            // modifiable, the drop produces no nodes.
            constraintResult = Workspace.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(constraintResult);

            if (!constraintResult.IsAllowed)
                return new ISequenceNode[0];

            var results = new List<ISequenceNode>();

            foreach (var pair in entityDict)
            {
                var entity = pair.Key;
                var entityRef = pair.Value;
                // The new group entity points at the dragged entity through m_targetEntity, set to
                // the reference kept for it in entityDict.
                var properties = new Dictionary<string, object>
                {
                    { "m_targetEntity", entityRef }
                };

                // Example: an entity named Door gives the track name "EntityTrack_ Door", with the
                // space kept.
                var entityName = string.Format("EntityTrack_ {0}", entity.Name);
                var resource = new ResourceID("[modules:/runtime.sequence2.moduleinfo?ZEntityGroup.class].entitytype");
                var newEntity = SequenceEditorService.Instance.Bindings.CreateEntity(EntityInstance, resource, entityName, properties);
                // A failed creation skips that entity; the others are still created.
                if (newEntity == null)
                    continue;
                var node = new EntityTrackGroupWrapper(newEntity, this);

                results.Add(node);
            }


            return results.ToArray();
        }

        private void AddChildrenFromEntityProperty()
        {
            SequenceBindings sequenceBindings = SequenceEditorService.Instance.Bindings;

            object node;
            // A missing property, or a value that is not a List<EntityReference>, leaves the
            // wrapper with no children.
            if (entityInstance.TryGetPropertyValue(TRACKS_AND_GROUPS_PROPERTY_NAME, out node))
            {
                var tracks = node as List<EntityReference>;
                if (tracks != null)
                {
                    foreach (var entityRef in tracks)
                    {
                        var dom = ServiceManager.Instance.GetServiceInstance<IDOMService>();
                        var entity = dom.CurrentScene.FindEntity(entityRef);
                        // References that no longer resolve, and entities the bindings return no
                        // node for, are skipped, so the child list can be shorter than the
                        // property.
                        if (entity != null)
                        {
                            var newNode = sequenceBindings.CreateNodeFromEntity(entity, this);
                            if (newNode != null)
                                children.Add(newNode);
                        }
                    }
                }
            }
        }

        private void UpdateTracksAndGroupsProperty()
        {
            var sequenceBindings = SequenceEditorService.Instance.Bindings;

            var tracks = new List<EntityReference>();
            // Children the bindings map to no entity are left out of the written list.
            foreach (var child in children)
            {
                var newEntity = sequenceBindings.GetEntityFromNode(child);
                if (newEntity != null)
                {
                    tracks.Add(newEntity.Ref);
                }
            }

            // With the flag set, the change event raised by this write returns early in
            // OnEntityPropertyChange.
            using (propertyChangeIsTriggeredBySelf.Set())
            {
                CoreEntityCommands.SetProperty(EntityInstance, TRACKS_AND_GROUPS_PROPERTY_NAME, tracks);
                RaiseNodeChange();
            }
        }

        // Called when a track (child entity) is undone or redone
        private void OnEntityPropertyChange(Entity entity, string propertyName, object previousValue)
        {
            // Writes made by this wrapper are ignored, since its children already match them.
            if (propertyChangeIsTriggeredBySelf)
                return;

            // Only the entity's own tracks property triggers a rebuild; the entity argument is not
            // consulted.
            if (propertyName == TRACKS_AND_GROUPS_PROPERTY_NAME)
            {
                SequenceBindings sequenceBindings = SequenceEditorService.Instance.Bindings;

                object tracksObj;
                if (!EntityInstance.TryGetPropertyValue(TRACKS_AND_GROUPS_PROPERTY_NAME, out tracksObj))
                    return;
                
                var tracks = tracksObj as List<EntityReference>;

                if (tracks == null)
                    return;
                // Rebuilds in property order, reusing a current child whose entity reference
                // matches and creating a node otherwise.
                var newChildren = new List<ISequenceNode>(children.Count);

                for (var i = 0; i < tracks.Count; ++i)
                {
                    ISequenceNode node = null;

                    for (var j = 0; j < children.Count; ++j)
                    {
                        var childEntity = sequenceBindings.GetEntityFromNode(children[j]);
                        if (childEntity != null && childEntity.Ref == tracks[i])
                        {
                            node = children[j];
                            // A reused child is taken out of children so the later clear does not
                            // dispose it. A duplicate reference then finds no match and gets a
                            // second node.
                            children.RemoveAt(j);
                            break;
                        }
                    }

                    if (node == null)
                    {
                        var models = ServiceManager.Instance.GetServiceInstance<IDOMService>();
                        var subEntityInstance = models.CurrentScene.FindEntity(tracks[i]);
                        // Example: children [A, B, C] and tracks [refC, refA, refX] reuse C and A,
                        // create X, and leave B to be disposed, giving [C, A, X].
                        node = sequenceBindings.CreateNodeFromEntity(subEntityInstance, this);
                    }

                    if (node != null)
                    {
                        newChildren.Add(node);
                    }
                }

                // Only the children that were not reused remain at this point, so only those are
                // disposed.
                ClearAndDisposeChildren();
                children.AddRange(newChildren.ToArray());

            }
            // Runs for every property change that is not muted or cut short by an early return,
            // including changes to other properties.
            RaiseNodeChange();
        }

        /// <summary>
        /// Disposes every child and then empties the list; an EntityWrapper child disposes its own
        /// children in turn.
        /// </summary>
        private void ClearAndDisposeChildren()
        {
            foreach (var child in children)
            {
                child.Dispose();
            }
            children.Clear();
        }
    }
}
