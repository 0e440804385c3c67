/*
 * Removes the given entities and everything under them from the editor selection, and moves the
 * scene's context entity off them when needed. The reverse reselects and restores the previous
 * context. The first deselection records restore data from the selection manager, and every
 * reverse instance receives that same data while swapping the context entity back and forth. The
 * public constructor computes the replacement context entity once, at construction time.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Apps.Editor.Model.SourceControl;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Selection;

namespace RENNOTIX.Editor.EntityCommands
{
    internal sealed class DeselectEntitiesCommand : Command
    {
        private const bool DESELECT = false;
        private readonly bool undeselect;
        private readonly ICollection<Entity> entities;
        /// <summary>
        /// Not readonly: null until the first Deselect fills it, then handed to each reverse
        /// command so Undeselect and later Deselects reuse it.
        /// </summary>
        private SelectionManager.SelectionRestoreData<Entity> selectionRestoreData;
        private readonly Entity newContextEntity;
        private readonly Scene scene;

        public DeselectEntitiesCommand(string commandName, Scene scene, ICollection<Entity> entities)
            : this(commandName, DESELECT, scene, entities, null, GetNewContextEntity(scene, entities))
        {
        }
        
        public override Command Execute()
        {
            return this.undeselect ? this.Undeselect() : this.Deselect();
        }

        private DeselectEntitiesCommand(string commandName, bool undeselect, Scene scene, ICollection<Entity> entities, SelectionManager.SelectionRestoreData<Entity> selectionRestoreData, Entity newContextEntity)
            : base(commandName)
        {
            this.undeselect = undeselect;
            this.entities = entities;
            this.selectionRestoreData = selectionRestoreData;
            this.newContextEntity = newContextEntity;
            this.scene = scene;
        }

        /// <summary>
        /// The argument is the context entity that was current before this execution, so the
        /// reverse command switches back to it.
        /// </summary>
        private DeselectEntitiesCommand GetReverseCommand(Entity newNewContextEntity)
        {
                return new DeselectEntitiesCommand(
                    base.CommandName, !this.undeselect, this.scene, this.entities, this.selectionRestoreData,
                    newNewContextEntity);
        }

        /// <summary>
        /// Example: if the current context is one of the given entities or lies under one of them,
        /// the scene itself becomes the new context; otherwise the current context is kept.
        /// </summary>
        private static Entity GetNewContextEntity(Scene scene, IEnumerable<Entity> entitiesToBeDeleted)
        {
            foreach (Entity deletedEntity in entitiesToBeDeleted)
            {
                if (scene.ContextEntity.IsSelfOrDescendantOf(deletedEntity))
                {
                    return scene;
                }
            }

            return scene.ContextEntity;
        }

        private Command Deselect()
        {
            if (this.selectionRestoreData != null)
            {
                this.selectionRestoreData.Deselect();
            }
            else
            {
                // A selected entity is removed if it or any of its ancestors is in this set.
                var deletedEntities = new HashSet<Entity>(this.entities);
                this.selectionRestoreData =
                    SelectionManager.Instance.RemoveWhere<Entity>(
                        entity => entity.AncestorsAndSelf.Any(deletedEntities.Contains));
            }

            // Captured before overwriting so the reverse command can restore it.
            Entity current = this.scene.ContextEntity;
            this.scene.ContextEntity = this.newContextEntity;
            return this.GetReverseCommand(current);
        }

        private Command Undeselect()
        {
            // Relies on selectionRestoreData set by an earlier Deselect; the public constructor
            // always starts in the deselect state.
            this.selectionRestoreData.Select();

            Entity current = this.scene.ContextEntity;
            this.scene.ContextEntity = this.newContextEntity;
            return this.GetReverseCommand(current);
        }

        private static void LogEntitySet(string label, IEnumerable<Entity> entities)
        {
        }
    }
}
