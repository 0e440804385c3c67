/*
 * Cuts the links between a set of entities and the rest of the scene, and can restore them. Before
 * anything changes, the public constructor snapshots five kinds of link: entity exposings, exposed
 * interfaces, property aliases, entity references and pin connections. It then computes the files
 * of all entities holding them. Execute clears or restores those links from the snapshot and
 * returns a new instance with the flag inverted and the same snapshot. Disconnect and Undisconnect
 * handle entity references only when clearEntityReferencesWithCPS is false; otherwise
 * ClearEntityReferences clears them on request and nothing here restores them.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Apps.Editor.Model.SourceControl;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.EntityCommands
{
    /// <summary>
    /// Command that disconnects a single or several entities from the rest of the system.
    /// </summary>
    internal sealed class DisconnectEntitiesCommand : Command, IEntityFileCommand
    {
        /// <summary>
        /// False is the disconnect direction: undisconnect false means Execute disconnects.
        /// </summary>
        private const bool DISCONNECT = false;
        /// <summary>
        /// Passed unchanged to every reverse instance, so all of them treat entity references the
        /// same way.
        /// </summary>
        private readonly bool clearEntityReferencesWithCPS;
        private readonly bool undisconnect;
        private readonly ICollection<Entity> entities;
        private readonly Scene scene;
        private readonly IEnumerable<EntityFile> entityFilesToBeTouched;
        private readonly Dictionary<EntityData, List<KeyValuePair<EntityReference, IEnumerable<string>>>> entityExposingsFromDisconnectedEntities;
        private readonly List<InterfaceRemovalList> interfacesExposedFromDisconnectedEntities;
        private readonly MultiMap<Entity, EntityReferenceCommandHelpers.PropertyAliasDescription> propertyAliasesToDisconnectedEntities;
        private readonly IEnumerable<EntityReferenceInfo> entityReferencesToFromDisconnectedEntities;
        private readonly List<KeyValuePair<Entity, IEnumerable<PinConnection>>> pinConnectionsToFromDisconnectedEntitiesByParent;

        /// <summary>
        /// recursive widens only the entity-reference query to every entity in each subtree; the
        /// other four queries see just the given entities, and clearEntityReferencesFrom goes to
        /// the reference query alone.
        /// </summary>
        public DisconnectEntitiesCommand(string commandName, Scene scene, ICollection<Entity> entities, bool recursive, bool clearEntityReferencesFrom, bool clearEntityReferencesWithCPS)
            : this(
                commandName, DISCONNECT, clearEntityReferencesWithCPS, scene, new EntityFile[0], entities,
                EntityReferenceCommandHelpers.GetAllEntityExposingsToEntityByParent(entities),
                EntityReferenceCommandHelpers.GetAllExposedInterfacesFrom(scene, entities),
                EntityReferenceCommandHelpers.GetPropertyAliasesTo(entities),
                EntityReferenceCommandHelpers.GetAllEntityReferencesToFromSceneWithID(scene, recursive ? entities.SelectMany(entity => entity.AllEntitiesRecursive).ToList() : entities, clearEntityReferencesFrom),
                EntityReferenceCommandHelpers.GetPinConnectionsToFromEntitiesByParent(entities))
        {
            // Assigned after the chained constructor has filled every snapshot field that
            // GetEntitiesToBeTouched reads.
            this.entityFilesToBeTouched = CommandPreparationHelper.GetEntityFilesToBeTouched(GetEntitiesToBeTouched());
        }

        public IEnumerable<EntityFile> GetEntityFilesToBeTouched()
        {
            return this.entityFilesToBeTouched;
        }

        /// <summary>
        /// Does nothing unless the command was built with clearEntityReferencesWithCPS true, the
        /// case in which Disconnect leaves references untouched.
        /// </summary>
        public void ClearEntityReferences()
        {
            if (!this.clearEntityReferencesWithCPS)
            {
                return;
            }

            // Passes true where Disconnect passes false to the same helper.
            EntityReferenceCommandHelpers.ClearEntityReferences(this.entityReferencesToFromDisconnectedEntities, true);
        }

        public override Command Execute()
        {
            return this.undisconnect ? this.Undisconnect() : this.Disconnect();
        }

        private DisconnectEntitiesCommand(string commandName, bool undisconnect, bool clearEntityReferencesWithCPS, Scene scene, IEnumerable<EntityFile> entityFilesToBeTouched, ICollection<Entity> entities, Dictionary<EntityData, List<KeyValuePair<EntityReference, IEnumerable<string>>>> entityExposingsFromDisconnectedEntities, List<InterfaceRemovalList> interfacesExposedFromDisconnectedEntities, MultiMap<Entity, EntityReferenceCommandHelpers.PropertyAliasDescription> propertyAliasesToDisconnectedEntities, IEnumerable<EntityReferenceInfo> entityReferencesToFromDisconnectedEntities, List<KeyValuePair<Entity, IEnumerable<PinConnection>>> pinConnectionsToFromDisconnectedEntitiesByParent)
            : base(commandName)
        {
            this.undisconnect = undisconnect;
            this.clearEntityReferencesWithCPS = clearEntityReferencesWithCPS;
            this.entities = entities;
            this.scene = scene;
            this.entityFilesToBeTouched = entityFilesToBeTouched;
            this.entityExposingsFromDisconnectedEntities = entityExposingsFromDisconnectedEntities;
            this.interfacesExposedFromDisconnectedEntities = interfacesExposedFromDisconnectedEntities;
            this.propertyAliasesToDisconnectedEntities = propertyAliasesToDisconnectedEntities;
            this.entityReferencesToFromDisconnectedEntities = entityReferencesToFromDisconnectedEntities;
            this.pinConnectionsToFromDisconnectedEntitiesByParent = pinConnectionsToFromDisconnectedEntitiesByParent;
        }

        /// <summary>
        /// Gets which entities that will be touched (removed or inserted) by executing this command
        /// in CONNECTED state.
        /// </summary>
        private IEnumerable<Entity> GetEntitiesToBeTouched()
        {
            // A set, so an entity that holds several kinds of link is listed once.
            HashSet<Entity> result = new HashSet<Entity>();
            LogEntitySet("Disconnection impact report", new Entity[0]);

            // Get all entities we expose interfaces to.
            var interfaceEntities = this.interfacesExposedFromDisconnectedEntities.Select(list => list.ParentEntity);
            result.AddRange(interfaceEntities);
            LogEntitySet("Entities to which interfaces are exposed", interfaceEntities);

            // Get all entities we expose entities to.
            var entityIDExposedEntities = Entity.GetProxy(this.entityExposingsFromDisconnectedEntities.Keys);
            result.AddRange(entityIDExposedEntities);
            LogEntitySet("Entities to which entities are exposed", entityIDExposedEntities);

            // Get all entities holding property aliases pointing to these entities.
            var propertyAliases = this.propertyAliasesToDisconnectedEntities.Keys;
            result.AddRange(propertyAliases);
            LogEntitySet("Entities to which properties are exposed", propertyAliases);

            // Get all entities with references to the disconnected entities.
            var referencedEntities = this.entityReferencesToFromDisconnectedEntities.Select(entityReferenceInfo => entityReferenceInfo.FromEntity);
            result.AddRange(referencedEntities);
            LogEntitySet("Entities with references to (or from) the disconnected entities", referencedEntities);

            // Get all entities with pins connections to the disconnected entities.
            var pinConnections = this.pinConnectionsToFromDisconnectedEntitiesByParent.Select(entry => entry.Key);
            result.AddRange(pinConnections);
            LogEntitySet("Entities storing pin connections to or from the disconnected entities", referencedEntities);

            return result;
        }

        private static void LogEntitySet(string label, IEnumerable<Entity> entities)
        {
        }

        private DisconnectEntitiesCommand GetReverseCommand()
        {
                // Carries the snapshot and file list over unchanged, so no link data is recomputed
                // between executions.
                return new DisconnectEntitiesCommand(
                    base.CommandName, !this.undisconnect, this.clearEntityReferencesWithCPS, this.scene, this.entityFilesToBeTouched, this.entities,
                    this.entityExposingsFromDisconnectedEntities, this.interfacesExposedFromDisconnectedEntities,
                    this.propertyAliasesToDisconnectedEntities,
                    this.entityReferencesToFromDisconnectedEntities,
                    this.pinConnectionsToFromDisconnectedEntitiesByParent);
        }

        private Command Disconnect()
        {
            // Clears exposings, aliases, interfaces and pins in that order, then references last,
            // and only when this command handles them.
            EntityReferenceCommandHelpers.ClearEntityExposings(this.entityExposingsFromDisconnectedEntities);
            EntityReferenceCommandHelpers.ClearPropertyAliases(this.propertyAliasesToDisconnectedEntities);
            EntityReferenceCommandHelpers.ClearExposedInterfaces(this.interfacesExposedFromDisconnectedEntities);
            EntityReferenceCommandHelpers.ClearPinConnections(this.pinConnectionsToFromDisconnectedEntitiesByParent);
            if (!this.clearEntityReferencesWithCPS)
            {
                // false here, versus true in ClearEntityReferences, is the only difference between
                // the two clearing calls.
                EntityReferenceCommandHelpers.ClearEntityReferences(this.entityReferencesToFromDisconnectedEntities, false);
            }

            return this.GetReverseCommand();
        }

        private Command Undisconnect()
        {
            // Restores in a different order from Disconnect: pins first, then aliases, interfaces
            // and exposings, with references last under the same flag check.
            EntityReferenceCommandHelpers.RestorePinConnections(this.pinConnectionsToFromDisconnectedEntitiesByParent);
            EntityReferenceCommandHelpers.RestorePropertyAliases(this.propertyAliasesToDisconnectedEntities);
            EntityReferenceCommandHelpers.RestoreExposedInterfaces(this.interfacesExposedFromDisconnectedEntities);
            EntityReferenceCommandHelpers.RestoreEntityExposings(this.entityExposingsFromDisconnectedEntities);
            if (!this.clearEntityReferencesWithCPS)
            {
                EntityReferenceCommandHelpers.RestoreEntityReferences(this.entityReferencesToFromDisconnectedEntities, false);
            }

            return this.GetReverseCommand();
        }
    }
}
