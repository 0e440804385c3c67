/*
 * Defines serializable records that keep enough of a copied set of entities to rebuild their state
 * on paste or duplicate. They cover pin connections, single and list entity references, world
 * transforms and a map of entity IDs. The records hold entity IDs and names rather than entity
 * objects. EntityCopyExtraData bundles them in collections created with each instance and exposed
 * only through getters, so callers fill the collections in place.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.EntityCommands
{
    /// <summary>
    /// Primitive struct holding information about a connection that should be recreated.
    /// </summary>
    [Serializable]
    [G2Type("CopyDataPinConnection")]
    public struct CopyDataPinConnection
    {
        /// <summary>
        /// Copied field by field from a PinConnection whose endpoints are already EntityIDs; the
        /// struct keeps no link to the connection itself.
        /// </summary>
        public readonly EntityID fromEntityID;
        public readonly EntityID toEntityID;
        public readonly string fromPinName;
        public readonly string toPinName;

        public CopyDataPinConnection(PinConnection connection)
        {
            this.fromEntityID = connection.FromEntity;
            this.toEntityID = connection.ToEntity;
            this.fromPinName = connection.FromPinName;
            this.toPinName = connection.ToPinName;
        }
    }

    /// <summary>
    /// Struct containing information about a reference with a single value.
    /// </summary>
    [Serializable]
    [G2Type("CopyDataEntityReference")]
    public struct CopyDataEntityReference
    {
        public readonly EntityID fromEntityID;
        /// <summary>
        /// Stored as given, next to the ID of the entity and the name of the property that held it.
        /// </summary>
        public readonly EntityReference reference;
        public readonly string propertyName;

        public CopyDataEntityReference(Entity fromEntity, string propertyName, EntityReference reference)
        {
            this.fromEntityID = fromEntity.ID;
            this.propertyName = propertyName;
            this.reference = reference;
        }
    }

    /// <summary>
    /// Struct containing information about a reference with list value.
    /// </summary>
    [Serializable]
    [G2Type("CopyDataEntityReferenceList")]
    public struct CopyDataEntityReferenceList
    {
        public readonly EntityID fromEntityID;
        /// <summary>
        /// The list is stored by reference, not copied, so later changes to the caller's list show
        /// up here.
        /// </summary>
        public readonly List<EntityReference> referenceList;
        public readonly string propertyName;

        public CopyDataEntityReferenceList(Entity fromEntity, string propertyName, List<EntityReference> referenceList)
        {
            this.fromEntityID = fromEntity.ID;
            this.propertyName = propertyName;
            this.referenceList = referenceList;
        }
    }

    /// <summary>
    /// Helper class used to modify the pasted/duplicated entities to restore the state
    /// the entities had when they were copied.
    /// </summary>
    [Serializable]
    [G2Type("EntityCopyExtraData")]
    public class EntityCopyExtraData
    {
        /// <summary>
        /// Read-only properties over mutable collections: the collection cannot be replaced, but
        /// entries can be added or removed.
        /// </summary>
        public Dictionary<EntityID, Matrix43> ObjectToWorldTransforms { get { return this.objectToWorldTransforms; } }

        public List<CopyDataPinConnection> ExternalPinConnections { get { return this.externalPinConnections; } }

        public List<CopyDataEntityReference> EntityReferences { get { return this.entityReferences; } }

        public List<CopyDataEntityReferenceList> EntityReferenceLists { get { return this.entityReferenceLists; } }

        /// <summary>
        /// Keys and values are both EntityIDs.
        /// </summary>
        public Dictionary<EntityID, EntityID> ParentEntityIDs { get { return this.parentEntityIDs; } }

        /// <summary>
        /// Initialized along with the object, so a newly constructed instance never returns null
        /// from these getters.
        /// </summary>
        private readonly Dictionary<EntityID, Matrix43> objectToWorldTransforms = new Dictionary<EntityID, Matrix43>();
        private readonly List<CopyDataPinConnection> externalPinConnections = new List<CopyDataPinConnection>();
        private readonly List<CopyDataEntityReference> entityReferences = new List<CopyDataEntityReference>();
        private readonly List<CopyDataEntityReferenceList> entityReferenceLists = new List<CopyDataEntityReferenceList>();
        private readonly Dictionary<EntityID, EntityID> parentEntityIDs = new Dictionary<EntityID, EntityID>();
    }
}
