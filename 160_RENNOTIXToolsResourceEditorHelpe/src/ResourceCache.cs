/*
 * Caches the results of a caller-supplied loader for each ResourceID. Get loads an entry on its
 * first request, Reload refreshes only entries already cached, and Populate fills in missing ones.
 * Remove and Clear drop entries so that the next Get loads them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.ResourceEditorHelpers
{
	public class ResourceCache<T>
	{
		private Func<ResourceID, T> loader;
		private Dictionary<ResourceID, T> resources = new Dictionary<ResourceID, T>();

		public ResourceCache(Func<ResourceID, T> loader)
		{
			this.loader = loader;
		}

		public T Get(ResourceID id)
		{
			T resource = default(T);

			// A cached default value counts as a hit and is returned without calling the loader
			// again.
			if (!resources.TryGetValue(id, out resource))
			{
				try
				{
					resource = loader(id);
					resources[id] = resource;
				}
				catch (IOException)
				{
					// An IOException leaves nothing cached, so a later Get retries. Other
					// exceptions propagate to the caller.
					resource = default(T);
				}
			}

			return resource;
		}

		public void Clear()
		{
			resources.Clear();
		}

		public void Remove(ResourceID id)
		{
			resources.Remove(id);
		}

		public void Reload(ResourceID id)
		{
			if (resources.ContainsKey(id))
			{
				resources[id] = loader(id);
			}
		}

		public void Populate(IEnumerable<ResourceID> ids)
		{
			foreach (ResourceID id in ids)
			{
				if (!resources.ContainsKey(id))
				{
					// Unlike in Get, any loader exception here, including IOException, propagates
					// and stops the loop.
					resources[id] = loader(id);
				}
			}
		}
	}
}
