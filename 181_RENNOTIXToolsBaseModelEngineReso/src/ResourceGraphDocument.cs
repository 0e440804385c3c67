/*
 * Holds a resource graph read from or written to XML: resource nodes, entity nodes, streaming
 * states and metric descriptions under one ResourceGraph root. It builds lookup maps from these
 * lists, such as ID to node, referenced ID to the nodes that reference it, and entity ID to
 * display name. AddToRuntimeResourceList turns the document into runtime graph nodes in a fixed
 * order. First it resolves metric descriptions. Then it sorts resource nodes into modules, valid
 * static resources and omitted IDs, attaches entities and modules, fills in resource data, and
 * finally sets user links. All nodes made in one call share one GlobalResourceGraphState, and the
 * omitted-ID set keeps references to skipped nodes from being reported as missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;
using RuntimeResourceReference = RENNOTIX.Base.Model.EngineResourceGraph.ResourceReference;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile
{
	/// <summary>
	/// Each list property carries XmlElement without a wrapper, so its items appear as repeated
	/// Node, Entity, StreamingState or MetricDescription elements directly under this root.
	/// </summary>
	[XmlRoot("ResourceGraph")]
	public sealed class ResourceGraphDocument
	{
		public ResourceGraphDocument()
		{
		}

		[XmlAttribute]
		public int Version { get; set; }

		[XmlAttribute]
		public int AutobuildID { get; set; }

		[XmlAttribute]
		public int ErrorCount { get; set; }

		[XmlAttribute]
		public int WarningCount { get; set; }

		/// <summary>
		/// Not serialized directly; the SceneID attribute goes through SerializableSceneID, which
		/// maps null to null in both directions.
		/// </summary>
		[XmlIgnore]
		public ResourceID SceneID
		{
			get
			{
				return sceneID;
			}
			set
			{
				sceneID = value;
			}
		}

		[XmlAttribute("SceneID")]
		public string SerializableSceneID
		{
			get
			{
				return sceneID != null ? sceneID.ToString() : null;
			}
			set
			{
				sceneID = value != null ? value.AsResourceID() : null;
			}
		}

		[XmlElement("Node")]
		public List<ResourceNode> Resources
		{
			get { return resources; }
			set { resources = value; }
		}

		[XmlElement("Entity")]
		public List<EntityNode> Entities
		{
			get { return entities; }
			set { entities = value; }
		}


		[XmlElement("StreamingState")]
		public List<StreamingStateInfo> StreamingStates
		{
			get { return streamingStates; }
			set { streamingStates = value; }
		}


		[XmlElement("MetricDescription")]
		public List<SerializableMetricDescription> SerializableMetricDescriptions
		{
			get { return serializableMetricDescriptions; }
			set { serializableMetricDescriptions = value; }
		}


		/// <summary>
		/// ToDictionary throws if two resource nodes share an ID.
		/// </summary>
		public Dictionary<ResourceID, ResourceNode> GetNodeMap()
		{
			return resources.ToDictionary(node => node.ID);
		}


		/// <summary>
		/// Only entities listed in Entities get a path. A streaming state whose entity has no
		/// EntityNode has no entry. The EntityID.Empty key is then set to "Non-streamable",
		/// replacing any existing value for it.
		/// </summary>
		public Dictionary<EntityID, string> GetStreamingStateEntityPaths()
		{
			Set<EntityID> streamingStateEntities = new Set<EntityID>(StreamingStates.Select(info => info.StreamingStateEntity));
			Dictionary<EntityID, string> entityPaths = GetEntityPaths(streamingStateEntities.Contains);
			entityPaths[EntityID.Empty] = "Non-streamable";
			return entityPaths;
		}


		private Dictionary<EntityID, string> GetEntityPaths(Predicate<EntityID> include)
		{
			// Filters Entities by the predicate and maps ID to Path; two included entities with
			// the same ID make ToDictionary throw.
			return Entities.Where(node => include(node.ID)).ToDictionary(node => node.ID, node => node.Path);
		}

		/// <summary>
		/// Reverse index from a referenced ID to the nodes that reference it. A node that
		/// references the same ID twice appears twice in that list, and IDs nobody references have
		/// no key.
		/// </summary>
		public Dictionary<ResourceID, List<ResourceNode>> BuildReferencingNodesMap()
		{
			Dictionary<ResourceID, List<ResourceNode>> map = new Dictionary<ResourceID, List<ResourceNode>>();
			foreach (ResourceNode node in resources)
			{
				foreach (ResourceReference reference in node.References)
				{
					if (!map.ContainsKey(reference.ID))
					{
						map.Add(reference.ID, new List<ResourceNode>());
					}
					map[reference.ID].Add(node);
				}
			}
			return map;
		}

		/// <summary>
		/// Same reverse index as BuildReferencingNodesMap, built from entity nodes instead of
		/// resource nodes.
		/// </summary>
		public Dictionary<ResourceID, List<EntityNode>> BuildReferencingEntitiesMap()
		{
			Dictionary<ResourceID, List<EntityNode>> map = new Dictionary<ResourceID, List<EntityNode>>();
			foreach (EntityNode entityNode in entities)
			{
				foreach (ResourceReference reference in entityNode.References)
				{
					if (!map.ContainsKey(reference.ID))
					{
						map.Add(reference.ID, new List<EntityNode>());
					}
					map[reference.ID].Add(entityNode);
				}
			}
			return map;
		}


		public Dictionary<EntityID, string> GetPartitionEntityNames()
		{
			// start with the streaming state entities so that chunks are named after them in the case where a chunk has no template root entity
			Dictionary<EntityID, string> entityPaths = GetStreamingStateEntityPaths();

			// Template root paths are written after the streaming state paths, so when an ID is
			// both, the template root path wins.
			Set<EntityID> templateRootEntities = new Set<EntityID>();
			foreach (EntityNode entityNode in Entities.Where(entityNode => entityNode.TemplateRootEntity != null))
			{
				templateRootEntities.Add(entityNode.TemplateRootEntity);
			}
			foreach (KeyValuePair<EntityID, string> item in GetEntityPaths(templateRootEntities.Contains))
			{
				entityPaths[item.Key] = item.Value;
			}

			// Keeps the text after the last backslash, for example A\B\Gate gives Gate. With no
			// backslash, LastIndexOf returns -1, so the whole string is kept, as with
			// "Non-streamable".
			return entityPaths.ToDictionary(item => item.Key, item => item.Value.Substring(item.Value.LastIndexOf("\\") + 1));
		}


		public Dictionary<EntityID, string> GetStreamingStateEntityNames()
		{
			return GetStreamingStateEntityPaths().ToDictionary(item => item.Key, item => item.Value.Substring(item.Value.LastIndexOf("\\") + 1));
		}


		/// <summary>
		/// Keyed by streaming state entity, so two StreamingStateInfo entries for the same entity
		/// make ToDictionary throw.
		/// </summary>
		public Dictionary<EntityID, string> GetStreamingStateRuntimeNames()
		{
			return StreamingStates.ToDictionary(info => info.StreamingStateEntity, info => info.Name);
		}


		public RuntimeResourceList GetRuntimeResourceList(ICollection<ErrorMessage> errors, ResourceTypePoolInfo poolInfo, TargetPlatform targetPlatform)
		{
			// Starts from an empty list, so the result holds only nodes from this document.
			RuntimeResourceList list = new RuntimeResourceList();
			AddToRuntimeResourceList(list, errors, poolInfo);
			return list;
		}


		/// <summary>
		/// The order matters. Static resource nodes must be in the list before any attach step,
		/// because ResolveReferences looks targets up in it. The nodes snapshot is taken before
		/// entity and module nodes are created; those go only into nodes, never into the list, so
		/// they cannot be reference targets. UpdateUsers comes after every attach step.
		/// </summary>
		public void AddToRuntimeResourceList(RuntimeResourceList list, ICollection<ErrorMessage> errors, ResourceTypePoolInfo poolInfo)
		{
			Dictionary<string, MetricDescription> metricDescriptions = new Dictionary<string, MetricDescription>();
			foreach (SerializableMetricDescription serializableMetricDescription in SerializableMetricDescriptions)
			{
				AddMetricDescription(metricDescriptions, serializableMetricDescription);
			}

			List<ResourceNode> modules = new List<ResourceNode>();
			List<ResourceNode> resources = new List<ResourceNode>();
			Set<ResourceID> omittedResources = new Set<ResourceID>();

			list.BeginInit();
			// One shared state sized by the number of streaming states, passed to every node
			// created in this call.
			GlobalResourceGraphState globalResourceGraphState = new GlobalResourceGraphState(StreamingStates.Count);
			AddResourceNodes(list, errors, modules, resources, omittedResources, globalResourceGraphState);

			List<IRuntimeResourceGraphNode> nodes = new List<IRuntimeResourceGraphNode>(list.Items.Cast<IRuntimeResourceGraphNode>());
			AttachEntities(list, errors, omittedResources, nodes, globalResourceGraphState);
			AttachModules(list, errors, modules, omittedResources, nodes, globalResourceGraphState);
			AttachResources(list, errors, resources, omittedResources, metricDescriptions, poolInfo);
			UpdateUsers(nodes);

			list.EndInit();
		}


		/// <summary>
		/// Recursing into BasedOnName first ensures a base description is already in the map when
		/// ToMetricDescription looks it up by name. For example, if B is based on A and B comes
		/// first, A is added, then B, and A is skipped when reached later. Single throws unless
		/// exactly one description has the base name.
		/// </summary>
		private void AddMetricDescription(Dictionary<string, MetricDescription> metricDescriptions, SerializableMetricDescription serializableMetricDescription)
		{
			if (serializableMetricDescription.Name != null && metricDescriptions.ContainsKey(serializableMetricDescription.Name))
			{
				return;
			}
			string basedOnName = serializableMetricDescription.BasedOnName;
			if (basedOnName != null)
			{
				AddMetricDescription(metricDescriptions, SerializableMetricDescriptions.Single(md => md.Name == basedOnName));
			}
			metricDescriptions.Add(serializableMetricDescription.Name, serializableMetricDescription.ToMetricDescription(name => metricDescriptions[name]));
		}


		/// <summary>
		/// Modules are held back for AttachModules and marked omitted, since they never become
		/// static nodes in the list. Only derived, non-empty IDs whose extension names a platform
		/// become static nodes. Anything else draws a warning and is marked omitted, so references
		/// to it are dropped silently.
		/// </summary>
		private void AddResourceNodes(RuntimeResourceList list, ICollection<ErrorMessage> errors, List<ResourceNode> modules, List<ResourceNode> resources, Set<ResourceID> omittedResources, GlobalResourceGraphState globalResourceGraphState)
		{
			foreach (ResourceNode srcNode in Resources)
			{
				if (srcNode.IsModule)
				{
					modules.Add(srcNode);
					omittedResources.Add(srcNode.ID);
				}
				else if (srcNode.ID.IsDerived && !srcNode.ID.IsEmpty && srcNode.ID.PlatformFromExtension != "")
				{
					StaticRuntimeResourceNode node = new StaticRuntimeResourceNode(srcNode.ID, srcNode.IsRoot, globalResourceGraphState);
					list.Add(node);
					resources.Add(srcNode);
				}
				else
				{
					errors.Add(new ErrorMessage("Resource ID is non-derived, empty, or has an invalid platform.", new ResourceOrigin(srcNode.ID), Severity.Warning));
					omittedResources.Add(srcNode.ID);
				}
			}
		}


		private void AttachEntities(RuntimeResourceList list, ICollection<ErrorMessage> errors, Set<ResourceID> omittedResources, ICollection<IRuntimeResourceGraphNode> nodes, GlobalResourceGraphState globalResourceGraphState)
		{
			// Maps each member entity to every streaming state entity that lists it, so an entity
			// in two states gets both.
			Dictionary<EntityID, List<EntityID>> partitionMap = new Dictionary<EntityID, List<EntityID>>();
			foreach (StreamingStateInfo info in StreamingStates)
			{
				foreach (EntityID memberEntityID in info.Members)
				{
					List<EntityID> memberOf = partitionMap.GetValueOrAddNew(memberEntityID);
					memberOf.Add(info.StreamingStateEntity);
				}
			}

			foreach (EntityNode srcNode in Entities)
			{
				StaticEntityNode node = new StaticEntityNode(srcNode.ID, srcNode.Path, srcNode.Streamable, globalResourceGraphState);

				DiffList<EntityID> partitions = null;
				EntityID streamingRootEntity = null;
				bool setStreamingRootEntity = false;
				List<EntityID> partitionList;
				// Entities in no streaming state pass null partitions, with setStreamingRootEntity
				// false, so their streaming root is not set.
				if (partitionMap.TryGetValue(srcNode.ID, out partitionList))
				{
					partitions = DiffListUtil.AddRange(partitionList);
					streamingRootEntity = srcNode.StreamingRootEntity;
					setStreamingRootEntity = true;
				}
				node.UpdateStreamingStates(partitions, streamingRootEntity, setStreamingRootEntity, srcNode.TemplateRootEntity, true);

				List<RuntimeResourceReference> references = ResolveReferences(list, errors, omittedResources, node, srcNode);
				node.References.Replace(references);

				nodes.Add(node);
			}
		}


		private void AttachModules(RuntimeResourceList list, ICollection<ErrorMessage> errors, List<ResourceNode> modules, Set<ResourceID> omittedResources, ICollection<IRuntimeResourceGraphNode> nodes, GlobalResourceGraphState globalResourceGraphState)
		{
			foreach (ResourceNode srcNode in modules)
			{
				ModuleNode node = new ModuleNode(srcNode.ID, globalResourceGraphState);

				List<RuntimeResourceReference> references = ResolveReferences(list, errors, omittedResources, node, srcNode);
				node.References.Replace(references);

				nodes.Add(node);
			}
		}


		/// <summary>
		/// The list lookup can return null, and such nodes are skipped. A negative DataSize only
		/// adds a warning and leaves the node without an Update. A positive size forces Success to
		/// true, while zero keeps the Success read from the document.
		/// </summary>
		private static void AttachResources(RuntimeResourceList list, ICollection<ErrorMessage> errors, List<ResourceNode> resources, Set<ResourceID> omittedResources, Dictionary<string, MetricDescription> metricDescriptions, ResourceTypePoolInfo poolInfo)
		{
			foreach (ResourceNode srcNode in resources)
			{
				StaticRuntimeResourceNode node = (StaticRuntimeResourceNode)list[srcNode.ID];
				if (node != null)
				{
					List<RuntimeResourceReference> references = ResolveReferences(list, errors, omittedResources, node, srcNode);
					if (srcNode.DataSize >= 0)
					{
						if (srcNode.DataSize > 0)
						{
							srcNode.Success = true;
						}

						StorageSize dataSize = new StorageSize(srcNode.DataSize);
						TargetPlatform platform = Singleton<TargetPlatformFactory>.Instance[srcNode.ID.PlatformFromExtension];
						Dictionary<MetricDescription, object> metrics = new Dictionary<MetricDescription, object>();
						foreach (KeyValuePair<string, object> item in srcNode.Metrics)
						{
							// Every metric key must name a resolved description, or the indexer
							// throws.
							metrics.Add(metricDescriptions[item.Key], item.Value);
						}
						// Gives PoolMetrics the resource's platform, type and size so it can add
						// pool metrics the node lacks.
						PoolMetrics.AddPoolMetricsIfMissing(poolInfo, metrics, platform.ID, srcNode.Type, dataSize);

						node.Update(dataSize, srcNode.PackTime, srcNode.Type, srcNode.Success, srcNode.ErrorMessage, metrics, references);
					}
					else
					{
						errors.Add(new ErrorMessage(String.Format("Invalid data size: {0}", srcNode.DataSize), new ResourceOrigin(srcNode.ID), Severity.Warning));
					}
				}
			}
		}

		/// <summary>
		/// Inverts all references into target-to-references lists. getRelated returns a node's
		/// users that are resource nodes, so entity sources shape no graph edges but still land in
		/// the user lists. Nodes are updated in the graph's depth-first order, and only nodes with
		/// users are touched.
		/// </summary>
		private static void UpdateUsers(IEnumerable<IRuntimeResourceGraphNode> nodes)
		{
			Dictionary<IRuntimeResourceNode, DiffList<RuntimeResourceReference>> userMap = new Dictionary<IRuntimeResourceNode, DiffList<RuntimeResourceReference>>();
			foreach (IRuntimeResourceGraphNode node in nodes)
			{
				foreach (RuntimeResourceReference reference in node.References)
				{
					userMap.GetValueOrAddNew(reference.Target).Add(reference);
				}
			}

			Func<IRuntimeResourceNode, IEnumerable<IRuntimeResourceNode>> getRelated = node =>
			{
				DiffList<RuntimeResourceReference> diffList;
				if (userMap.TryGetValue(node, out diffList))
				{
					return diffList.Added.Where(reference => reference.Source is IRuntimeResourceNode).Select(reference => (IRuntimeResourceNode)reference.Source);
				}
				return new IRuntimeResourceNode[0];
			};

			DirectedGraph<IRuntimeResourceNode> graph = new DirectedGraph<IRuntimeResourceNode>(nodes.OfType<IRuntimeResourceNode>(), getRelated);
			IEnumerable<IRuntimeResourceNode> orderedNodes = graph.GetNodesOrderedDepthFirst();
			foreach (IRuntimeResourceNode node in orderedNodes)
			{
				DiffList<RuntimeResourceReference> userDiffList;
				if (userMap.TryGetValue(node, out userDiffList))
				{
					node.UpdateUsers(userDiffList);
				}
			}
		}

		/// <summary>
		/// Targets are looked up only among nodes in the list. A hit becomes a runtime reference
		/// that keeps the install-time flag and streaming policy. A miss on an omitted ID, such as
		/// a module, is dropped without a message, and any other miss adds a "Missing reference"
		/// warning against the source node.
		/// </summary>
		private static List<RuntimeResourceReference> ResolveReferences(RuntimeResourceList list, ICollection<ErrorMessage> errors, Set<ResourceID> omittedResources, IRuntimeResourceGraphNode dstNode, ResourceGraphNode srcNode)
		{
			List<RuntimeResourceReference> references = new List<RuntimeResourceReference>();
			foreach (ResourceReference srcReference in srcNode.References)
			{
				StaticRuntimeResourceNode referencedNode = (StaticRuntimeResourceNode)list[srcReference.ID];
				if (referencedNode != null)
				{
					RuntimeResourceReference dstReference = new RuntimeResourceReference(dstNode, referencedNode, srcReference.IsInstallTime, srcReference.StreamingPolicy);
					references.Add(dstReference);
				}
				else if (!omittedResources.Contains(srcReference.ID))
				{
					errors.Add(new ErrorMessage(String.Format("Missing reference {0}.", srcReference.ID), GetOrigin(srcNode), Severity.Warning));
				}
			}
			return references;
		}

		/// <summary>
		/// Entities are reported by their ID string and resources by a ResourceOrigin; any other
		/// node type fails the debug check and yields null.
		/// </summary>
		private static IErrorMessageOrigin GetOrigin(ResourceGraphNode srcNode)
		{
			if (srcNode is EntityNode)
			{
				return new StringOrigin(((EntityNode)srcNode).ID.ToString());
			}
			if (srcNode is ResourceNode)
			{
				return new ResourceOrigin(((ResourceNode)srcNode).ID);
			}
			G2Debug.Fail("Unknown node type.");
			return null;
		}


		/// <summary>
		/// Initialized to empty lists, so a new document can be iterated by every method without
		/// null checks.
		/// </summary>
		private List<SerializableMetricDescription> serializableMetricDescriptions = new List<SerializableMetricDescription>();
		private List<StreamingStateInfo> streamingStates = new List<StreamingStateInfo>();
		private List<EntityNode> entities = new List<EntityNode>();

		private ResourceID sceneID;

		private List<ResourceNode> resources = new List<ResourceNode>();
	}
}
