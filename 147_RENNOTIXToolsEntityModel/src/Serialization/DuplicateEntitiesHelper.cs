using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.EntityModel.Serialization
{
	public class DuplicateEntitiesHelper
	{
        public ICollection<DuplicateEntry> Duplicates { get; private set; }

	    public struct DuplicateEntry
	    {
	        public EntityID id;
	        public ResourceID[] resources;
	    }

	    public string Description
		{
		    get
		    {
		        // Each duplicate lists its ID, then its resource IDs and the matching file paths,
		        // one per line, with a blank line between entries.
		        var result = new StringBuilder("Duplicate ids found:");
		        result.AppendLine();

		        foreach( var duplicate in Duplicates )
		        {
		            var resources = string.Join("\n", duplicate.resources.Select(r => r.ToString()));
		            var files = string.Join("\n", duplicate.resources.Select(r => Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(r)));
		            result.AppendFormat("id: {0}\nresources:\n{1}\nfiles:\n{2}\n\n", duplicate.id, resources, files);
		        }

		        return result.ToString();
		    }
		}

	    public DuplicateEntitiesHelper(IEnumerable<EntityData> entities, IEnumerable<ReadingContext> contexts)
	    {
            Initialize(entities, contexts, null);
		}

        public DuplicateEntitiesHelper(IEnumerable<EntityData> entities, ResourceID resource)
		{
			Initialize(entities, null, new[] { resource });     
		}

        public DuplicateEntitiesHelper(IEnumerable<KeyValuePair<EntityID, List<ResourceID>>> entityToResourcesMap)
        {
            Initialize(entityToResourcesMap); 
        }

        /// <summary>
        /// Only IDs mapped to two or more resources count as duplicates; an ID found in a single
        /// resource is left out.
        /// </summary>
        private void Initialize(IEnumerable<KeyValuePair<EntityID, List<ResourceID>>> entityToResourcesMap)
        {
            // file that have the same entity ids, ... weird in general
            var duplicates = entityToResourcesMap.Where(kvp => kvp.Value.Count() > 1);
            
            Duplicates = duplicates.Select(kvp => new DuplicateEntry() { id = kvp.Key, resources = kvp.Value.ToArray() } ).ToArray();
        }

	    /// <summary>
	    /// Exactly one of contexts and resourceIds is expected to be non-null.
	    /// </summary>
	    private void Initialize(IEnumerable<EntityData> entities, IEnumerable<ReadingContext> contexts=null, ResourceID[] resourceIds = null)
	    {
            // entity ids
	        HashSet<EntityID> duplicates = entities.Select(e => e.ID).Duplicates().ToHashSet();

            /*
             * map duplicate entities to the resource ids for the reading contexts in which each of them are defined
             * 
             * this is relatively complicated code that reads:
             * from entity in duplicates
             * from context in contexts
             * where context.EntitySoup.Any( e => e.ID == entity )
             * select { entity quality code, c.Resource (resource not the same thing as the entity) };
             * 
             * obviously we don't have the resources yet because we're trying to find which duplicates belong to which resources,
             * so we need to instead join on a new Dictionary<EntityData, HashSet<ResourceID>>
             */ 

            var dups = new List<DuplicateEntry>();

            foreach (var duplicate in duplicates)
            {
                var res = resourceIds;

                // With no fixed resource list, each duplicate is traced back to every context
                // whose soup holds that ID.
                if (resourceIds == null)
                    res = contexts.Where(c => c.EntitySoup.Any(e => e.ID == duplicate)).Select(c => c.Resource).ToArray();

                dups.Add(new DuplicateEntry() { id = duplicate, resources = res});
            }

            Duplicates = dups.ToArray();
	    }       
	}
}
