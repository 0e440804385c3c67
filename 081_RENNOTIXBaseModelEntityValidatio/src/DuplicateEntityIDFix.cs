using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityValidation
{
    /// <summary>
    /// Subclass of <see cref="IInteractiveFix"/> that resolves duplicate entity IDs using data saved from the rule engine.
    /// </summary>
    public sealed class DuplicateEntityIDFix : IInteractiveFix
    {
        /// <summary>
        /// Maps each shared ID to every entity that carries it. The rule only builds it with keys
        /// that have two or more entities.
        /// </summary>
        private readonly MultiMap<EntityID, EntityData> duplicateEntityIDs;
        /// <summary>
        /// Filled from outside through EntityIDOwners. For each duplicated ID, exactly one entity
        /// in its list must be present here before Apply can succeed.
        /// </summary>
        private readonly HashSet<EntityData> entityIDOwners = new HashSet<EntityData>();
        
        internal DuplicateEntityIDFix(MultiMap<EntityID, EntityData> duplicateEntityIDs)
        {
            this.duplicateEntityIDs = duplicateEntityIDs;
        }

        /// <inheritdoc/>
        public bool Apply(IEntityCommands entityCommands, IErrorMessageContext context)
        {
            // Each ID is handled on its own. The owner for one ID has no effect on the entities of
            // another ID.
            foreach (EntityID entityID in duplicateEntityIDs.Keys)
            {
                // If no entity or several entities in this list are marked as owner, Single
                // throws. Callers should check IsConfigured first.
                List<EntityData> entries = duplicateEntityIDs[entityID];
                // Get the object selected to be the owner, so other objects can be changed.
                EntityData ownerEntity = entries.Single(entityIDOwners.Contains);

                // Everything except the owner gets a fresh ID. With three entities sharing ID 7,
                // two are renamed and one keeps 7.
                List<EntityData> entitiesToRename = entries.Except(new[] { ownerEntity }).ToList();
                foreach (EntityData entity in entitiesToRename)
                {
                    // For duplicates, a new unique id is generated, replacing the duplicate.
                    entityCommands.SetEntityIDAndRemoveLocalReferences(entity, EntityData.GetUniqueEntityID());
                }

                // The input entity keeps the original entity ID, while all others are assigned a new one, as emplemented above.
                entityCommands.SetEntityIDAndRemoveLocalReferences(ownerEntity, entityID);
            }

            return true;
        }

        /// <inheritdoc/>
        public bool IsConfigured
        {
            get
            {
                // True only when every duplicated ID has exactly one selected owner. That is the
                // precondition for Apply.
                return duplicateEntityIDs.Keys.All(HasSingleOwner);
            }
        }
        /// <summary>
        /// The duplicate Entity IDs as a <see cref="MultiMap{EntityID,EntityData}"/>
        /// </summary>
        public MultiMap<EntityID, EntityData> DuplicateEntityIDs
        {
            get
            {
                return duplicateEntityIDs;
            }
        }
        /// <summary>
        /// <see cref="HashSet{EntityData}"/> that contains the Entity IDs that have been assigned owners.
        /// </summary>
        public HashSet<EntityData> EntityIDOwners
        {
            get
            {
                return entityIDOwners;
            }
        }

        private bool HasSingleOwner(EntityID entityID)
        {
            List<EntityData> duplicateEntity = duplicateEntityIDs[entityID];

            // Zero owners or two or more owners both count as not configured.
            return duplicateEntity.Where(entityIDOwners.Contains).IsSingle();
        }
    }
}
