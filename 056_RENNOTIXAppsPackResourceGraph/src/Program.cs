/*
 * Builds the resource dependency graph of one scene for one platform and saves it, with entity and
 * streaming-state data, to an output file. Main gets the platform from an ini file or the command
 * line, then loads and validates the scene. Each entity's resource-typed properties become
 * references queued on a LoadQueue, and each node the queue loads is recorded and has its own
 * references queued, so the walk goes on transitively until WaitForCompletion returns. Global
 * resources, the repository and game modules are added as extra roots unless turned off. The
 * static maps are filled during loading, then read by cycle fixing, the load-error summary and the
 * writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using RENNOTIX.Apps.PackResourceGraph;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.GlobalResources;
using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using EntityNode = RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.EntityNode;
using ResourceReference = RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.ResourceReference;

namespace RENNOTIX.Apps.PackResourceGraph
{
  class Program
  {
    /// <summary>
    /// Keyed by streaming-state entity ID. ProcessScene adds one entry per managed state and then
    /// appends member entities, and the writer emits the values.
    /// </summary>
    private static readonly Dictionary<EntityID, StreamingStateInfo> streamingStateInfoMap = new Dictionary<EntityID, StreamingStateInfo>();
    /// <summary>
    /// Holds every node reported by the load queue plus the module and global nodes from
    /// AppendModules. It is locked where it is written or read during loading because the load
    /// callback writes to it.
    /// </summary>
    private static readonly Dictionary<ResourceID, ResourceNode> resourceInfoMap = new Dictionary<ResourceID, ResourceNode>();
    /// <summary>
    /// One node per scene entity, added in ProcessScene; Add throws if an entity ID repeats.
    /// </summary>
    private static readonly Dictionary<EntityID, EntityNode> entityInfoMap = new Dictionary<EntityID, EntityNode>();

    /// <summary>
    /// Separate lock object guarding resourceReferenceMap, since the map itself is not used as the
    /// lock.
    /// </summary>
    private static readonly object resourceReferenceMapLock = new object();
    private static readonly ResourceReferenceMap resourceReferenceMap = new ResourceReferenceMap();

    private static readonly object entityReferenceMapLock = new object();
    /// <summary>
    /// Reverse index from a resource to the entities whose properties reference it; read only when
    /// load failures are summarized.
    /// </summary>
    private static readonly Dictionary<ResourceID, Set<EntityID>> entityReferenceMap = new Dictionary<ResourceID, Set<EntityID>>();

    /// <summary>
    /// Stored without a platform: the queued ID is made with ReplacePlatform(platform), and loaded
    /// nodes are matched by stripping their platform with ReplacePlatform(string.Empty).
    /// </summary>
    private static readonly ResourceID repositoryId = new ResourceID("[assembly:/repository/pro.repo].repo");

    static int Main(string[] rawArgs)
    {
      // PauseAtEnd in the finally block runs on every return path, including early error returns.
      G2Application application = new G2Application(rawArgs, "Code-Editor Bugs", false);
      try
      {
        var errorMessageContext = new CollectionErrorMessageContext(new StringOrigin("PackResourceGraph"));
        using (new SourceControl())
        {
          using (CurrentErrorMessageContext.BeginContext(errorMessageContext))
          {
            var manualDispatcher = new ManualDispatcher(Thread.CurrentThread);
            RemoteCallManager.SetMainDispatcher(manualDispatcher);

            // At least two arguments are needed: ini file and scene, or "-" and scene; the "-"
            // form also needs a platform as the third argument, checked below.
            if (application.Args.Length < 2)
            {
              Console.Error.WriteLine("Error: Invalid number of parameters.");
              Console.Error.WriteLine("SYNTAX: PackResourceGraph <.ini file> <scene resource> [-no-global] [-no-repository] [output filename]");
              Console.Error.WriteLine("SYNTAX: PackResourceGraph - <scene resource> <platform> [-no-global] [-no-repository] [output filename]");
              Console.Error.WriteLine("Application options:");
              Console.Error.WriteLine("  AutobuildID (int)");
              return 1;
            }

            DateTime startTime = DateTime.Now;

            string platform;
            // argOffset points at the first optional argument. With [pc.ini, scene, -no-global,
            // out.gz] it starts at 2, becomes 3 after the flag, and out.gz is taken as the output
            // name; with [-, scene, pc, out.gz] it starts at 3.
            int argOffset = 2;
            if (application.Args[0] == "-")
            {
              if (application.Args.Length < 3)
              {
                Console.Error.WriteLine("Error: Invalid Args.");
                return 1;
              }
              argOffset++;

              platform = application.Args[2];
            }
            else
            {
              if (!LoadIniFile(application.Args[0], out platform))
              {
                return 1;
              }
            }

            bool appendGlobal = true;
            // Flags are only recognised in this order, -no-global before -no-repository, and each
            // only at the current offset.
            if (application.Args.Length > argOffset && application.Args[argOffset] == "-no-global")
            {
              appendGlobal = false;
              argOffset++;
            }

            bool appendRepository = true;
            if (application.Args.Length > argOffset && application.Args[argOffset] == "-no-repository")
            {
              appendRepository = false;
              argOffset++;
            }

            TypeManager.Instance.ScanForTypes();

            ResourceID sceneResourceID = application.Args[1].AsResourceID();

            // The same helper serves scene validation in LoadScene and property type lookup in
            // ProcessScene.
            var propertyInfoHelper = new RENNOTIX.Tools.TypeSystem.PropertyInfoHelper(new Set<ResourceID>());
            EntitySceneData sceneData;
            if (!LoadScene(sceneResourceID, propertyInfoHelper, out sceneData))
            {
              return 1;
            }

            List<MetricDescription> metricDescriptions;
            using (var loadQueue = new LoadQueue(platform))
            {
              // Registered before anything is enqueued so the nodes loaded from the first
              // references are recorded and followed too.
              loadQueue.ResourceLoaded += delegate (ResourceNode resourceNode)
              {
                loadQueue_ResourceLoaded(loadQueue, resourceNode, sceneResourceID);
              };

              ProcessScene(sceneData, platform, loadQueue, propertyInfoHelper, sceneResourceID);

              // For non-template scenes the derived entityTemplate is queued as well; the load
              // callback later trims its references down to the scene blueprint.
              if (!sceneResourceID.Extension.Equals("template", StringComparison.OrdinalIgnoreCase))
              {
                // Load intermediate entitytemplate of the source scene this scene was derived from.
                var repositoryEntityTemplateID = sceneResourceID.CreateDerivedResourceID("entityTemplate", null, platform);
                loadQueue.Enqueue(repositoryEntityTemplateID);
              }

              // The repository is queued only inside this block, so -no-global also drops the
              // repository, while -no-repository alone keeps the global resources and modules.
              if (appendGlobal)
              {
                ResourceID globalResourcesId = new ResourceID("[assembly:/common/globalresources.ini]." + platform + "_resourceidx");
                loadQueue.Enqueue(globalResourcesId);
                if (appendRepository)
                {
                  ResourceID repositoryResourceId = repositoryId.ReplacePlatform(platform);
                  loadQueue.Enqueue(repositoryResourceId);
                }

                // Returning here leaves the using block, which disposes the queue before the
                // method exits with 1.
                if (!AppendModules(platform, loadQueue))
                {
                  return 1;
                }
              }

              // Waits only after all roots are queued; the metric descriptions are copied to a
              // list before the queue is disposed.
              loadQueue.WaitForCompletion();
              metricDescriptions = loadQueue.CollectedMetricDescriptions.ToList();
            }

            // Runs after loading finishes so the cycle search sees the complete graph before it is
            // summarized and written.
            FixReferenceCycles();

            string timestampString = DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss");

            // Falls back to the file name of the resource's display name when no scene name can be
            // derived.
            string sceneName = SceneName.GetSceneNameFromResourceID(sceneResourceID) ??
                           System.IO.Path.GetFileNameWithoutExtension(sceneResourceID.DisplayName);
            // In the "-" form this takes the file name of "-" itself.
            string platformStr = System.IO.Path.GetFileNameWithoutExtension(application.Args[0]);

            // A missing or non-numeric AutobuildID option becomes -1.
            int autobuildID = ParseAutobuildID(application.GetApplicationOption("AutobuildID"));

            bool failBuild;
            // Runs before the writer so the load warnings and errors it reports sit in the active
            // error context when error and warning counts are taken.
            SummarizeLoadErrors(out failBuild);

            // Default name is "<scene>_<ini name>-<timestamp>.info.gz", for example
            // Level_pc-<yyyy-MM-dd HH.mm.ss>.info.gz for scene Level and pc.ini.
            string outputFilename = string.Format("{0}_{1}-{2}.info.gz", sceneName, platformStr, timestampString);
            // The first argument left after the flags overrides the default output name; any
            // further arguments are ignored.
            if (application.Args.Length > argOffset)
            {
              outputFilename = application.Args[argOffset];
            }

            WriteResourceInfoMap(sceneResourceID, outputFilename, autobuildID, metricDescriptions, errorMessageContext.ErrorMessages);
            PrintReport(startTime, errorMessageContext.ErrorMessages);

            // The graph file and report are still produced before the failure exit code is
            // returned.
            if (failBuild)
            {
              return 1;
            }
          }
        }
      }
      finally
      {
        application.PauseAtEnd();
      }

      return 0;
    }

    private static int ParseAutobuildID(string autobuildIDString)
    {
      int autobuildID;
      // int.TryParse returns false for null, empty or out-of-range text, so all of these give -1.
      if (!int.TryParse(autobuildIDString, out autobuildID))
      {
        return -1;
      }

      return autobuildID;
    }

    /// <summary>
    /// Load callback: records the node, overwriting any earlier node with the same ID, and adjusts
    /// root flags and references for scene templates and the repository. It then records each
    /// remaining reference and queues its target, which continues the transitive walk.
    /// </summary>
    private static void loadQueue_ResourceLoaded(LoadQueue loadQueue, ResourceNode resourceNode, ResourceID sceneResourceID)
    {
      lock (resourceInfoMap)
      {
        resourceInfoMap[resourceNode.ID] = resourceNode;
      }

      // Matches the entitytemplate derived from this scene; when its source is an .entity
      // resource, it is marked as a graph root.
      if (resourceNode.ID.SourceResourceID.Root == sceneResourceID &&
          resourceNode.ID.PlatformNeutralExtension.Equals("entitytemplate", StringComparison.OrdinalIgnoreCase))
      {
        if (resourceNode.ID.SourceResourceID.Extension.Equals("entity", StringComparison.OrdinalIgnoreCase))
        {
          resourceNode.IsRoot = true;
        }

        var sceneBlueprintResourceID = resourceNode.ID.SourceResourceID.CreateDerivedResourceID("entityblueprint", null, resourceNode.ID.PlatformFromExtension);
        // Trimmed before the reference loop below, so the removed references are neither recorded
        // nor loaded.
        resourceNode.References.RemoveAll(r => r.ID != sceneBlueprintResourceID);
      }

      // Comparing platform-stripped IDs lets any platform variant of the repository count as a
      // root.
      if (resourceNode.ID.ReplacePlatform(string.Empty) == repositoryId)
      {
        resourceNode.IsRoot = true;
      }

      foreach (ResourceReference reference in resourceNode.References)
      {
        AddResourceReference(resourceNode.ID, reference);
        loadQueue.Enqueue(reference.ID);
      }
    }

    private static bool LoadIniFile(string iniFileName, out string platform)
    {
      // Set first because out parameters must be assigned on the early failure returns.
      platform = null;

      RENNOTIX.Tools.Base.IniFile iniFile;
      try
      {
        iniFile = new RENNOTIX.Tools.Base.IniFile(iniFileName);
      }
      catch (RENNOTIX.Tools.Base.IniFileException x)
      {
        Console.Error.WriteLine("Error: Cannot read ini file:\n{0}", x);
        return false;
      }

      // The platform comes from the "platform" key of the "parameters" section; a null or empty
      // value fails.
      platform = iniFile.GetValue("parameters", "platform");
      if (string.IsNullOrEmpty(platform))
      {
        Console.Error.WriteLine("Error: Missing platform.");
        return false;
      }

      return true;
    }

    /// <summary>
    /// Deserializes the scene, creates entity proxies, loads the entity types, drops entities whose
    /// type is missing and validates the rest, all under an error origin for the scene. Any
    /// exception during deserialization yields false; in the later steps only ApplicationException
    /// is caught, so other exceptions leave Main through its finally block.
    /// </summary>
    private static bool LoadScene(ResourceID sceneResourceID, RENNOTIX.Tools.TypeSystem.PropertyInfoHelper propertyInfoHelper, out EntitySceneData sceneData)
    {
      using (CurrentErrorMessageContext.BeginContext(new ResourceOrigin(sceneResourceID)))
      {
        Console.Out.WriteLine("Loading {0}...", sceneResourceID);
        try
        {
          using (var syncInvoker = new RENNOTIX.Tools.G2Utility.Threading.DeferringControlSynchronizer())
          {
            // The deferring synchronizer is installed as the global synchronizer for the duration
            // of deserialization and disposed afterwards.
            RENNOTIX.Tools.G2Utility.SafeAsyncOperationManager.Synchronizer = syncInvoker;
            sceneData = EntityModelSerialization.DeserializeScene(sceneResourceID);
          }
        }
        catch (Exception x)
        {
          Console.Error.WriteLine("Error: Cannot load scene {0}:\n{1}", sceneResourceID, x);
          sceneData = null;
          return false;
        }

        Console.Out.WriteLine("Scene loaded");
        Console.Out.WriteLine("Creating entity proxies");
        Scene.CreateEntityProxies(sceneData);
        Console.Out.WriteLine("Proxies created");

        try
        {
          Console.Out.WriteLine("Loading entity types");
          var entityTypes = EntityTypeManager.Instance.LoadEntityTypes(sceneData.CollectUsedTypeResources());
          Console.Out.WriteLine("Entity types loaded");

          Console.Out.WriteLine("Removing entities with missing types");
          EntityTemplateUtil.RemoveEntitiesWithMissingType(sceneData, entityTypes, CurrentErrorMessageContext.Instance.AsErrorContext());
          Console.Out.WriteLine("Entities removed");

          Console.Out.WriteLine("Validating scene");
          // The instance is discarded; constructing it performs the validation, and failures
          // surface as ApplicationException or reported errors.
          new EntityTemplateUtil(sceneData, entityTypes, propertyInfoHelper, CurrentErrorMessageContext.Instance.AsErrorContext(), true);
          Console.Out.WriteLine("Scene validated");
          return true;
        }
        catch (ApplicationException x)
        {
          Console.Error.WriteLine("Error: Invalid scene {0}:\n{1}", sceneResourceID, x);
          return false;
        }
      }
    }

    /// <summary>
    /// Appends game modules and global resources.
    /// </summary>
    private static bool AppendModules(string platform, LoadQueue loadQueue)
    {
      // The first unsuccessful node stops the method with false, but nodes handled before it are
      // already recorded and queued. Add throws if a module or global resource ID is already in
      // the map.
      lock (resourceInfoMap)
      {
        foreach (var node in ModulesUtil.GetGameModules(platform).Concat(GlobalResourcesUtil.GetGlobalResources(platform)))
        {
          if (!node.Success)
          {
            Console.Error.WriteLine("Error: Invalid module {0}:\n{1}", node.ID, node.ErrorMessage);
            return false;
          }

          resourceInfoMap.Add(node.ID, node);
          foreach (ResourceReference reference in node.References)
          {
            AddResourceReference(node.ID, reference);
            loadQueue.Enqueue(reference.ID);
          }
        }
      }

      return true;
    }

    private static void PrintReport(DateTime startTime, IEnumerable<ErrorMessage> errorMessages)
    {
      foreach (var errorMessage in errorMessages)
      {
        Console.WriteLine(errorMessage.ToString(FormatFlags.None));
      }

      Console.WriteLine("Total resource count: {0}", resourceInfoMap.Count);
      Console.WriteLine("Load time: {0}", DateTime.Now - startTime);
    }

    /// <summary>
    /// Reports one warning per failed non-module resource, listing referencing resources,
    /// install-time module roots and referencing entities. It also reports an error for any node
    /// with a negative data size, then adds summary errors. failBuild is set only when some failed
    /// resource traces install-time to a module; for example, if X fails and module M references B
    /// install-time while B references X install-time, X counts as a global failure.
    /// </summary>
    private static void SummarizeLoadErrors(out bool failBuild)
    {
      failBuild = false;
      int loadFailureCount = 0;
      int globalLoadFailureCount = 0;
      foreach (var kvp in resourceInfoMap)
      {
        if (!kvp.Value.Success && !kvp.Value.IsModule)
        {
          var sb = new StringWriter();
          sb.WriteLine("\t{0}", kvp.Value.ErrorMessage);

          IEnumerable<ResourceID> referencingResources = GetReferencingResources(kvp.Key);
          if (!referencingResources.IsEmpty())
          {
            sb.WriteLine("\tReferenced by resources:");
            foreach (var r in referencingResources)
            {
              sb.WriteLine("\t\t{0}", r);
            }
          }

          // A fresh visited set per failed resource keeps each upward search independent.
          var visited = new HashSet<ResourceID>();
          var installTimeRootResources = GetGlobalInstallTimeRootResources(kvp.Key, visited).ToList();
          if (!installTimeRootResources.IsEmpty())
          {
            sb.WriteLine("\tReferenced (ultimately) install-time by global resources / modules:");
            foreach (var r in installTimeRootResources)
            {
              sb.WriteLine("\t\t{0}", r);
            }

            globalLoadFailureCount++;
          }

          IEnumerable<EntityID> referencingEntities = GetReferencingEntities(kvp.Key);
          if (!referencingEntities.IsEmpty())
          {
            sb.WriteLine("\tReferenced by entities:");
            foreach (var e in referencingEntities)
            {
              EntityNode entityNode;
              if (entityInfoMap.TryGetValue(e, out entityNode))
              {
                // The entity path is preferred; the raw ID is printed when the entity is not in
                // the scene map.
                sb.WriteLine("\t\t{0}", entityNode.Path);
              }
              else
              {
                sb.WriteLine("\t\t{0}", e);
              }
            }
          }

          CurrentErrorMessageContext.Instance.ReportError(Severity.Warning, new ResourceOrigin(kvp.Key),
                                                          "Load failure: {0}", sb);
          loadFailureCount++;
        }
        else if (kvp.Value.DataSize < 0)
        {
          CurrentErrorMessageContext.Instance.ReportError(Severity.Error, new ResourceOrigin(kvp.Key),
                                                          "Invalid data size: {0}", kvp.Value.DataSize);
          loadFailureCount++;
        }
      }

      if (loadFailureCount > 0)
      {
        CurrentErrorMessageContext.Instance.ReportError(Severity.Error,
                                                        "Resource graph is incomplete: {0} resources failed to load.", loadFailureCount);
      }

      if (globalLoadFailureCount > 0)
      {
        CurrentErrorMessageContext.Instance.ReportError(Severity.Error, "Failing build: {0} global resources failed to load.",
                                                        globalLoadFailureCount);
        failBuild = true;
      }
    }

    /// <summary>
    /// First pass builds an EntityNode per entity, indexes which entities reference which
    /// resources, and queues every reference. Second pass registers managed streaming states and
    /// fills each entity's streaming root, template root and state memberships. The indexer
    /// assignments throw if a bound entity was not added in the first pass.
    /// </summary>
    private static void ProcessScene(EntitySceneData sceneData, string platform, LoadQueue loadQueue, RENNOTIX.Tools.TypeSystem.PropertyInfoHelper propertyInfoHelper, ResourceID sceneResourceID)
    {
      var scene = Entity.GetProxy(sceneData);
      foreach (var entity in scene.AllEntitiesRecursive)
      {
        // Materialized once so the lazy reference iterator is not run twice and the node and the
        // queue see the same references.
        var references = new List<ResourceReference>(GetEntityResourceReferences(entity, sceneResourceID, platform, propertyInfoHelper));
        var entityNode = new EntityNode
                         {
                           ID = entity.ID,
                           Path = entity.Path,
                           Streamable = EntitySubsetUtil.BelongsToSubset(entity.Attributes, "Streamable"),
                           References = references
                         };

        lock (entityInfoMap)
        {
          entityInfoMap.Add(entity.ID, entityNode);
        }

        foreach (ResourceReference reference in references)
        {
          AddEntityReference(entity.ID, reference.ID);
          loadQueue.Enqueue(reference.ID);
        }
      }

      {
        // Track streaming state entities.
        var entityBindingDictionary = new EntityNodeStateCollection();

        {
          var streamingStateTracker = new StreamingStateTracker(entityBindingDictionary);
          streamingStateTracker.Init(scene.AllEntitiesRecursive);

          new TemplateRootTracker(entityBindingDictionary).Init(scene, sceneResourceID);

          // Track and store streaming state membership.
          foreach (var streamingState in streamingStateTracker.GetManagedStreamingStates())
          {
            // Add throws if the tracker yields the same state twice.
            streamingStateInfoMap.Add(streamingState.ID, new StreamingStateInfo
                                                        {
                                                          StreamingStateEntity = streamingState.ID,
                                                          Name = (string)streamingState.GetInitialPropertyValue("m_Name")
                                                        });
          }

          foreach (var kvp in entityBindingDictionary)
          {
            var entity = kvp.Key;
            var additionalEntityData = kvp.Value;

            entityInfoMap[entity.ID].StreamingRootEntity = additionalEntityData.StreamingRoot != null ? additionalEntityData.StreamingRoot.ID : null;
            entityInfoMap[entity.ID].TemplateRootEntity = additionalEntityData.TemplateRoot != null ? additionalEntityData.TemplateRoot.ID : null;

            foreach (var state in additionalEntityData.States)
            {
              StreamingStateInfo streamingState;
              // Memberships in states the tracker did not report as managed are reported as errors
              // and skipped.
              if (!streamingStateInfoMap.TryGetValue(state.ID, out streamingState))
              {
                CurrentErrorMessageContext.Instance.ReportError(Severity.Error, "Entity {0} is member of unexpected state {1}.", entity.Path, state.Path);
                continue;
              }

              streamingState.Members.Add(entity.ID);
            }
          }
        }
      }
    }

    /// <summary>
    /// Runs a cycle fixer over every recorded node ID, using GetNode for lookup. Its errors go only
    /// to standard error and are not added to the error context, so they do not affect the written
    /// counts or the exit code.
    /// </summary>
    private static void FixReferenceCycles()
    {
      var fixer = new DFSCycleFixer(resourceInfoMap.Values.Select(node => node.ID), GetNode);
      foreach (RENNOTIX.Base.Model.Errors.ErrorMessage error in fixer.Errors)
      {
        Console.Error.WriteLine(error);
      }
    }

    private static ResourceNode GetNode(ResourceID resourceID)
    {
      // Throws for IDs not in the map.
      return resourceInfoMap[resourceID];
    }

    /// <summary>
    /// Lazily yields one reference per non-exposed, non-empty ResourceID property, with its
    /// streaming policy taken from the property's streamable flags. It then adds an install-time
    /// reference to the entity's type resource, unless that is the scene type. For template scenes
    /// each top-level entity also adds an install-time reference to a sub-scene template named
    /// after it, so an entity named Town gives /Town.entitytemplate, turned into a platform
    /// entitytemplate.
    /// </summary>
    private static IEnumerable<ResourceReference> GetEntityResourceReferences(Entity entity, ResourceID sceneResourceID, string platform, RENNOTIX.Tools.TypeSystem.PropertyInfoHelper propertyInfoHelper)
    {
      foreach (var propertyInfo in entity.PropertyInfos)
      {
        var dataType = propertyInfoHelper.GetDataType(propertyInfo);
        if (dataType != typeof(ResourceID))
        {
          continue;
        }

        if (entity.FindExposedProperty(propertyInfo.Name) != null)
        {
          // Skip exposed properties.
          continue;
        }

        // The cast holds because only properties whose data type is ResourceID reach this point.
        var propertyValue = (ResourceID)entity.GetInitialPropertyValue(propertyInfo.Name);
        if (propertyValue.IsEmpty)
        {
          continue;
        }

        // Every yielded ID is platform-qualified, matching how the queue and the maps key
        // resources.
        ResourceID platformQualifiedReference = propertyValue.ReplacePlatform(platform);

        yield return new ResourceReference
                     {
                       ID = platformQualifiedReference,
                       IsInstallTime = false,
                       StreamingPolicy = StreamingPolicyUtil.GetEntityPropertyResourceReferencePolicy(propertyInfo.Streamable, propertyInfo.MediaStreamable, platformQualifiedReference)
                     };
      }

      ResourceID typeResource = entity.TypeResource;
      if (typeResource != null && typeResource != RENNOTIX.Tools.TypeSystem.EntityType.SCENE_TYPE_RESOURCE)
      {
        // Reference the derived entityType.
        yield return new ResourceReference
                     {
                       ID = typeResource.ReplacePlatform(platform),
                       IsInstallTime = true,
                       StreamingPolicy = StreamingPolicy.NonStreamable
                     };
      }

      if (sceneResourceID.Extension.Equals("template", StringComparison.OrdinalIgnoreCase) &&
          entity.Parent == entity.Scene)
      {
        // Hardcoded reference of a subscene that needs to be present.
        string sublevelResource = string.Format("/{0}.entitytemplate", entity.Name);
        yield return new ResourceReference
                     {
                       ID = sceneResourceID.ReplaceRootParameters(sublevelResource).CreateDerivedResourceID("entitytemplate", null, platform),
                       IsInstallTime = true,
                       StreamingPolicy = StreamingPolicy.NonStreamable
                     };
      }
    }

    /// <summary>
    /// Snapshots the three maps into lists and counts Error and Warning severities among the
    /// collected messages before saving.
    /// </summary>
    private static void WriteResourceInfoMap(ResourceID sceneID, string path, int autobuildID, IEnumerable<RENNOTIX.Base.Model.EngineResourceGraph.MetricDescription> metricDescriptions, IEnumerable<RENNOTIX.Base.Model.Errors.ErrorMessage> errors)
    {
      var document = new ResourceGraphDocument
                     {
                       Version = 11,
                       SceneID = sceneID,
                       Resources = resourceInfoMap.Values.ToList(),
                       Entities = entityInfoMap.Values.ToList(),
                       StreamingStates = streamingStateInfoMap.Values.ToList(),
                       AutobuildID = autobuildID,
                       ErrorCount = errors.Count(error => error.Severity == Severity.Error),
                       WarningCount = errors.Count(error => error.Severity == Severity.Warning),
                       SerializableMetricDescriptions = metricDescriptions.Select(md => new SerializableMetricDescription(md)).ToList()
                     };

      ResourceInfoMap.Save(document, path);
    }

    /// <summary>
    /// Records the edge from referencer to referenced resource together with the reference itself,
    /// whose install-time flag the upward module search relies on.
    /// </summary>
    private static void AddResourceReference(ResourceID referencingResource, ResourceReference reference)
    {
      ResourceID referencedResource;
      lock (resourceReferenceMapLock)
      {
        referencedResource = reference.ID;

        resourceReferenceMap.AddResourceReference(referencingResource, referencedResource, reference);
      }
    }

    private static IEnumerable<ResourceID> GetReferencingResources(ResourceID referencedResource)
    {
      lock (resourceReferenceMapLock)
      {
        return resourceReferenceMap.GetReferencingResources(referencedResource);
      }
    }

    /// <summary>
    /// Walks install-time referencers upward from a resource: module referencers are yielded, and
    /// other referencers are searched recursively. The shared visited set stops cycles and repeated
    /// paths, and each resource is marked on the first MoveNext of its iterator. Looking up a
    /// referencer missing from resourceInfoMap throws.
    /// </summary>
    private static IEnumerable<ResourceID> GetGlobalInstallTimeRootResources(ResourceID referencedResource, HashSet<ResourceID> visitedResources)
    {
      if (visitedResources.Contains(referencedResource))
      {
        yield break;
      }

      visitedResources.Add(referencedResource);

      lock (resourceReferenceMapLock)
      lock (resourceInfoMap)
      {
        foreach (var installTimeReferencingResource in resourceReferenceMap.GetInstallTimeReferencingResources(referencedResource))
        {
          if (resourceInfoMap[installTimeReferencingResource].IsModule)
          {
            yield return installTimeReferencingResource;
          }
          else
          {
            foreach (var moduleReferencingResource in GetGlobalInstallTimeRootResources(installTimeReferencingResource, visitedResources))
            {
              yield return moduleReferencingResource;
            }
          }
        }
      }
    }

    private static void AddEntityReference(EntityID referencingEntity, ResourceID referencedResource)
    {
      lock (entityReferenceMapLock)
      {
        // The set for a resource is created on its first reference.
        var entityIDSet = entityReferenceMap.GetValueOrAddNew(referencedResource);
        entityIDSet.Add(referencingEntity);
      }
    }

    private static IEnumerable<EntityID> GetReferencingEntities(ResourceID referencedResource)
    {
      lock (entityReferenceMapLock)
      {
        Set<EntityID> referencingEntities;
        if (!entityReferenceMap.TryGetValue(referencedResource, out referencingEntities))
        {
          // Resources no entity references get an empty list rather than null; known ones get a
          // copy taken under the lock.
          return new List<EntityID>();
        }

        return referencingEntities.ToList();
      }
    }
  }
}
