/*
 * Removes a set of entities from their parents and puts them back, flipping between the two
 * states. The public constructor captures a map from each parent to the children being removed and
 * a lookup of storage-manager root entities per file. It then computes the files whose entities a
 * delete will touch. Execute clears or restores children from that captured data and returns a new
 * instance with the flag inverted, so repeated execution alternates delete and undelete over the
 * same snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Apps.Editor.Model.SourceControl;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.EntityCommands
{
    internal sealed class DeleteEntitiesCommand : Command, IEntityFileCommand
    {
        /// <summary>
        /// False is the delete state: undelete false means Execute deletes, true means it restores.
        /// </summary>
        private const bool DELETE = false;
        private readonly bool undelete;
        private readonly ICollection<Entity> entities;
        private readonly Scene scene;
        private readonly IEnumerable<EntityFile> entityFilesToBeTouched;
        private readonly ILookup<EntityFile, Entity> storageManagerRootEntitiesLookup;
        private readonly Dictionary<Entity, List<Entity>> parentToDeletedChildMap;

        public DeleteEntitiesCommand(string commandName, Scene scene, ICollection<Entity> entities)
            : this(commandName, DELETE, scene, new EntityFile[0], entities, EntityReferenceCommandHelpers.GetParentToChildMap(entities), Entity.GetStorageManagerRootEntitiesLookup(entities))
        {
            // Runs after the chained constructor has stored parentToDeletedChildMap, which
            // GetEntitiesToBeTouched reads; the empty array passed there is replaced by this
            // assignment.
            this.entityFilesToBeTouched = CommandPreparationHelper.GetEntityFilesToBeTouched(this.GetEntitiesToBeTouched());
        }

        public override Command Execute()
        {
            return this.undelete ? this.Undelete() : this.Delete();
        }

        public IEnumerable<EntityFile> GetEntityFilesToBeTouched()
        {
            return this.entityFilesToBeTouched;
        }

        private DeleteEntitiesCommand(string commandName, bool undelete, Scene scene, IEnumerable<EntityFile> entityFilesToBeTouched, ICollection<Entity> entities, Dictionary<Entity, List<Entity>> parentToDeletedChildMap, ILookup<EntityFile, Entity> storageManagerRootEntitiesLookup)
            : base(commandName)
        {
            this.undelete = undelete;
            this.entities = entities;
            this.scene = scene;
            this.entityFilesToBeTouched = entityFilesToBeTouched;
            this.parentToDeletedChildMap = parentToDeletedChildMap;
            this.storageManagerRootEntitiesLookup = storageManagerRootEntitiesLookup;
        }

        /// <summary>
        /// Shares every captured collection with the new instance, so the parent-to-child map built
        /// at construction is never recomputed after the scene changes.
        /// </summary>
        private DeleteEntitiesCommand GetReverseCommand()
        {
            return new DeleteEntitiesCommand(
                    base.CommandName, !this.undelete, this.scene, this.entityFilesToBeTouched, this.entities,
                    this.parentToDeletedChildMap, this.storageManagerRootEntitiesLookup);
        }

        private Command Delete()
        {
            EntityReferenceCommandHelpers.ClearChildren(this.parentToDeletedChildMap);
            return GetReverseCommand();
        }

        private Command Undelete()
        {
            // Only the restore path takes the storage-root lookup; Delete works from the parent
            // map alone.
            EntityReferenceCommandHelpers.RestoreChildren(this.parentToDeletedChildMap, storageManagerRootEntitiesLookup);
            return GetReverseCommand();
        }

        /// <summary>
        /// Gets which entities that will be touched (removed or inserted) by executing this command
        /// in DELETE state.
        /// </summary>
        private IEnumerable<Entity> GetEntitiesToBeTouched()
        {
            // A set, so an entity reached through more than one mapped child is counted once; each
            // child contributes its whole AllEntitiesRecursive collection.
            HashSet<Entity> result = new HashSet<Entity>();
            foreach (List<Entity> children in this.parentToDeletedChildMap.Values)
            {
                result.AddRange(children.SelectMany(child => child.AllEntitiesRecursive));
            }
            return result;
        }
    }
}
