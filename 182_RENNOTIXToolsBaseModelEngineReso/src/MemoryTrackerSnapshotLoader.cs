/*
 * Reads memory tracker snapshot files and turns their allocations into a resource graph document.
 * LoadAllocationTable loads each path and works out its streaming state name, target platform and
 * scene. It skips snapshots whose scene differs from the one already kept, and snapshots that
 * repeat a state and platform pair. For each kept snapshot it sums allocation sizes per
 * derived-resource scope, streaming state and memory pool into one shared AllocationTable.
 * LoadAsResourceGraphDocument then creates placeholder entities per streaming state and one
 * resource node per resource ID, sized by the largest value in each pool across the states it
 * keeps, and references that node from each kept state's entity. Problems found along the way are
 * reported through the error message context rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Tools.G2Utility;
using memorytracker;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.MemoryTrackerAdapter
{
	/// <summary>
	/// Holds no mutable state; the only fields are constants and read-only default pool tables, so
	/// every call depends only on its arguments.
	/// </summary>
	public static class MemoryTrackerSnapshotLoader
	{
		/// <summary>
		/// A snapshot whose StreamingStateName equals this value is treated as having no usable
		/// name, and the name is taken from the file name instead.
		/// </summary>
		private const string DEFAULT_STATE_NAME = "state";

		/// <summary>
		/// Paths are handled in order. The first kept snapshot fixes sceneResourceID, and later
		/// snapshots with another scene are skipped. While sceneResourceID is still null, any scene
		/// is accepted and the next kept snapshot overwrites it. It stays null if no snapshot is
		/// kept.
		/// </summary>
		public static AllocationTable LoadAllocationTable(IEnumerable<string> paths, IErrorMessageContext errorMessageContext, out ResourceID sceneResourceID)
		{
			sceneResourceID = null;
			// Contains on this list uses the struct's field-by-field value equality, so a snapshot
			// counts as a repeat when both its streaming state name and its target platform
			// compare equal to an earlier kept one.
			var snapshotCoordinatesalreadyProcessed = new List<SnapshotCoordinates>();
			var allocationTable = new AllocationTable();
			foreach (var path in paths)
			{
				using (Progress.Start(string.Format("Processing {0}", path), 0, 1))
				{
					ProcessState processState;
					using (Progress.Start(string.Format("Loading {0}", path), 0, 1))
					{
						try
						{
							// Only these three exception types are caught; each is reported as an
							// error and the path is skipped. Any other exception leaves the
							// method. The continue still disposes both progress scopes, because it
							// exits their using blocks.
							processState = DiskStorage.LoadProcessStateFrom(path);
						}
						catch (SerializationException e)
						{
							errorMessageContext.ReportError(new ErrorMessage("Snapshot cannot be loaded.", new FileOrigin(path), Severity.Error, e));
							continue;
						}
						catch (System.IO.IOException e)
						{
							errorMessageContext.ReportError(new ErrorMessage("Snapshot cannot be loaded.", new FileOrigin(path), Severity.Error, e));
							continue;
						}
						catch (UnauthorizedAccessException e)
						{
							errorMessageContext.ReportError(new ErrorMessage("Snapshot cannot be loaded.", new FileOrigin(path), Severity.Error, e));
							continue;
						}
					}
					// Scope names and the state name are worked out before the scene and duplicate
					// checks, so their warnings are also reported for snapshots that are then
					// skipped.
					var scopeNames = GetScopeNames(processState, new FileOrigin(path), errorMessageContext);
					var sceneResourceIDFromSnapshot = GetSceneResourceID(processState);
					var snapshotCoordinates = new SnapshotCoordinates
					{
						streamingStateName = GetStreamingStateName(processState, path, errorMessageContext),
						targetPlatform = GetTargetPlatform(processState.ScopeIDs.Keys),
					};
					// A snapshot without a SceneResourceID gives null here, which counts as a
					// mismatch once a scene has been fixed.
					if (sceneResourceID != null && sceneResourceID != sceneResourceIDFromSnapshot)
					{
						ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Warning, new FileOrigin(path), string.Format("Snapshots have mixed scenes, ignoring. (Selected scene: {0}. Ignored snapshot scene: {1})", sceneResourceID, sceneResourceIDFromSnapshot));
						continue;
					}
					if (snapshotCoordinatesalreadyProcessed.Contains(snapshotCoordinates))
					{
						ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Warning, new FileOrigin(path), string.Format("Multiple snapshots for the same streaming state and target platform found, ignoring. (Ignored snapshot streaming state name and target platform: {0}, {1})", snapshotCoordinates.streamingStateName, snapshotCoordinates.targetPlatform.ID));
						continue;
					}
					// Both the scene and the coordinates are recorded only after both checks pass,
					// so a skipped snapshot never influences later ones.
					sceneResourceID = sceneResourceIDFromSnapshot;
					snapshotCoordinatesalreadyProcessed.Add(snapshotCoordinates);
					var pools = GetPools(processState, snapshotCoordinates.targetPlatform.ID, new FileOrigin(path), errorMessageContext);
					using (Progress.Start("Computing scope totals", 0, 1))
					{
						// Several kept snapshots write into the same table, each under its own
						// streaming state name.
						AddScopeTotals(allocationTable, processState.AllocationMap.Values, pools, snapshotCoordinates, scopeNames);
					}
				}
			}
			return allocationTable;
		}

		/// <summary>
		/// Convenience overload: it builds the table from the files, then converts it with the same
		/// scene ID it found.
		/// </summary>
		public static ResourceGraphDocument LoadAsResourceGraphDocument(IEnumerable<string> paths, IEnumerable<FullStreamingStateName> fullStreamingStateNames, bool allStatesPresent, IErrorMessageContext errorMessageContext)
		{
			ResourceID sceneResourceID;
			var allocationTable = LoadAllocationTable(paths, errorMessageContext, out sceneResourceID);
			return LoadAsResourceGraphDocument(allocationTable, sceneResourceID, fullStreamingStateNames, allStatesPresent, errorMessageContext);
		}

		/// <summary>
		/// The document is created at format version 9 and brought to the current format by
		/// ResourceInfoMap.Upgrade once all resources and the scene ID are in place.
		/// </summary>
		public static ResourceGraphDocument LoadAsResourceGraphDocument(AllocationTable allocationTable, ResourceID sceneResourceID, IEnumerable<FullStreamingStateName> fullStreamingStateNames, bool allStatesPresent, IErrorMessageContext errorMessageContext)
		{
			var document = new ResourceGraphDocument {Version = 9};

			// Maps each streaming state name to the entity that will receive resource references.
			// An empty name stands for a snapshot without a streaming state and gets the single
			// non-streaming entity.
			var streamingStateEntityNodes = new Dictionary<string, EntityNode>();
			foreach (var streamingStateName in allocationTable.GetAllStreamingStateNames())
			{
				EntityNode node;
				if (!string.IsNullOrEmpty(streamingStateName))
				{
					var fullStreamingStateName = GetFullStreamingStateName(streamingStateName, fullStreamingStateNames);
					node = AppendDummyStreamingSetup(document, fullStreamingStateName);
				}
				else
				{
					node = AppendDummyNonStreamingSetup(document);
				}
				streamingStateEntityNodes.Add(streamingStateName, node);
			}
			// When the caller says some states are missing, an extra placeholder state is added;
			// the comment on AppendExtraStreamingState gives the reason.
			if (!allStatesPresent)
			{
				AppendExtraStreamingState(document);
			}

			using (Progress.Start("Converting to resources", 0, 1))
			{
				// CreateResourceNodes is a lazy iterator. ToList runs it here, inside the progress
				// scope, and this is also when references are added to the entities created above.
				document.Resources = CreateResourceNodes(allocationTable, streamingStateEntityNodes, errorMessageContext).ToList();
			}

			document.SceneID = sceneResourceID;

			using (Progress.Start("Upgrading document", 0, 1))
			{
				ResourceInfoMap.Upgrade(document);
			}

			return document;
		}

		/// <summary>
		/// Every reference built here is streamable and not install-time. CreateResourceNodes
		/// shares one instance among all states of a resource.
		/// </summary>
		private static ResourceReference CreateReference(ResourceNode node)
		{
			return new ResourceReference
			{
				ID = node.ID,
				IsInstallTime = false,
				StreamingPolicy = StreamingPolicy.Streamable,
			};
		}

		/// <summary>
		/// For example, a path ending in "Level1.snap" whose snapshot lacks the key, or whose value
		/// is "state", gives "Level1" along with a warning.
		/// </summary>
		private static String GetStreamingStateName(ProcessState processState, string path, IErrorMessageContext errorMessageContext)
		{
			if (processState.AppState.ContainsKey("StreamingStateName"))
			{
				if (processState.AppState["StreamingStateName"] != DEFAULT_STATE_NAME)
				{
					return processState.AppState["StreamingStateName"];
				}
				ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Warning, new FileOrigin(path), string.Format("Ignoring state name in snapshot because it equals the default value '{0}'.", DEFAULT_STATE_NAME));
			}
			var filenameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(path);
			ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Warning, new FileOrigin(path), string.Format("Guessed state name '{0}' from filename. ", filenameWithoutExt));
			return filenameWithoutExt;
		}

		/// <summary>
		/// Returns null when the snapshot has no SceneResourceID entry.
		/// </summary>
		static ResourceID GetSceneResourceID(ProcessState processState)
		{
			ResourceID sceneResourceID = null;
			if (processState.AppState.ContainsKey("SceneResourceID"))
			{
				sceneResourceID = ResourceIDExtension.AsResourceID(processState.AppState["SceneResourceID"]);
			}
			return sceneResourceID;
		}

		/// <summary>
		/// Inverts the snapshot's name-to-ID scope map into ID-to-name. Names that fail the
		/// derived-ID check are reported but still stored; AddScopeTotals checks validity again
		/// before using a name. If two names share an ID, the later one in enumeration order wins.
		/// </summary>
		static Dictionary<uint, string> GetScopeNames(ProcessState processState, IErrorMessageOrigin origin, IErrorMessageContext errorMessageContext)
		{
			var scopeNames = new Dictionary<uint, string>();
			foreach (var kvp in processState.ScopeIDs)
			{
				if (!IsValidDerivedResourceID(kvp.Key))
				{
					ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Warning, origin, string.Format("Ignored scope {0} because it is not a valid derived resource ID.", kvp.Key));
				}
				scopeNames[kvp.Value] = kvp.Key;
			}
			return scopeNames;
		}

		/// <summary>
		/// Pool definitions from the snapshot are used as they are. Only an empty list falls back
		/// to the per-platform defaults. For an unknown platform the debug failure is raised and an
		/// empty list is returned, so every address later gets an empty pool name.
		/// </summary>
		static IEnumerable<PoolInfo> GetPools(ProcessState processState, TargetPlatformID targetPlatformID, IErrorMessageOrigin origin, IErrorMessageContext errorMessageContext)
		{
			if (processState.Pools.Count > 0)
			{
				return processState.Pools;
			}
			ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Warning, origin, string.Format("No memory pool definitions found in snapshot, using defaults for {0}", targetPlatformID));
			switch (targetPlatformID)
			{
				case TargetPlatformID.PC: return PC_POOL_DEFAULTS;
				case TargetPlatformID.PS3: return PS3_POOL_DEFAULTS;
				case TargetPlatformID.XBOX360: return XBOX360_POOL_DEFAULTS;
			}
			G2Debug.Fail(string.Format("Unknown target platform {0}", targetPlatformID));
			return new PoolInfo[0];
		}

		/// <summary>
		/// Linear search on nameProperty. If nothing matches, a name is made up: for "A" the entity
		/// ID is "ID of StreamingState A" and the path is "Scene\StreamingState A".
		/// </summary>
		private static FullStreamingStateName GetFullStreamingStateName(string name, IEnumerable<FullStreamingStateName> streamingStateNames)
		{
			foreach (var streamingStateName in streamingStateNames)
			{
				if (streamingStateName.nameProperty == name)
				{
					return streamingStateName;
				}
			}
			return new FullStreamingStateName
			{
				entityID = new EntityID(string.Format("ID of StreamingState {0}", name)),
				nameProperty = name,
				path = string.Format(@"Scene\StreamingState {0}", name),
			};
		}

		/// <summary>
		/// For each allocation, the scope ID is turned into a name. Every nonzero scopeID must be a
		/// key in scopeNames, or the indexer throws KeyNotFoundException. The size is then added
		/// under that resource, this snapshot's state and the pool that holds the address.
		/// </summary>
		static void AddScopeTotals(AllocationTable allocationTable, IEnumerable<AllocationEvent> allocationEvents, IEnumerable<PoolInfo> pools, SnapshotCoordinates snapshotCoordinates, Dictionary<uint, string> scopeNames)
		{
			foreach (var allocationEvent in allocationEvents)
			{
				// Allocations without scopes belong to NONE, which is not a human-readable resource, so we skip these.
				string scopeName = string.Empty;
				if (allocationEvent.scopeID > 0)
				{
					scopeName = scopeNames[allocationEvent.scopeID];
				}
				if (IsValidDerivedResourceID(scopeName))
				{
					var resourceID = scopeName.AsResourceID();
					var pool = GetPoolID(pools, allocationEvent.address, snapshotCoordinates.targetPlatform.ID);
					// Read-modify-write sums the allocations. For example, events of 100 and 50
					// bytes in the same scope and pool leave 150 bytes in that cell.
					var value = allocationTable[resourceID, snapshotCoordinates.streamingStateName, pool];
					value += new StorageSize((long)allocationEvent.size);
					allocationTable[resourceID, snapshotCoordinates.streamingStateName, pool] = value;
				}
			}

			// Make sure each scope is in allocation table, even if size is 0
			foreach (var scopeName in scopeNames.Values)
			{
				if (IsValidDerivedResourceID(scopeName))
				{
					var resourceID = scopeName.AsResourceID();
					if (!allocationTable.HasAllocation(resourceID, snapshotCoordinates.streamingStateName))
					{
						// The zero entry is placed under UnknownMemory so that the resource ID
						// appears in the table and later gets a node, even though nothing was
						// allocated for it.
						allocationTable[resourceID, snapshotCoordinates.streamingStateName, MemoryTrackerPoolID.UnknownMemory] = default(StorageSize);
					}
				}
			}
		}

		/// <summary>
		/// Which valid scope decides depends on the key order of the snapshot's scope map. With no
		/// valid derived scope, the platform falls back to PC.
		/// </summary>
		private static RENNOTIX.Tools.G2Utility.TargetPlatform GetTargetPlatform(IEnumerable<string> scopeNames)
		{
			foreach (var scopeName in scopeNames)
			{
				if (IsValidDerivedResourceID(scopeName))
				{
					return Singleton<TargetPlatformFactory>.Instance[scopeName.AsResourceID().PlatformFromExtension];
				}
			}
			return Singleton<TargetPlatformFactory>.Instance[TargetPlatformID.PC];
		}

		/// <summary>
		/// One node per resource ID. The states come from GetFilteredStreamingStateSizeTotals. In
		/// each pool the largest size among those states is kept, and DataSize is the sum of those
		/// maxima. For example, System holding 10 MB in state A and 12 MB in state B gives a
		/// warning and 12 MB.
		/// </summary>
		static IEnumerable<ResourceNode> CreateResourceNodes(AllocationTable allocationTable, Dictionary<string, EntityNode> streamingStateEntityNodes, IErrorMessageContext errorMessageContext)
		{
			var resourceIDs = allocationTable.GetAllResourceIDs();
			var poolIDs = allocationTable.GetAllPoolIDs();
			foreach (var resourceID in resourceIDs)
			{
				var node = new ResourceNode();
				node.ID = resourceID;
				node.IsModule = false;
				node.IsRoot = false;
				node.Success = true;
				var filteredStreamingStateSizes = GetFilteredStreamingStateSizeTotals(allocationTable, resourceID, poolIDs, errorMessageContext, node);
				var filteredStreamingStateNames = filteredStreamingStateSizes.Select(size => size.Key).ToList();
				var finalSize = StorageSize.Zero;
				foreach (var poolID in poolIDs)
				{
					List<KeyValuePair<string, StorageSize>> allocationsInPool = allocationTable[resourceID, poolID].ToList();
					// Only allocations from states that survived filtering count towards a pool's
					// size; pools with none of them add no metric.
					var filteredAllocationsInPool = allocationsInPool.Where(size => filteredStreamingStateNames.Contains(size.Key)).ToList();
					if (filteredAllocationsInPool.Count == 0)
					{
						continue;
					}
					var maxSize = filteredAllocationsInPool.Select(size => size.Value).Max();
					if (filteredAllocationsInPool.Any(size => size.Value != maxSize))
					{
						ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Warning, new ResourceOrigin(resourceID), string.Format("Inconsistent allocations for {0}: ({1}). Selecting {2}.", poolID, FormatSizes(filteredAllocationsInPool), FormatSize(maxSize)));
					}
					// Metric keys are the pool IDs' string forms, so each pool's chosen size can
					// be read back by name.
					node.Metrics[poolID + ""] = maxSize;
					finalSize += maxSize;
				}
				node.DataSize = (int)finalSize.Bytes;
				node.Type = null;
				var reference = CreateReference(node);
				// The same reference goes into the entity of each kept state, so the resource
				// counts as loaded in all of them.
				foreach (var streamingStateName in filteredStreamingStateNames)
				{
					streamingStateEntityNodes[streamingStateName].References.Add(reference);
				}
				yield return node;
			}
		}

		/// <summary>
		/// Adds up each state's size over all pools and drops states whose total is zero. If every
		/// total is zero, all known states are returned with zero size. If the largest total
		/// reaches the threshold, states below it are dropped as well. For example, A=1000, B=100,
		/// C=0 bytes keeps only A, while A=200, B=100 keeps both.
		/// </summary>
		private static IEnumerable<KeyValuePair<string, StorageSize>> GetFilteredStreamingStateSizeTotals(AllocationTable allocationTable, ResourceID resourceID, IEnumerable<MemoryTrackerPoolID> poolIDs, IErrorMessageContext errorMessageContext, ResourceNode node)
		{
			var totalSizes = new Dictionary<string, StorageSize>();
			foreach (var poolID in poolIDs)
			{
				foreach (var kvp in allocationTable[resourceID, poolID])
				{
					var currentSize = totalSizes.GetValueOrNew(kvp.Key);
					totalSizes[kvp.Key] = currentSize + kvp.Value;
				}
			}
			List<KeyValuePair<string, StorageSize>> filteredStreamingStateSizes = totalSizes.Where(size => size.Value > StorageSize.Zero).ToList();
			if (filteredStreamingStateSizes.Count < totalSizes.Count)
			{
				ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Information, new ResourceOrigin(node.ID), string.Format("Filtered out zero-size scopes: {0}.", FormatSizes(totalSizes.Where(size => size.Value == StorageSize.Zero))));
			}
			if (filteredStreamingStateSizes.Count == 0)
			{
				return allocationTable.GetAllStreamingStateNames().Select(name => new KeyValuePair<string, StorageSize>(name, StorageSize.Zero));
			}
			var maxSize = filteredStreamingStateSizes.Select(size => size.Value).Max();
			List<KeyValuePair<string, StorageSize>> filtered2StreamingStateSizes = filteredStreamingStateSizes;
			if (maxSize >= SCOPE_BYTES_THRESHOLD)
			{
				filtered2StreamingStateSizes = filteredStreamingStateSizes.Where(size => size.Value >= SCOPE_BYTES_THRESHOLD).ToList();
				if (filtered2StreamingStateSizes.Count < filteredStreamingStateSizes.Count)
				{
					ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Warning, new ResourceOrigin(node.ID), string.Format("Filtered out from {0}, scopes are smaller than threshold value of {1} bytes and max size ({2}) is larger.", FormatSizes(filteredStreamingStateSizes.Where(size => size.Value < SCOPE_BYTES_THRESHOLD)), SCOPE_BYTES_THRESHOLD, maxSize));
				}
			}
			return filtered2StreamingStateSizes;
		}

		/// <summary>
		/// Returns the streamable member entity, because resources must hang under it. The root
		/// entity's path is the state path with "Root" appended directly, with no separator.
		/// </summary>
		private static EntityNode AppendDummyStreamingSetup(ResourceGraphDocument doc, FullStreamingStateName fullStreamingStateName)
		{
			/*
			Create something like the following:
			Streaming state entity (referenced in the streaming state list, but not equal to the root of the streaming state)
			|
			Streaming state root entity
			|
			(Multiple) streaming state entities
			|
			(Multiple) resources.
			*/

			var streamingStateEntityNode = new EntityNode
			{
				ID = fullStreamingStateName.entityID,
				Path = fullStreamingStateName.path,
				Streamable = false,
				StreamingRootEntity = null,
			};
			doc.Entities.Add(streamingStateEntityNode);

			var streamingRootEntityNode = new EntityNode
			{
				ID = new EntityID(fullStreamingStateName.entityID + " Streaming Root Entity"),
				Path = fullStreamingStateName.path + "Root",
				Streamable = false,
				StreamingRootEntity = null,
			};
			doc.Entities.Add(streamingRootEntityNode);

			var streamingEntityNode = new EntityNode
			{
				ID = new EntityID(fullStreamingStateName.entityID + " Streaming Entity"),
				Path = "Scene" + "\\" + "Entities in streaming state \"" + fullStreamingStateName.nameProperty + "\"",
				Streamable = true,
				StreamingRootEntity = streamingRootEntityNode.ID,
			};
			doc.Entities.Add(streamingEntityNode);

			var streamingStateInfo = new StreamingStateInfo();
			streamingStateInfo.Members.Add(streamingEntityNode.ID);
			streamingStateInfo.Name = fullStreamingStateName.nameProperty;
			streamingStateInfo.StreamingStateEntity = streamingStateEntityNode.ID;
			doc.StreamingStates.Add(streamingStateInfo);

			return streamingEntityNode;
		}

		/// <summary>
		/// Uses a fixed entity ID. It is reached once at most per document, because the dictionary
		/// keys it is called for are unique.
		/// </summary>
		private static EntityNode AppendDummyNonStreamingSetup(ResourceGraphDocument doc)
		{
			var nonStreamingEntityNode = new EntityNode
			{
				ID = new EntityID("Dummy Non-Streaming Entity"),
				Path = "Scene\\Non-streaming entities",
				Streamable = false,
				StreamingRootEntity = null,
			};
			doc.Entities.Add(nonStreamingEntityNode);

			return nonStreamingEntityNode;
		}

		static void AppendExtraStreamingState(ResourceGraphDocument doc)
		{
			// Append an extra entity so that the document contains a state for which the document is not empty.
			// Otherwise streaming states which are non-empty, but still have no resources connected to them,
			// would not be shown.
			var dummyStreamingEntity = new EntityNode
			{
				ID = new EntityID("Extra Dummy Streaming State Entity"),
				Path = "Scene\\ExtraDummyStreamingStateEntity",
				Streamable = false,
				StreamingRootEntity = null,
			};
			doc.Entities.Add(dummyStreamingEntity);
			var extraStreamingStateInfo = new StreamingStateInfo
			{
				Name = dummyStreamingEntity.Name,
				StreamingStateEntity = dummyStreamingEntity.ID,
			};
			doc.StreamingStates.Add(extraStreamingStateInfo);
		}

		/// <summary>
		/// Without a break, the last pool containing the address wins. An address outside every
		/// pool gives an empty name, which the name overload maps to the platform's default pool.
		/// </summary>
		static MemoryTrackerPoolID GetPoolID(IEnumerable<PoolInfo> list, ulong address, TargetPlatformID targetPlatformID)
		{
			String name = String.Empty;
			foreach (PoolInfo poolInfo in list)
			{
				if (poolInfo.Contains(address))
				{
					name = poolInfo.Name;
				}
			}

			return GetPoolID(name, targetPlatformID);
		}

		/// <summary>
		/// PS3 tells apart "NonGame" (debug) and "RSX" (GPU), and Xbox 360 tells apart
		/// "GPU_WriteCombined" (GPU). Every other name, and every PC name, maps to System.
		/// </summary>
		static MemoryTrackerPoolID GetPoolID(string poolName, TargetPlatformID targetPlatformID)
		{
			switch (targetPlatformID)
			{
				case TargetPlatformID.PS3:
					if (poolName == "NonGame")
					{
						return MemoryTrackerPoolID.DebugMemory;
					}
					else if (poolName == "RSX")
					{
						return MemoryTrackerPoolID.GPU;
					}
					else
					{
						return MemoryTrackerPoolID.System;
					}
				case TargetPlatformID.XBOX360:
					if (poolName == "GPU_WriteCombined")
					{
						return MemoryTrackerPoolID.GPU;
					}
					else
					{
						return MemoryTrackerPoolID.System;
					}
				case TargetPlatformID.PC:
					return MemoryTrackerPoolID.System;
			}
			G2Debug.Fail(string.Format("Unsupported target platform {0}", targetPlatformID));
			return MemoryTrackerPoolID.UnknownMemory;
		}

		/// <summary>
		/// Gives "name (size)" pairs joined by ", ", for use in warning messages.
		/// </summary>
		static String FormatSizes(IEnumerable<KeyValuePair<String, StorageSize>> sizes)
		{
			return StringUtil.Join(", ", sizes.Select(size => String.Format("{0} ({1})", size.Key, FormatSize(size.Value))));
		}

		/// <summary>
		/// Sizes in messages are shown in megabytes with two decimals.
		/// </summary>
		static String FormatSize(StorageSize size)
		{
			return size.ToString(2, StorageUnit.MB, true);
		}

		/// <summary>
		/// Fallback pool tables used by GetPools when a snapshot defines no pools, one pool per
		/// platform.
		/// </summary>
		private static readonly PoolInfo[] PC_POOL_DEFAULTS = new[] { new PoolInfo("System", 0, 0xFFFFFFFF, 0) };
		private static readonly PoolInfo[] PS3_POOL_DEFAULTS = new[] { new PoolInfo("RSX", 0xC0000000, 0xCF900000, 0) };
		private static readonly PoolInfo[] XBOX360_POOL_DEFAULTS = new[] { new PoolInfo("Main", 0xD3000000, 0xDF000000, 0) };
		/// <summary>
		/// Threshold in bytes that GetFilteredStreamingStateSizeTotals applies only when a
		/// resource's largest state total reaches it.
		/// </summary>
		private static readonly StorageSize SCOPE_BYTES_THRESHOLD = new StorageSize(256);

		/// <summary>
		/// Identifies a snapshot by state name and platform, so that LoadAllocationTable keeps just
		/// one snapshot per pair.
		/// </summary>
		private struct SnapshotCoordinates
		{
			public RENNOTIX.Tools.G2Utility.TargetPlatform targetPlatform;
			public string streamingStateName;
		}

		/// <summary>
		/// The &amp;&amp; stops evaluation early, so a ResourceID is constructed only from a string
		/// that has already passed the validity check.
		/// </summary>
		private static bool IsValidDerivedResourceID(string s)
		{
			return ResourceID.IsValidResourceID(s, true) && new ResourceID(s).IsDerived;
		}
	}
}
