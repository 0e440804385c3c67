/*
 * Finds entity IDs that more than one entity in a scene uses. It reports one error for each shared
 * ID, listing the paths of the entities that share it. The grouped duplicates go to a
 * DuplicateEntityIDFix, which needs an owner picked for each ID before it can rename the others.
 */
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Base.Model.EntityValidation
{
    /// <summary>
    /// This class verifies the uniqueness of entity IDs in a given level.
    /// </summary>
    internal sealed class DuplicateEntityIDRule : ISceneValidationRule
    {
        public bool IsValid(EntitySceneData entitySceneData, ResourceID sceneResourceID, ITypeAccess typeAccess, IErrorMessageContext context, out IFix fix)
        {
            // Groups every entity from AllEntitiesRecursive by its ID, so the map ends with only
            // the IDs that two or more entities hold.
            MultiMap<EntityID, EntityData> duplicateEntityIDs = GetDuplicateEntityIDs(entitySceneData.AllEntitiesRecursive);
            if (duplicateEntityIDs.IsEmpty())
            {
                fix = null;
                return true;
            }

            foreach (EntityID entityID in duplicateEntityIDs.Keys)
            {
                context.ReportError(Severity.Error,
                    StringOriginUtil.AsOrigin(string.Format("Entity ID {0}", entityID)),
                    "Shared by {0}.", StringUtil.Join(", ", duplicateEntityIDs[entityID].Select(entity => entity.Path)));
            }

            fix = new DuplicateEntityIDFix(duplicateEntityIDs);
            return false;
        }

        private static MultiMap<EntityID, EntityData> GetDuplicateEntityIDs(IEnumerable<EntityData> entities)
        {
            MultiMap<EntityID, EntityData> duplicateEntityIDs = new MultiMap<EntityID,EntityData>();
            foreach (EntityData entity in entities)
            {
                duplicateEntityIDs.Add(entity.ID, entity);
            }

            // The keys are copied with ToList because entries are removed during the loop. An ID
            // held by a single entity is not a duplicate and is dropped.
            foreach (EntityID entityID in duplicateEntityIDs.Keys.ToList())
            {
                if (duplicateEntityIDs[entityID].Count == 1)
                {
                    duplicateEntityIDs.Remove(entityID);
                }
            }

            return duplicateEntityIDs;
        }
    }
}
