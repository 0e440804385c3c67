/*
 * Builds and maintains a graph of wrapper nodes over scene entities. It links streaming state
 * managers to their states, states to streaming roots, roots to their streamable descendants, and
 * streamables to the entities they include. Three bidirectional multimaps remember these relations
 * so links can be rebuilt when one end is recreated, and nodeMap holds one node per entity. Edits
 * to entities are handled by removing and re-adding the affected entities, and node changes reach
 * the binding through UpdateNodeStates.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.TypeSystem;
namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public sealed class StreamingStateTracker
	{
		public StreamingStateTracker(IStreamingStateBinding stateBinding)
		{
			this.stateBinding = stateBinding;
		}

		/// <summary>
		/// Drops all nodes and relations and rebuilds them from the full entity list.
		/// </summary>
		public void Init(IEnumerable<Entity> allEntities)
		{
			nodeMap.Clear();
			managerToStateMap.Clear();
			stateToRootMap.Clear();
			includingToIncludedMap.Clear();
			OnEntitiesAdded(allEntities);
		}

		public int GetManagedStreamingStateCount()
		{
			return GetManagedStreamingStates().Count();
		}

		public IEnumerable<Entity> GetManagedStreamingStates()
		{
			return nodeMap.Values.Where(node => node.IsManagedStreamingState).Select(node => node.Entity);
		}

		public static bool IsStreaming(Entity entity)
		{
			return EntitySubsetUtil.BelongsToSubset(entity.Attributes, "Streamable");
		}

		/// <summary>
		/// Returns null for an entity the tracker never wrapped.
		/// </summary>
		public IStreamingStateTrackerNode GetNode(Entity entity)
		{
			StreamingStateTrackerNode node;
			nodeMap.TryGetValue(entity, out node);
			return node;
		}

		/// <summary>
		/// The five passes must run in this order. States are flagged using managerToStateMap,
		/// which the first pass fills, and the last pass relies on includingToIncludedMap, which
		/// the fourth pass fills. In pass two stateToRootMap is empty during a full build, so
		/// MapLinks only matters when a root is re-added while its states are still recorded.
		/// </summary>
		public void OnEntitiesAdded(IEnumerable<Entity> allEntities)
		{
			// Wrap all state managers, map their children to them.
			foreach (var e in allEntities)
			{
				if (Validator.EntitySupportsContract(e, "StreamingStateManager"))
				{
					var entityNode = Wrap(e);
					entityNode.IsStreamingStateManager = true;
					var states = GetReferencedEntities(e, "m_StreamingStates");
					foreach (var state in Wrap(states))
					{
						state.HasStreamingStateManager = true;
					}
					managerToStateMap.AddRange(e, states);
				}
			}

			// Wrap all streaming roots, map their descendants to them, map them also from streaming states later.
			foreach (var e in allEntities)
			{
				if (Validator.EntitySupportsContract(e, "StreamingRoot"))
				{
					var entityNode = Wrap(e);
					entityNode.IsStreamingRoot = true;
					MapLinks(stateToRootMap, entityNode);

					var streamableDescendants = new List<Entity>();
					GetStreamableDescendants(e, streamableDescendants);

					entityNode.AddOutgoingNodes(Wrap(streamableDescendants));

					foreach (var desc in Wrap(streamableDescendants))
					{
						desc.Root = entityNode;
					}
				}
			}

			// Wrap all state entities, map their roots to them.
			foreach (var e in allEntities)
			{
				if (Validator.EntitySupportsContract(e, "StreamingState"))
				{
					var entityNode = Wrap(e);
					entityNode.IsStreamingState = true;
					// Recomputed from the map rather than assumed, because a state re-added on its
					// own must keep the flag set by a manager that was not re-added.
					entityNode.HasStreamingStateManager = managerToStateMap.ContainsValue(e);

					var roots = GetReferencedEntities(e, "m_StreamingRoots");

					entityNode.AddOutgoingNodes(Wrap(roots));

					stateToRootMap.AddRange(e, roots);
				}
			}

			// Wrap all streamables, map them to all their includes, unless they are included by another streamable.
			// Map them also to their root, and the root to them.
			foreach (var e in allEntities)
			{
				if (IsStreaming(e))
				{
					var entityNode = Wrap(e);
					entityNode.IsStreamableEntity = true;

					var references = new List<Entity>(GetIncludedEntities(e));

					// Includes that have streamable-include properties of their own get no edge
					// here, though every include is still recorded in the map.
					entityNode.AddOutgoingNodes(Wrap(GetNonIncludingEntities(references)));
					includingToIncludedMap.AddRange(e, references);

					// A streamable with a StreamingRoot ancestor gets that root as its Root and
					// becomes one of its outgoing nodes; a streamable that is itself the root is
					// skipped.
					var root = FindRoot(e);
					if ((root != null) && (root != e))
					{
						var rootNode = Wrap(root);
						entityNode.Root = rootNode;
						rootNode.AddOutgoingNodes(ListUtil.GetSingleElementList(entityNode));
					}
				}
			}

			// Map all entities included from a streamable to the streamable, unless this streamable includes 
			// another streamable.
			foreach (var e in allEntities)
			{
				if (IsIncludedEntity(e))
				{
					var entityNode = Wrap(e);
					// Includes that have streamable-include properties of their own are not linked
					// back from the streamables that include them.
					if (!HasStreamableIncludeProperty(e))
					{
						MapLinks(includingToIncludedMap, entityNode);
					}
				}
			}
		}

		/// <summary>
		/// Disposes and unwraps each tracked entity, then removes it from the relation maps that
		/// match its roles.
		/// </summary>
		public void OnEntitiesRemoved(IEnumerable<Entity> allEntities)
		{
			foreach (var entity in allEntities)
			{
				StreamingStateTrackerNode node;
				if (nodeMap.TryGetValue(entity, out node))
				{
					node.Dispose();
					nodeMap.Remove(entity);

					if (node.IsStreamableEntity) includingToIncludedMap.Remove(entity);
					if (node.IsStreamingState) stateToRootMap.Remove(entity);
					if (node.IsStreamingStateManager)
					{
						var list = managerToStateMap[entity];
						managerToStateMap.Remove(entity);
						foreach (var streamingState in list)
						{
							// A state keeps its manager flag if any remaining manager still lists
							// it.
							Wrap(streamingState).HasStreamingStateManager = managerToStateMap.ContainsValue(streamingState);
						}
					}
				}
			}
		}

		/// <summary>
		/// Moving can change which StreamingRoot or NonStreamingRoot lies above an entity, so the
		/// moved entities are rebuilt.
		/// </summary>
		public void OnEntitiesMoved(Entity oldParent, Entity newParent, IEnumerable<Entity> allEntities)
		{
			Recreate(allEntities);
		}

		public void OnEntityReferenceChanged(Entity entity, string propertyName)
		{
			if (Validator.EntitySupportsContract(entity, "StreamingStateManager") && propertyName == "m_StreamingStates")
			{
				Recreate(entity);
			}
			else if (Validator.EntitySupportsContract(entity, "StreamingState") && propertyName == "m_StreamingRoots")
			{
				Recreate(entity);
			}
			else if (entity.HasPropertyInfo(propertyName))
			{
				var prInfo = entity.GetPropertyInfo(propertyName);
				if (prInfo.IsStreamableInclude)
				{
					Recreate(entity);
				}
			}
		}

		public void OnEntityInterfaceChanged(Entity entity)
		{
			Recreate(entity);
		}

		private void Recreate(Entity entity)
		{
			Recreate(new[] {entity});
		}

		/// <summary>
		/// Removal runs first so the old node is disposed and its relations are cleared before
		/// fresh ones are built.
		/// </summary>
		private void Recreate(IEnumerable<Entity> entities)
		{
			OnEntitiesRemoved(entities);
			OnEntitiesAdded(entities);
		}

		private void MapLinks(BiDiMultiMap<Entity, Entity> map, StreamingStateTrackerNode dstNode)
		{
			foreach (var srcNode in Wrap(map.GetKeys(dstNode.Entity)))
			{
				srcNode.AddOutgoingNodes(ListUtil.GetSingleElementList(dstNode));
			}
		}

		/// <summary>
		/// Creates a node on first request and caches it, so every pass that wraps the same entity
		/// adds flags and edges to one shared node.
		/// </summary>
		private StreamingStateTrackerNode Wrap(Entity entity)
		{
			StreamingStateTrackerNode result;
			if (nodeMap.TryGetValue(entity, out result)) return result;
			return nodeMap[entity] = new StreamingStateTrackerNode(this, entity);
		}

		/// <summary>
		/// The Select is lazy, so nodes are created only as the result is enumerated.
		/// </summary>
		private IEnumerable<StreamingStateTrackerNode> Wrap(IEnumerable<Entity> entities)
		{
			return entities.Select(entity => Wrap(entity));
		}

		private static bool HasStreamableIncludeProperty(Entity entity)
		{
			return entity.PropertyInfos.Any(pi => pi.IsStreamableInclude);
		}

		private bool IsIncludedEntity(Entity startEntity)
		{
			return includingToIncludedMap.ContainsValue(startEntity);
		}

		private static IEnumerable<Entity> GetNonIncludingEntities(IEnumerable<Entity> entities)
		{
			return entities.Where(entity => !HasStreamableIncludeProperty(entity));
		}

		private static IEnumerable<Entity> GetIncludedEntities(Entity includingEntity)
		{
			var result = new Set<Entity>();
			foreach (var p in includingEntity.PropertyInfos)
			{
				if (p.IsStreamableInclude)
				{
					foreach (var e in GetReferencedEntities(includingEntity, p.Name))
					{
						result.Add(e);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Walks up from the entity itself. For scene &gt; R (StreamingRoot) &gt; A &gt; B,
		/// FindRoot(B) returns R; if A were a NonStreamingRoot, or the walk reached the scene
		/// first, the result is null.
		/// </summary>
		private static Entity FindRoot(Entity startEntity)
		{
			var rootEntity = startEntity.Scene;
			var entity = startEntity;
			while (true)
			{
				if (Validator.EntitySupportsContract(entity, "StreamingRoot"))
				{
					return entity;
				}

				if ((entity == rootEntity) || Validator.EntitySupportsContract(entity, "NonStreamingRoot"))
				{
					break;
				}

				entity = entity.Parent;
			}

			return null;
		}

		/// <summary>
		/// Searches depth-first and skips any child that is a StreamingRoot or NonStreamingRoot,
		/// along with its whole subtree, but keeps searching below non-streamable children.
		/// </summary>
		private static void GetStreamableDescendants(Entity rootEntity, ICollection<Entity> streamableDescendants)
		{
			foreach (var child in rootEntity.Children)
			{
				if (!Validator.EntitySupportsContract(child, "StreamingRoot") &&
				    !Validator.EntitySupportsContract(child, "NonStreamingRoot"))
				{
					if (IsStreaming(child))
					{
						streamableDescendants.Add(child);
					}
					GetStreamableDescendants(child, streamableDescendants);
				}
			}
		}

		/// <summary>
		/// References that the scene cannot resolve are dropped, so the list may be shorter than
		/// the property value.
		/// </summary>
		private static List<Entity> GetReferencedEntities(Entity entity, string propertyName)
		{
			var scene = entity.Scene;
			object val;
			if (!entity.TryGetPropertyValue(propertyName, out val))
			{
				G2Debug.Fail(string.Format("Failed to read {0} property of streaming state entity.", propertyName));
			}
			var references = (List<EntityReference>) val;
			var rootEntities = new List<Entity>();
			foreach (var entityReference in references)
			{
				var referencedEntity = scene.FindEntity(entityReference);
				if (null != referencedEntity) rootEntities.Add(referencedEntity);
			}
			return rootEntities;
		}
		
		internal void UpdateNodeStates(StreamingStateTrackerNode node, StreamingStateTrackerNodeChange change)
		{
			// Nodes with a non-streamable ancestor are reported with a null root.
			var root = !node.HasNonStreamableAncestor ? node.Root : null;
			stateBinding.UpdateStreamingStateReferences(node.Entity, change.StreamingStatesChange, root != null ? root.Entity : null);
		}

		private readonly BiDiMultiMap<Entity, Entity> managerToStateMap = new BiDiMultiMap<Entity, Entity>();
		private readonly BiDiMultiMap<Entity, Entity> stateToRootMap = new BiDiMultiMap<Entity, Entity>();
		private readonly BiDiMultiMap<Entity, Entity> includingToIncludedMap = new BiDiMultiMap<Entity, Entity>();
		private readonly Dictionary<Entity, StreamingStateTrackerNode> nodeMap = new Dictionary<Entity, StreamingStateTrackerNode>();
		private readonly IStreamingStateBinding stateBinding;
	}
}
