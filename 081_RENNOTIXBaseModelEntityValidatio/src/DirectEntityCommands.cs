using System.Linq;

using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Base.Model.EntityValidation
{
    /// <summary>
    /// <see cref="IEntityCommands"/> implementation to execute operations directly on an <see cref="EntityData"/> object.
    /// </summary>
    public sealed class DirectEntityCommands : IEntityCommands
    {
        #region Public Methods

        /// <summary>
        /// Sets the EntityID of EntityData targetEntity to the new ID.
        /// If any references exist to the old id, they are removed.
        /// If the target entity has an Exposed Entity, the ExposedEntityInfos entry is removed
        /// as well as all local references, exposings, aliases, and interfaces.
        /// </summary>
        /// <param name="targetEntity">The target entity whose ID should be set.</param>
        /// <param name="newEntityID">The newEntityId to set.</param>
        public void SetEntityIDAndRemoveLocalReferences(EntityData targetEntity, EntityID newEntityID)
        {
            // The old ID is captured before reassignment because every cleanup step below matches
            // references against the old value, not the new one.
            EntityID oldEntityID = targetEntity.ID;
            targetEntity.ID = newEntityID;

            // Delete all pin connections
            foreach (EntityData parent in new[] { targetEntity, targetEntity.Parent })
            {
                // A root entity has no parent, so the second element of the array can be null.
                if (parent != null)
                {
                    // A connection is dropped if either end refers to the old ID.
                    parent.PinConnections.RemoveAll(pinConnection => pinConnection.FromEntity == oldEntityID || pinConnection.ToEntity == oldEntityID);
                }
            }

            // Remove exposed entites
            EntityData parentEntity = targetEntity.Parent;
            if (parentEntity == null)
            {
                return;
            }

            // The collection is copied with ToList because entries are removed from it inside the
            // loop.
            foreach (ExposedEntityInfo exposedEntityInfo in parentEntity.ExposedEntityInfos.ToList())
            {
                string exposedEntityName = exposedEntityInfo.Name;
                EntityReference exposedEntity = parentEntity.GetExposedEntity(exposedEntityName);

                // Only exposures that point at the renamed entity are torn down. Exposures of
                // other children stay in place.
                if (exposedEntity.entityID == oldEntityID)
                {
                    // Remove all local referneces
                    EntityReference exposedEntityExposerEntity = new EntityReference(parentEntity.ID, exposedEntityName);

                    // The exposed entity is cleared first. Then the grandparent's exposings and
                    // references are removed, and only after that is the exposure entry itself
                    // deleted.
                    parentEntity.SetExposedEntity(exposedEntityName, new EntityReference());
                    parentEntity.Parent.RemoveAllEntityExposingsTo(parentEntity.Parent.FindAllEntityExposingsTo(exposedEntityExposerEntity));
                    parentEntity.Parent.RemoveAllEntityReferencesTo(exposedEntityExposerEntity);
                    parentEntity.RemoveExposedEntity(exposedEntityName);
                }
            }

            // Property aliases are grouped by exposed property name. Each group's alias list is
            // copied before aliases are removed from it.
            foreach (ExposedPropertyInfo propertyInfo in parentEntity.ExposedPropertyInfos.ToList())
            {
                string exposedPropertyName = propertyInfo.Name;

                foreach (PropertyReferenceData propertyReference in parentEntity.GetPropertyAliases(exposedPropertyName).ToList())
                {
                    if (propertyReference.entityID == oldEntityID)
                    {
                        parentEntity.RemovePropertyAlias(exposedPropertyName, propertyReference);
                    }
                }
            }

            // The interface map is copied before iterating, because RemoveExposedInterface changes
            // it.
            foreach (var exposedInterface in parentEntity.ExposedInterfaces.ToList())
            {
                EntityReference exposedInterfaceRef = exposedInterface.Value;
                if (exposedInterfaceRef.entityID == oldEntityID)
                {
                    parentEntity.RemoveExposedInterface(exposedInterface.Key);
                }
            }
        }

        #endregion
    }
}
