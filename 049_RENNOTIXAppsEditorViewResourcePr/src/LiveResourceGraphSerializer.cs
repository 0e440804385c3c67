/*
 * Converts a live runtime resource list into a ResourceGraphDocument. The constructor does all the
 * collecting in one pass over the list. Each resource node becomes a ResourceNode with its
 * metrics, and modules found among resource users become root module nodes. Entity users are
 * gathered and then turned into streaming-state records and entity nodes. CreateDocument only
 * packages the filled dictionaries, so calling it again builds new lists from the same content.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using EntityNode = RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.EntityNode;

using RENNOTIX.Editor.Services;

using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using TimeSpan = System.TimeSpan;

using RENNOTIX.Tools.Editor.Model;


namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    /// <summary>
    /// Delivers a ResourceGraphDocument from a RuntimeResourceList.
    /// </summary>
    public class LiveResourceGraphSerializer
    {
        private readonly ResourceID sceneID;
        /// <summary>
        /// Holds only the pool metric descriptions for which at least one resource had a non-null
        /// value; these are written into the document.
        /// </summary>
        private readonly Set<MetricDescription> metricDescriptions = new Set<MetricDescription>();
        /// <summary>
        /// Keyed by the streaming-state entity's own ID; AddEntity later appends member entity IDs
        /// to these records.
        /// </summary>
        private readonly Dictionary<EntityID, StreamingStateInfo> streamingStateInfos = new Dictionary<EntityID, StreamingStateInfo>();
        private readonly Dictionary<EntityID, EntityNode> entityNodes = new Dictionary<EntityID,EntityNode>();
        /// <summary>
        /// Kept apart from resourceNodes so a module used by many resources is added once;
        /// CreateDocument lists modules after the plain resources.
        /// </summary>
        private readonly Dictionary<ResourceID, ResourceNode> moduleNodes = new Dictionary<ResourceID,ResourceNode>();
        private readonly Dictionary<ResourceID, ResourceNode> resourceNodes = new Dictionary<ResourceID, ResourceNode>();

        public LiveResourceGraphSerializer( RuntimeResourceList list, ResourceID sceneID )
        {
            this.sceneID = sceneID;

            // This local map shadows the entityNodes field; keying by ID collapses an entity that
            // uses several resources into a single entry.
            Dictionary<EntityID, LiveEntityNode> entityNodes = new Dictionary<EntityID, LiveEntityNode>();
            foreach( LiveRuntimeResourceNode node in list.Items )
            {
                foreach( var reference in node.Users )
                {
                    // Users that are neither live entities nor modules are ignored.
                    if( reference.Source is LiveEntityNode )
                    {
                        LiveEntityNode entityNode = (LiveEntityNode)reference.Source;
                        entityNodes[ entityNode.ID ] = entityNode;
                    }
                    else if( reference.Source is ModuleNode )
                        AddModule( (ModuleNode)reference.Source );
                }

                // Dictionary.Add inside AddResource throws if the list holds two nodes with the
                // same ID.
                AddResource( node, list.GetMetrics( node.ID ) );
            }

            // Streaming states must be registered before any entity is added, because AddEntity
            // only records membership in states already present in streamingStateInfos.
            foreach( LiveEntityNode entity in entityNodes.Values )
            {
                if( Validator.EntitySupportsContract( entity.Entity, "StreamingState" ) )
                    AddStreamingState( entity );
            }
            
            foreach( LiveEntityNode entity in entityNodes.Values )
            {
                AddEntity( entity );
            }
        }

        public ResourceGraphDocument CreateDocument()
        {
            // Resources come first, then modules; both share the ResourceNode type in the output
            // list.
            List<ResourceNode> resources = new List<ResourceNode>(resourceNodes.Values);
            resources.AddRange( moduleNodes.Values );

            ResourceGraphDocument document = new ResourceGraphDocument
            {
                Version = 11,
                SceneID = sceneID,
                Resources = resources,
                Entities = entityNodes.Values.ToList(),
                StreamingStates = streamingStateInfos.Values.ToList(),
                AutobuildID = -1,
                SerializableMetricDescriptions = metricDescriptions.Select(
                    md => new SerializableMetricDescription( md ) ).ToList()
            };

            return document;
        }

        /// <summary>
        /// Builds the file-model node for one entity, copies its references and records it as a
        /// member of each known streaming state it lists. A second call with the same ID does
        /// nothing.
        /// </summary>
        private void AddEntity( LiveEntityNode entityNode )
        {
            if( entityNodes.ContainsKey( entityNode.ID ) )
                return;

            // TemplateRootEntity takes the first key of TemplateRoots, or the default EntityID
            // when there are none.
            EntityNode node = new EntityNode
            {
                ID                  = entityNode.ID,
                Path                = entityNode.Path,
                Streamable          = EntitySubsetUtil.BelongsToSubset( entityNode.Entity.Attributes, "Streamable" ),
                StreamingRootEntity = entityNode.StreamingRootID,
                TemplateRootEntity = entityNode.TemplateRoots.Keys.FirstOrDefault()
            };

            AddReferences( node, entityNode.References );

            entityNodes.Add( entityNode.ID, node );

            // States whose entity is not among the collected users, or lacks the StreamingState
            // contract, are skipped.
            foreach( EntityID stateRef in entityNode.StreamingStates.Keys )
            {
                StreamingStateInfo stateInfo;
                if( streamingStateInfos.TryGetValue( stateRef, out stateInfo ) )
                    stateInfo.Members.Add( entityNode.ID );
            }
        }

        /// <summary>
        /// Name is read from the entity's initial m_Name value; the cast throws if that value is
        /// neither a string nor null. Members are filled in later by AddEntity.
        /// </summary>
        private void AddStreamingState( LiveEntityNode streamingStateNode )
        {
            StreamingStateInfo info = new StreamingStateInfo
            {
                StreamingStateEntity = streamingStateNode.ID,
                Name = (string)streamingStateNode.Entity.GetInitialPropertyValue( "m_Name" )
            };

            // The constructor passes each distinct entity once, so this Add never sees a repeated
            // key.
            streamingStateInfos.Add(streamingStateNode.ID, info);
        }

        private void AddModule( ModuleNode moduleNode )
        {
            if( moduleNodes.ContainsKey( moduleNode.ID ) )
                return;

            // Modules are always marked as roots and modules, whatever the ModuleNode holds.
            ResourceNode node = new ResourceNode{ ID = moduleNode.ID, IsRoot = true, IsModule = true };

            AddReferences( node, moduleNode.References );

            moduleNodes.Add( moduleNode.ID, node );
        }

        /// <summary>
        /// Each metric is copied only when it is present and not an ITypedNull, so a missing value
        /// leaves the ResourceNode's default in place.
        /// </summary>
        private void AddResource( IRuntimeResourceNode node, IDictionary<MetricDescription, object> metrics )
        {
            ResourceNode resourceNode = new ResourceNode();

            resourceNode.ID = node.ID;
            resourceNode.IsRoot = node.IsRoot;

            object val;
            if( metrics.TryGetValue( RuntimeResourceNode.PACK_TIME, out val ) && !(val is ITypedNull) )
                resourceNode.PackTime = (TimeSpan)val;

            if( metrics.TryGetValue( RuntimeResourceNode.FILESIZE, out val ) && !(val is ITypedNull) )
                resourceNode.DataSize = (int)( (StorageSize)val ).Bytes;

            // Every registered pool is probed; a value is stored under the pool's name, so a pool
            // named Textures yields Metrics["Textures"], and its description is kept for the
            // document.
            foreach( Pool pool in Singleton<PoolFactory>.Instance.All )
            {
                MetricDescription metricDesc = Singleton<PoolMetrics>.Instance[ pool.ID ];

                if( metrics.TryGetValue( metricDesc, out val ) && ! (val is ITypedNull) )
                {
                    resourceNode.Metrics[ pool.ID.Name ] = val;
                    metricDescriptions.Add( metricDesc );
                }
            }

            // Success is true only for LoadState.Loaded; any other state sets false, and an absent
            // state leaves the default.
            if( metrics.TryGetValue( RuntimeResourceNode.LOAD_STATE, out val ) && ! (val is ITypedNull) )
                resourceNode.Success = ( (LoadState)val == LoadState.Loaded );

            if( metrics.TryGetValue( RuntimeResourceNode.TYPE, out val ) && ! (val is ITypedNull) )
                resourceNode.Type = (string)val;

            if( metrics.TryGetValue( RuntimeResourceNode.ERROR_MESSAGE, out val ) && ! (val is ITypedNull) )
                resourceNode.ErrorMessage = (string)val;

            AddReferences( resourceNode, node.References );

            resourceNodes.Add(node.ID, resourceNode);
        }

        /// <summary>
        /// Appends a file-model copy of each reference to dstNode, keeping only the target's ID,
        /// the install-time flag and the streaming policy; references already on dstNode stay.
        /// </summary>
        private static void AddReferences( ResourceGraphNode dstNode, IEnumerable<RENNOTIX.Base.Model.EngineResourceGraph.ResourceReference> references )
        {
            foreach( RENNOTIX.Base.Model.EngineResourceGraph.ResourceReference reference in references )
            {
                RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.ResourceReference newRef = new RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.ResourceReference
                {
                    ID = reference.Target.ID,
                    IsInstallTime  = reference.InstallTime,
                    StreamingPolicy = reference.StreamingPolicy
                };

                dstNode.References.Add( newRef );
            }
        }
    }
}
