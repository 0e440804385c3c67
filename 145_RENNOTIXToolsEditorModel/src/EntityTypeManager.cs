using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.Editor.Model
{
	// Implements API for loading entity types
	public sealed class EntityTypeManager : Singleton<EntityTypeManager>
	{
		// Support for type changed event
		public delegate void TypeChangedDelegate(ResourceID resourceID);
		private event TypeChangedDelegate typeChanged;
		public event TypeChangedDelegate TypeChanged { add { typeChanged += value; } remove{ typeChanged -= value; } }

		// We keep a cache of entity types
		private readonly object lockObj = new object();
		private readonly Dictionary<ResourceID, EntityType> entityTypeMap = new Dictionary<ResourceID, EntityType>();
		private readonly Dictionary<ResourceID, int> entityTypeReloadIDMap = new Dictionary<ResourceID, int>();
		private readonly Dictionary<ResourceID, string> packerErrorMap = new Dictionary<ResourceID, string>();


		// Singleton constructor
		private EntityTypeManager()
		{
		}

		// The entity types loaded so far.
		internal List<EntityType> LoadedEntityTypes
		{
			get { lock (lockObj) return new List<EntityType>(entityTypeMap.Values); }
		}


		// Loads all listed entity types.
		public Dictionary<ResourceID, EntityType> LoadEntityTypes(Set<ResourceID> ids)
		{
			Dictionary<ResourceID, string> res;
			return LoadEntityTypes(ids, out res);
		}
		public Dictionary<ResourceID, EntityType> LoadEntityTypes(Set<ResourceID> ids, out Dictionary<ResourceID, string> packerErrors)
		{
			using (var op = Operation.Start("Loading entity types"))
			{
				// The result dictionary
				var res = new Dictionary<ResourceID, EntityType>();

				// Track packer errors, separate from generic serialization failure
				packerErrors = new Dictionary<ResourceID, string>();
				// A list of resources to load
				var loadIDs = new Set<ResourceID>();
				// First see if we already have the types loaded
				lock (lockObj)
				{
					foreach (var id in ids)
					{
						var idConv = ConvertResourceID(id);
						// Special case for scene entities
						if (id == EntityType.SCENE_TYPE_RESOURCE)
							res.Add(id, null);
						// See if we already have types loaded
						else if (entityTypeMap.ContainsKey(idConv))
							res.Add(id, entityTypeMap[idConv]);
						// If the resource is in the reloaded map, but not the type map, type must have just changed. Abort
						else if (entityTypeReloadIDMap.ContainsKey(idConv))
						{
							res.Add(id, null);
							string errMessage;
							if (packerErrorMap.TryGetValue(idConv, out errMessage))
								packerErrors.Add(id, errMessage);
						}
						else
						{
							// Query what loose files we need to fetch
							G2Debug.Assert(id.Extension == "entitytype");
							loadIDs.Add(id);
						}
					}
				}

				if (loadIDs.Count > 0)
				{
					var incomingTypes = new List<IncomingEntityType>();
					// Updates every tenth of the batch, but at least every 50 items; for 2000 ids
					// that is 200, for 100 ids it is 50.
					var progIncrement = Math.Max(loadIDs.Count / 10, 50);
					using (var prog = Progress.Start("Loading entity types", loadIDs.Count, progIncrement))
					{
						// Starts at zero and allows one release per requested id, so the wait loop
						// below blocks until every load callback has fired.
						var loadSemaphore = new System.Threading.Semaphore(0, loadIDs.Count);
						// Fetch monitored packed type resource to be notified of runtime editor changes
						ResourceDatabase.ResourceLoadedCallback loadCallback = delegate(ResourceLoadedCallbackInfo info)
						{
							var incomingType = new IncomingEntityType
							{
								id = info.id,
								path = info.path,
								monitorID = info.monitorID,
								errorMessage = info.errorMessage
							};
							// Callbacks can run on other threads, so the shared list is locked
							// while adding.
							lock (incomingTypes)
								incomingTypes.Add(incomingType);
							loadSemaphore.Release();
						};
						foreach (var id in loadIDs)
							ResourceDatabase.Instance.BeginLoadMonitoredResource(ConvertResourceID(id), loadCallback, 255);
						for (int loadDone = 0; loadDone < loadIDs.Count; ++loadDone)
						{
							// This waits for a callback count, not specific ids, so it relies on
							// exactly one callback per requested load.
							loadSemaphore.WaitOne();
							prog.Advance(1);
						}
					}
					lock (lockObj)
					{
						using (var deserializationProg = Progress.Start("Parsing entity types", loadIDs.Count, progIncrement))
						{
							foreach (var incomingType in incomingTypes)
							{
								// Another caller may have loaded or failed this type while the
								// lock was released during the wait, so it is skipped.
								if (!entityTypeMap.ContainsKey(incomingType.id) && !packerErrorMap.ContainsKey(incomingType.id))
								{
									try
									{
										if (incomingType.path != null)
										{
											Stream inputStream;
											if (StreamUtil.TryOpen(incomingType.path, out inputStream))
												using (inputStream)
												{
													var e = EntityType.Deserialize(inputStream);
													if (e != null)
														entityTypeMap.Add(incomingType.id, e);
													else
													{
														packerErrorMap.Add(incomingType.id, "Unable to deserialize packed type resource.");
														TraceSink.TraceError("editor", "Unable to deserialize entity-type {0}", incomingType.id);
													}
												}
											else
											{
												packerErrorMap.Add(incomingType.id, "Unable to open packed type resource.");
												TraceSink.TraceError("editor", "Unable to open file for entity-type {0}", incomingType.id);
											}
										}
										else
										{
											// Without a path, the loader's own error message is
											// stored as the packer error.
											packerErrorMap.Add(incomingType.id, incomingType.errorMessage);
											TraceSink.TraceError("editor", "Didn't receive a file path for entity type {0}", incomingType.id);
										}
									}
									catch (InvalidOperationException e)
									{
										TraceSink.TraceError("editor", "Unexpected error: Unable to load entity-type {0}; Exception: {1}", incomingType.id, e);
									}
									// A monitor ID of -1 means nothing can be watched; an id is
									// registered at most once so its change handler is not added
									// twice.
									if (incomingType.monitorID != -1 && !entityTypeReloadIDMap.ContainsKey(incomingType.id))
									{
										// Begin monitoring resource to be notified when it changes
										ResourceDatabase.Instance.BeginMonitoring(incomingType.monitorID, ResourceReloadHandler);
										entityTypeReloadIDMap[incomingType.id] = incomingType.monitorID;
									}
									deserializationProg.Advance(1);
								}
							}
						}
					}
					lock (lockObj)
					{
						// Results are read back under the lock from the shared caches, so types
						// already loaded by another caller are returned too.
						foreach (var id in loadIDs)
						{
							var idConv = ConvertResourceID(id);
							EntityType entityType;
							if (entityTypeMap.TryGetValue(idConv, out entityType))
								res.Add(id, entityType);
							else
							{
								res.Add(id, null);
								string errMessage;
								if (packerErrorMap.TryGetValue(idConv, out errMessage))
									packerErrors.Add(id, errMessage);
							}
						}
					}
				}

				// Every requested id must yield exactly one entry, null when it is a scene entity
				// or failed to load.
				G2Debug.Assert(ids.Count == res.Count);
				return res;
			}
		}


		// Fix incoming resource ID to load. EntityEditor always sends entitytype as unconverted extension and always sends pc platform
		private ResourceID ConvertResourceID(ResourceID id)
		{
			// We get the info resource, so we can extract monitor information and reload type data
			if (id.PlatformNeutralExtension.Equals("entitytype", StringComparison.OrdinalIgnoreCase))
				return id.ReplaceExtension("entitytypeinfo").ReplacePlatform("pc");
			else
				return id;
		}


		// Removes an entity type from cache
		private void UnloadEntityType(ResourceID id)
		{
			lock(lockObj)
			{
				if (entityTypeMap.ContainsKey(id))
					entityTypeMap.Remove(id);
				if (entityTypeReloadIDMap.ContainsKey(id))
				{
					// The monitor is released before its id is forgotten, since the reload map is
					// the only place the monitor ID is kept.
					ResourceDatabase.Instance.ReleaseMonitoredResource(entityTypeReloadIDMap[id]);
					entityTypeReloadIDMap.Remove(id);
				}
				packerErrorMap.Remove(id);
			}
		}


		private struct IncomingEntityType
		{
			public RENNOTIX.Tools.G2Utility.ResourceID id;
			public string path;
			public int monitorID;
			public string errorMessage;
		}


		// Callback, when entity type resources change
		private void ResourceReloadHandler(ResourceID resourceID, int monitorID)
		{
			// The cached type is dropped first so listeners reloading in their handler fetch the
			// changed type.
			UnloadEntityType(resourceID);
			// Listeners get the unconverted "entitytype" id that callers use, not the cache key.
			var unpackedResourceID = new ResourceID(resourceID.ToString().Replace(".pc_entitytypeinfo", ".entitytype"));
			RaiseTypeChanged(unpackedResourceID);
		}


		private void RaiseTypeChanged(ResourceID resourceID)
		{
			// Raised on whichever thread the resource database invokes the reload handler, without
			// holding the lock.
			if(typeChanged != null)
				typeChanged(resourceID);
		}
	}
}
