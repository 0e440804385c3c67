/*
 * Collects the distinct stored resources and the distinct storage managers of a set of entities
 * that are about to be changed. Each method returns a HashSet, so an entity set that shares one
 * resource or file yields it only once.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.EntityCommands
{
    static class CommandPreparationHelper
    {
        internal static IEnumerable<ResourceID> GetResourcesToBeTouched(IEnumerable<Entity> entitiesToBeTouched)
        {
            HashSet<ResourceID> entityResourceSet = new HashSet<ResourceID>();
            foreach (var e in entitiesToBeTouched)
            {
                ResourceID resourceID = e.StoredInResource;
                // Entities with an empty StoredInResource are skipped, so the result can be
                // smaller than the input, or empty.
                if (!(resourceID.IsEmpty))
                {                    
                    entityResourceSet.Add(resourceID);
                }
            }

            return entityResourceSet;
        }

        internal static IEnumerable<EntityFile> GetEntityFilesToBeTouched(IEnumerable<Entity> entitiesToBeTouched)
        {         
            // Unlike the resource variant, nothing is filtered out here; each entity's
            // StorageManager is collected once per distinct value.
            return entitiesToBeTouched.Select(e => e.StorageManager).ToHashSet();
        }
    }
}
