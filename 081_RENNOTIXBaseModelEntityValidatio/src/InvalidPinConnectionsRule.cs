/*
 * Scans every entity's pin connections in a scene and flags each connection whose endpoints cannot
 * be found by ID, or are neither the owning entity nor one of its direct children. Each bad
 * connection is reported and collected under its owning entity. The collection becomes an
 * InvalidPinConnectionsFix that removes them.
 */
using System.Collections.Generic;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityValidation
{
    /// <summary>
    /// This class verifies the validity of pin connections in a given level.
    /// </summary>
    internal sealed class InvalidPinConnectionsRule : ISceneValidationRule
    {
        public bool IsValid(EntitySceneData entitySceneData, ResourceID sceneResourceID, ITypeAccess typeAccess, IErrorMessageContext context, out IFix fix)
        {
            // Note: Find scene level pin connection mismatches.
            Dictionary<EntityData, List<PinConnectionData>> pinConnectionsToDelete = new Dictionary<EntityData, List<PinConnectionData>>();
            foreach (EntityData entity in entitySceneData.AllEntitiesRecursive)
            {
                foreach (PinConnectionData pinData in entity.PinConnections)
                {
                    EntityData pinDataFromEntity = entitySceneData.FindEntity(pinData.FromEntity);
                    EntityData pinDataToEntity = entitySceneData.FindEntity(pinData.ToEntity);

                    // Both endpoints must resolve and sit at the owner's level. For a connection
                    // stored on A from A's child B to B's child C, C.Parent is B rather than A, so
                    // the connection is rejected. The null checks come first, so the Parent
                    // comparisons never see a missing entity.
                    if (pinDataFromEntity == null || pinDataToEntity == null ||
                        (pinDataFromEntity.Parent != entity && pinDataFromEntity != entity) ||
                        (pinDataToEntity.Parent != entity && pinDataToEntity != entity)
                    )
                    {
                        // Invalid pin connection.
                        string errorString = string.Format("Invalid pin connection in {0} from {1} to {2}", entity.Name,
                            (pinDataFromEntity != null) ? pinDataFromEntity.Name : pinData.FromEntity + " (invalid)",
                            (pinDataToEntity != null) ? pinDataToEntity.Name : pinData.ToEntity + "(invalid)");
                        context.ReportError(new ErrorMessage(errorString, new EntityOrigin(entity), Severity.Error));

                        // Keyed by the entity whose PinConnections list holds the connection,
                        // because the fix removes the connections from that list.
                        DictionaryUtil.GetValueOrAddNew(pinConnectionsToDelete, entity).Add(pinData);
                    }
                }
            }
            
            // If any invalid pin connections are discovered, save them off and clean them up.
            if (!pinConnectionsToDelete.IsEmpty())
            {
                fix = new InvalidPinConnectionsFix(pinConnectionsToDelete);
                return false;
            }

            fix = null;
            return true;
        }
    }
}
