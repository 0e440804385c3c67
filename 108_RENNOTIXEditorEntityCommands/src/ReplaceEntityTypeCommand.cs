using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Apps.Editor.Model.SourceControl;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Editor.EntityCommands
{
    /// <summary>
    /// This command changes the type of the entity and deletes connection, pin connections, property aliases, exposed entities and exposings (if required). It then adds in the default values.
    /// </summary>
    internal sealed class ReplaceEntityTypeCommand : Command, IEntityFileCommand
    {
        /// <summary>
        /// The entity being modified.
        /// </summary>
        private readonly Entity entity;

        private readonly DeselectEntitiesCommand deselectCommand;
        private readonly DisconnectEntitiesCommand disconnectCommand;
        private readonly DeleteEntitiesCommand deleteCommand;
        private readonly ResourceID newTypeID;
        private readonly ResourceID oldTypeID;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandName">Unique ID for the command.</param>
        /// <param name="entity">The entity being modified.</param>
        /// <param name="newTypeID">The new type of the entity.</param>
        public ReplaceEntityTypeCommand(string commandName, Entity entity, ResourceID newTypeID)
            : base(commandName)
        {
            this.entity = entity;
            this.newTypeID = newTypeID;
            // The current type is recorded at construction, so the inverse returns to the type the
            // entity had then.
            this.oldTypeID = entity.TypeResource;

            // The helper commands take an empty name because they are only executed internally and
            // never returned.
            deselectCommand = new DeselectEntitiesCommand("", entity.Scene, new Entity[] { entity });
            disconnectCommand = new DisconnectEntitiesCommand("", entity.Scene, new Entity[] { entity }, true, false, false);
            deleteCommand = new DeleteEntitiesCommand("", entity.Scene, new Entity[] { entity });
        }

        /// <summary>
        /// Replace the type of the entity and perform all the necessary corrections.
        /// </summary>
        /// <returns>The inverse command.</returns>
        public override Command Execute()
        {
            // The entity is deselected, disconnected and deleted before its type changes, and each
            // reverse is kept.
            Command deselectReverse = deselectCommand.Execute();
            Command disconnectReverse = disconnectCommand.Execute();
            Command deleteReverse = deleteCommand.Execute();

            entity.TypeResource = newTypeID;

            Set<ResourceID> typeIDs = new Set<ResourceID>();
            typeIDs.Add(this.newTypeID);
            // The new type is loaded through the entity type manager before it is applied to the
            // entity.
            Dictionary<ResourceID, EntityType> newEntityTypes = Singleton<EntityTypeManager>.Instance.LoadEntityTypes(typeIDs);

            entity.SetEntityType(newEntityTypes[this.newTypeID]);

            // The reverses run in the opposite order to the steps, so the entity is restored first
            // and then reconnected and reselected.
            deleteReverse.Execute();
            disconnectReverse.Execute();
            deselectReverse.Execute();

            return new ReplaceEntityTypeCommand(CommandName, entity, oldTypeID);
        }

        /// <summary>
        /// Enumerate the bierarchy files with the EntityData guid attribute that might be touched by this command.
        /// </summary>
        /// <returns/>
        public IEnumerable<EntityFile> GetEntityFilesToBeTouched()
        {
            IEnumerable<EntityFile> disconnect = disconnectCommand.GetEntityFilesToBeTouched();

            // Only the disconnect and delete helpers report files; deselection is not expected to
            // touch any.
            return disconnect.Concat<EntityFile>(deleteCommand.GetEntityFilesToBeTouched());
        }
    }
}
