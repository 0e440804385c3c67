using System;
using System.IO;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.TypeSystem
{
	/// <summary>
	/// Static helpers that load entity type descriptions from the resource database.
	/// </summary>
	public class PackerUtility
	{
		/// Load a single typeinfo from a path.
		public static EntityType LoadEntityType (ResourceID typeInfoID)
		{
			// Replace the extension with .entitytypeinfo and the platform with
			// pc, our current platform is always pc (as of 2008-12-9).
			typeInfoID = typeInfoID.ReplaceExtension ("entitytypeinfo").ReplacePlatform ("pc");

			// Load the resource.
			using (Stream stream = ResourceDatabase.Instance.LoadResource (typeInfoID, ResourceDatabase.HighestPriority))
			{
				// Make sure we actually got it.
				if (stream == null)
				{
					// If we failed to load, throw an application exception.
					throw new ApplicationException (string.Format ("Unable to load entity type : {0}", typeInfoID));
				}

				// Load the entity type from the stream.
				return EntityType.Deserialize (stream);
			}
		}

		/// Load a set of entity types using the resource system.
		public static Dictionary<ResourceID, EntityType> LoadEntityTypes (
			IEnumerable<ResourceID> typeIds,
			IErrorContext errorContext
			)
		{
			// A loader is single-use, so a fresh one is built for each call.
			AsyncTypeLoader loader = new AsyncTypeLoader (typeIds, errorContext);
			return loader.Load ();
		}

		/// Inner class that asynchronously loads entity types.
		private class AsyncTypeLoader
		{
			/// The reverse semaphore protects the number of pending load operations. When that count
			/// reaches zero, it means all loads are completed.
			private ReverseSemaphore semaphore;

			/// Pointer to an error context to print warnings to.
			private IErrorContext errorContext;

			/// The typeids we want to load. This is a reference to a member (we don't own this object).
			private readonly IEnumerable<ResourceID> typeIds;

			/// The entity types that have been loaded. This is a dictionary from ID to entity type.
			private Dictionary<ResourceID, EntityType> loadedEntityTypes = new Dictionary<ResourceID, EntityType> ();

			/// Constructor, just stores the input parameter.
			public AsyncTypeLoader (IEnumerable<ResourceID> typeIds, IErrorContext errorContext)
			{
				this.typeIds = typeIds;
				this.errorContext = errorContext;
			}

			/// Loads and destroys this type loader. Returns the type loader's results.
			/// After this member is called, this object can't be used any longer.
			public Dictionary<ResourceID, EntityType> Load ()
			{
				// One semaphore per Load call. It counts the loads issued and not yet called back.
				semaphore = new ReverseSemaphore ();

				foreach (ResourceID id in typeIds)
				{
					// Scenes have no type info to load.
					if (id == EntityType.SCENE_TYPE_RESOURCE)
					{
						// Skipping before Increment keeps the count equal to the number of
						// callbacks that will arrive.
						continue;
					}

					// Increment the reverse semaphore for every async load issued.
					semaphore.Increment ();

					// Replace the extension with .entitytypeinfo and the platform with
					// pc, our current platform is always pc (as of 2008-12-9).
					ResourceID typeInfoID = id.ReplaceExtension ("entitytypeinfo").ReplacePlatform ("pc");

					// Load the resource.
					ResourceDatabase.Instance.BeginLoadResource (typeInfoID, ResourceLoadedCallback);
				}

				// Wait on the semaphore.
				semaphore.Wait ();
				// Cleared only after every issued load has called back and decremented.
				semaphore = null;

				// Do a final read of the loaded entity types dictionary and return it.
				return loadedEntityTypes;
			}

			/// Print a warning on the error context, if one exists.
			private void PrintWarning (string msg)
			{
				if (errorContext != null)
				{
					errorContext.ReportMessage ("Warning: " + msg);
				}
			}

			/// The callback that we pass to the resource system to get resource loading
			/// results on a separate thread.
			private void ResourceLoadedCallback (ResourceLoadedCallbackInfo info)
			{
				// The id is needed both in warnings and to build the result key.
				G2Debug.Assert (info.id != null);

				EntityType entityType = null;

				// A null path means the database failed to load. The type is left out of the
				// result with a warning, unlike LoadEntityType, which throws.
				if (info.path == null)
				{
					// Unable to load the typeinfo for some reason. Print error to the info
					// context.
					PrintWarning (string.Format ("Unable to load entity type : {0} - {1}", info.id, info.errorMessage));
				}
				else
				{
					try
					{
					using (Stream stream = File.Open (info.path, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						// Make sure we actually got it.
						if (stream == null)
						{
							// Unable to load the typeinfo for some reason. Print error to the info
							// context.
							PrintWarning (string.Format ("Unable to load entity type : {0}", info.id));
						}
						else
						{
							// Keep the loaded entity type.
							entityType = EntityType.Deserialize (stream);
						}
					}
					}
					catch (Exception e)
					{
						// The type is left out of the result with a warning, as for a failed load.
						PrintWarning (string.Format ("Unable to load entity type : {0} - {1}", info.id, e.Message));
					}
				}

				if (entityType != null)
				{
					// Callbacks run on other threads and Dictionary is not thread-safe, so writes
					// are serialized on the result itself.
					lock (loadedEntityTypes) {


					// Replace the extension here before putting it into the result set.
					// So now we map entitytypeinfo's directly to the object they represent.
					ResourceID hashKey = info.id.ReplaceExtension ("entitytype");

					// Results are keyed by the "entitytype" id, not the typeinfo id. If two
					// requested ids map to the same key, the last callback to finish wins.
					loadedEntityTypes[hashKey] = entityType;
					}
				}

				// Decrement the reverse semaphore, this may free it up for this.semaphore.Wait () to return.
				semaphore.Decrement ();
			}
		}
	}
}
