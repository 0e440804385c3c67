/*
 * Creates one entity of a given type under a parent and returns a command that removes it again.
 * The constructor fixes the target brick, which defaults to the parent scene's active brick, and
 * stores the type, name, optional property values and graph flag. Execute loads the type and
 * builds the entity. It then applies the properties, attaches the entity to the parent in that
 * brick and announces it to the scene. Finally it returns a combined command that deselects and
 * then deletes the new entity.
 */
using System.Collections.Generic;
using RENNOTIX.Apps.Editor.Model.SourceControl;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Editor.EntityCommands
{
    /// <summary>
    /// Command that creates an entity.
    /// </summary>
    internal sealed class CreateEntityCommand : Command
    {
        /// <summary>
        /// Null until Execute runs; each Execute builds a fresh entity and overwrites this value.
        /// </summary>
        public Entity CreatedEntity { get; private set; }

        private readonly BrickFile brick;

        private readonly Entity parent;

        private readonly ResourceID typeResource;

        private readonly string entityName;

        private readonly Dictionary<string, object> properties;

        private readonly bool exposeInGraph;

        /// <summary>
        /// Passes null for properties, so Execute skips the property loop.
        /// </summary>
        public CreateEntityCommand(
            string commandName,
            Entity parent,
            ResourceID typeResource,
            string entityName,
            bool exposeInGraph,
            BrickFile brickFile=null)
            : this(commandName, parent, typeResource, entityName, null, exposeInGraph, brickFile)
        {
        }

        public CreateEntityCommand(
            string commandName,
            Entity parent,
            ResourceID typeResource,
            string entityName,
            Dictionary<string, object> properties,
            bool exposeInGraph,
            BrickFile brick=null)
            : base(commandName)
        {
            // Resolved once here, so a later change of the scene's active brick does not change
            // where Execute adds the entity.
            this.brick = brick ?? parent.Scene.ActiveBrick;

            this.parent = parent;
            this.typeResource = typeResource;
            this.entityName = entityName;
            this.properties = properties;
            this.exposeInGraph = exposeInGraph;
        }

        public override Command Execute()
        {
            var scene = this.parent.Scene;
            var resourceIDs = new Set<ResourceID> { this.typeResource };
            var types = EntityTypeManager.Instance.LoadEntityTypes(resourceIDs);
            // If the loader returns no entry for the resource, type keeps its default value and is
            // still passed to CreateEntity.
            types.TryGetValue(this.typeResource, out var type);
            this.CreatedEntity = Entity.CreateEntity(this.typeResource, type, this.entityName);
            this.CreatedEntity.MustShowInGraph = this.exposeInGraph;
            // Properties are set before the entity is attached, in dictionary enumeration order.
            if (this.properties != null)
            {
                foreach (var keyValuePair in this.properties)
                {
                    this.CreatedEntity.SetPropertyValue(keyValuePair.Key, keyValuePair.Value);
                }
            }

            this.parent.AddChild(this.CreatedEntity, this.brick);

            // Raised only after AddChild, so listeners see the entity already placed in the
            // hierarchy.
            scene.RaiseEntitiesCreated(new[] { this.CreatedEntity });
            {
                // The returned command holds the deselect first and the delete second, in the
                // order they are passed to the combined command.
                var deselect = new DeselectEntitiesCommand(base.CommandName, this.CreatedEntity.Scene, new[] { this.CreatedEntity });

                var deleteCreatedEntity = new DeleteEntitiesCommand(base.CommandName, this.CreatedEntity.Scene, new[] { this.CreatedEntity });
                return new CombinedEntityFileCommand(
                    "Delete entities",
                    "Create entities",
                    deselect,
                    deleteCreatedEntity);

            }
        }
    }
}
