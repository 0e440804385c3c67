/*
 * Keeps the graph view of the owning GraphBinder in step with scene and editor notifications.
 * Several handlers first check whether the affected entity is the binder's context entity or one
 * of its direct children, and return if it is not. Changes that alter which nodes exist, such as
 * adds, removals, moves and hidden state, trigger a full Rebuild. Renames, frozen flags, extra
 * data, references and errors update the existing entity binders or graph in place. Every handler
 * reaches the graph only through the graphBinder reference.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Editor.EntityGraph;
using RENNOTIX.Tools.EntityModel;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.Apps.Editor.Model.SourceControl;
using RENNOTIX.Apps.Editor.Model.UserOptions;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Editor.Conditions;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.GraphViewCustomization;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Selection;
using RENNOTIX.ToolsBase.Model;
using RENNOTIX.ToolsBase.Model.LiveDebug;
using RENNOTIX.Base.Model;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor
{
    public sealed partial class GraphBinder : StrictDisposable, IElementCustomizationProvider
    {
        #region Scene Event Handlers

        internal sealed partial class SceneEventHandlers
        {
            private void OnEntitiesRemovedFromGraph(IEnumerable<Entity> entities)
            {
                // Rebuilds only when a removed, still-visible entity was the context entity itself
                // or one of its direct children; removals elsewhere leave the current graph alone.
                if (entities.Any(entity => (entity == graphBinder.ContextEntity || entity.Parent == graphBinder.ContextEntity)
                        && graphBinder.domService.IsEntityVisible(entity)))
                {
                    graphBinder.Rebuild();
                }
            }

            private void OnHierarchyChanged(
                EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
            {
                switch (changeType)
                {
                    case EntitySceneData.HierarchyChangeType.Add:
                        // Additions are redrawn only when they land directly under the context
                        // entity.
                        if (newParent == graphBinder.ContextEntity)
                        {
                            graphBinder.Rebuild();
                        }
                        break;
                    case EntitySceneData.HierarchyChangeType.Remove:
                        // Redraw if parent is the current graph context entity
                        if (oldParent == graphBinder.ContextEntity)
                        {
                            // Process entities that have been removed or are about to be removed
                            graphBinder.NotifyEntitiesRemoved(entities);
                            // NotifyEntitiesRemoved runs before Rebuild, so the removed entities
                            // are processed before the graph is rebuilt.
                            graphBinder.Rebuild();
                        }
                        break;
                    case EntitySceneData.HierarchyChangeType.Move:
                        // A move is handled as a removal from the old parent followed by an
                        // addition to the new one, with null passed for the parent each step does
                        // not use; when both parents are the context entity the graph is rebuilt
                        // twice.
                        OnHierarchyChanged(EntitySceneData.HierarchyChangeType.Remove, oldParent, null, entities);
                        OnHierarchyChanged(EntitySceneData.HierarchyChangeType.Add, null, newParent, entities);
                        break;
                }
            }

            private void OnEntityEditorHiddenStateChanged(IEnumerable<Entity> changedEntities)
            {
                // Hidden state changes which nodes exist, so the whole graph is rebuilt rather
                // than patched.
                graphBinder.Rebuild();
            }

            private void OnEntityEditorFrozenStateChanged(IEnumerable<Entity> changedEntities)
            {
                // BeginUpdate and EndUpdate bracket the loop so that the per-node frozen flags are
                // applied as one graph update.
                graphBinder.graphControl.BeginUpdate();
                // Only entities currently in view are touched; frozen changes on other entities
                // are ignored.
                foreach (var entity in changedEntities.Where(graphBinder.IsEntityInView))
                {
                    var binder = graphBinder.GetBinderFromEntity(entity);
                    binder.Element.IsFrozen = entity.IsFrozen;
                }
                graphBinder.graphControl.EndUpdate();
            }

            private void OnEntityRenamed(Entity entity, string name, string oldName)
            {
                EntityBinder binder = graphBinder.GetBinderFromEntity(entity);
                if (binder != null)
                {
                    binder.EntityRenamed(name);
                }

                // The path bar is refreshed whether or not the entity has a node in the graph.
                graphPath.UpdatePath();
            }

            private void OnEntityInterfaceChanged(Entity changedEntity)
            {
                if ((changedEntity != graphBinder.ContextEntity) &&
                    (changedEntity.Parent != graphBinder.ContextEntity))
                {
                    return;
                }

                EntityBinder binder = graphBinder.GetBinderFromEntity(changedEntity);
                if (binder == null)
                {
                    return;
                }

                // An interface change refreshes the graph from the context entity as a whole, not
                // only the changed binder.
                graphBinder.UpdateFromContextEntity();
            }

            private void OnErrorListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
            {
                switch (e.ListChangedType)
                {
                    case System.ComponentModel.ListChangedType.ItemAdded:
                        // NewIndex locates the added message in the ErrorManager list, which is
                        // enumerated to reach it; deletions and other change types are passed on
                        // without a message.
                        graphBinder.OnErrorMsgAdded(((IEnumerable<ErrorMessage>)ErrorManager.Instance.List).ElementAt(e.NewIndex));
                        break;
                    case System.ComponentModel.ListChangedType.ItemDeleted:
                        graphBinder.OnErrorMsgRemoved();
                        break;
                    default:
                        graphBinder.OnErrorMsgChanged();
                        break;
                }
            }

            private void OnEntityReferenceChanged(Entity entity, string propertyName, object previousValue)
            {
                // Get the differences between previous reference value and current reference value
                IEnumerable<EntityReference> removedRefs = GetReferenceValueAsList(previousValue).Where(graphBinder.IsTargetInView);
                object currentValue;
                entity.EntityData.TryGetPropertyValue(propertyName, out currentValue);
                var currentRefs = GetReferenceValueAsList(currentValue);
                IEnumerable<EntityReference> addedRefs = currentRefs.Where(graphBinder.IsTargetInView);

                // Nothing is done when the entity is out of view and neither the previous nor the
                // current value points at an in-view target.
                if (!graphBinder.IsEntityInView(entity) && !removedRefs.Any() && !addedRefs.Any())
                {
                    return;
                }

                // Remove and add nodes based on the value's differences
                DiffList<EntityReference> refDiffs = DiffListUtil.CompareLists(addedRefs, removedRefs);
                foreach (var removed in refDiffs.Removed)
                {
                    graphBinder.RemoveEntityReference(entity, propertyName, removed);
                }
                foreach (var added in refDiffs.Added)
                {
                    graphBinder.AddEntityReference(entity, propertyName, added);
                }

                // If this is an entity reference array, update the indices of the remaining nodes because they may have changed.
                if (IsRefArrayProperty(entity, propertyName))
                {
                    // Positions in the array may shift after an insert or removal, so indices are
                    // refreshed from the full current list, not only the in-view references.
                    graphBinder.UpdateReferenceIndices(entity, propertyName, currentRefs);
                }

                EntityBinder binder = graphBinder.GetBinderFromEntity(entity);
                if (binder != null)
                {
                    // The pin color for this property is recomputed once its links have changed.
                    binder.UpdateReferencePinColor(propertyName);
                }
            }

            private void OnEntityExtraDataChanged(Entity entity, string key)
            {
                // Extra data is applied only for the context entity and its direct children, and
                // only when a binder exists for the entity.
                if (entity != graphBinder.ContextEntity && entity.Parent != graphBinder.ContextEntity)
                {
                    return;
                }

                EntityBinder binder = graphBinder.GetBinderFromEntity(entity);
                if (binder == null)
                {
                    return;
                }

                binder.UpdateFromExtraData(key);
            }
            /// <summary>
            /// Both parameters default to null so the handler can be subscribed to a
            /// collection-changed event and also be called directly.
            /// </summary>
            private void OnSceneIssuesChanged(object sender = null, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs = null)
            {
                graphBinder.UpdateSceneIssues();
            }
        }
        #endregion
    }
}
