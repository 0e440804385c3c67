/*
 * Hooks a resource profiler into the editor and keeps its profiling data, budget and
 * budget-violation messages in step with the current document. The constructor registers error
 * navigation for BudgetOrigin, creates two local error lists, builds the build list from editor
 * settings, registers a dock-window factory and subscribes to panel and DOM service events. The
 * live and diff managers, pool info, budget configuration and view are created lazily, and both
 * managers receive the Budget built from the configuration and the document's main resource.
 * Changes to the live manager's packing flag bind or unbind a SceneBinding. Budget and totals
 * changes go through budgetValidationLimiter to ValidateBudget, which keeps validationErrors in
 * step.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Editor.Services;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.Apps.Editor.View.ResourceProfiler.CellViewerManagers;
using RENNOTIX.Apps.Editor.View.ResourceProfiler.Properties;

using Action = RENNOTIX.Tools.ActionSystem.Action;
using Entity = RENNOTIX.Tools.Editor.Model.Entity;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// A resource analyzer service.
	/// </summary>
	[PluginService(Description = "Resource Profiler Service", Version = "1.0.0.0")]
	[PluginDependency(typeof(IPanelService))]
	[PluginDependency(typeof(IDOMService))]
	[PluginDependency(typeof(IUserSettingsService))]
	[PluginDependency(typeof(IEditorSettingsService))]
	public sealed class RuntimeResourceService : DisposableUtil.StrictDisposable, IErrorMessageNavigation, IPlugin
	{
		/// <summary>
		/// Cached Budget; null means the Budget getter builds a new one on its next access, which
		/// is how UpdateBudget forces a rebuild.
		/// </summary>
		private Budget budget;
		private readonly IEditorSettingsService editorSettingsService;
		/// <summary>
		/// OnBudgetChanged and OnTotalsChanged call Invoke on this instead of validating directly;
		/// its Invoked event is wired to ValidateBudget in the constructor and unwired in Dispose.
		/// </summary>
		private FloodProtectedDelegate budgetValidationLimiter = new FloodProtectedDelegate(2000);
		/// <summary>
		/// Holds the single MainResource change handler on the current document;
		/// DomServiceCurrentDocumentChanged moves it from the old document to the new one.
		/// </summary>
		private readonly PropertyChangeHandlerList changeHandlers = new PropertyChangeHandlerList();
		/// <summary>
		/// Stays null until the panel service calls GetViewInstance; FindEntityNode returns null
		/// while it is null, and BindDocument then uses the main form as the progress owner.
		/// </summary>
		private RuntimeResourceView view;
		/// <summary>
		/// Local list from ErrorManager that receives problems found while loading the budget
		/// configuration; it is destroyed and nulled in Dispose.
		/// </summary>
		private ICollection<ErrorMessage> loadErrors;
		/// <summary>
		/// Holds only Error-severity budget messages, each with a BudgetOrigin subject;
		/// ValidateBudget depends on that cast when it rebuilds its lookup.
		/// </summary>
		private ICollection<ErrorMessage> validationErrors;
		
		/// <summary>
		/// This will be registered as the plugin service constructor.
		/// </summary>
		/// <param name="serviceManager">The service manager.</param>
		[PluginStartup]
		public RuntimeResourceService(IServiceManager serviceManager)
		{
			// Makes this service the navigation target for messages whose origin is a
			// BudgetOrigin, so GoTo receives the origins that ValidateBudget attaches.
			ErrorManager.Instance.AddNavigation(typeof(BudgetOrigin), this);
			validationErrors = ErrorManager.Instance.CreateLocalList();
			loadErrors = ErrorManager.Instance.CreateLocalList();

			// Must be assigned before GetBuildRobotSnapshotPath, which reads editor settings
			// through this field.
			editorSettingsService = ServiceManager.Instance.GetServiceInstance<IEditorSettingsService>();
			string buildRobotSnapshotPath = GetBuildRobotSnapshotPath();
			buildList = new BuildList(buildRobotSnapshotPath);
			IPanelService serviceInstance = serviceManager.GetServiceInstance<IPanelService>();
			// Only a factory is registered, so the view is not built until the panel service first
			// asks for the window.
			serviceInstance.RegisterDockWindow(new System.Func<DockWindow>(GetViewInstance), "RuntimeResourceView");
			serviceInstance.Closing += PanelServiceClosing;
			serviceInstance.InitializationFinished += PanelServiceInitializationFinished;
			IDOMService serviceInstance2 = serviceManager.GetServiceInstance<IDOMService>();
			serviceInstance2.CurrentDocumentChanged += DomServiceCurrentDocumentChanged;
			// From here on every Invoke of the limiter leads to ValidateBudget.
			budgetValidationLimiter.Invoked += ValidateBudget;
		}

		/// <summary>
		/// Determines whether it's safe to close the plugin.  Always returns true.
		/// </summary>
		/// <returns>True.</returns>
		[PluginCanClose]
		public bool CanClose()
		{
			return true;
		}

		/// <summary>
		/// This will be registered as the plugin service shutdown method.
		/// </summary>
		[PluginShutdown]
		public void Shutdown()
		{
			base.Dispose();
		}

		#region Loading and saving settings
		private string UserSettingsPrefix
		{
			// Shared by load and save so both use the same keys, for example
			// "RuntimeResourceService.RuntimeResourceView.".
			get { return typeof(RuntimeResourceService).Name + ".RuntimeResourceView."; }
		}

		/// <summary>
		/// Runs once the panel service has finished initializing, when the "View.AuxViewsGroup"
		/// action group can be fetched, and creates the menu action that shows the profiler and a
		/// developer action with a null ID.
		/// </summary>
		private void PanelServiceInitializationFinished()
		{
			ActionGroup group = Singleton<ActionManager>.Instance.GetGroup("View.AuxViewsGroup");

			var showResourceProfilerBitmap = Resources.Action_ShowResourceProfiler;
			// Pixels that are exactly black become transparent in the action's bitmap.
			showResourceProfilerBitmap.MakeTransparent(Color.Black);
			DelegateAction showViewMemoryAction = new DelegateAction("View.ResourceProfiler", "Resource Profiler", group, null, ShowResourceProfiler);
			showViewMemoryAction.Image = showResourceProfilerBitmap;
			showViewMemoryAction.Description = @"Analyze memory taken by resources.";

			// Enabled by Condition.True, so the check can run whenever it is invoked.
			var hiddenDeveloperActionOne = new DelegateAction(null, "Validate live scene streaming states in resource profiler", "Developer",
				Condition.True, OnValidateStreamingStatesInLiveRuntimeResourceManager);
			hiddenDeveloperActionOne.Description = @"Compare streaming state division in live scene profile to resource header created by the template packer.";
		}

		/// <summary>
		/// Maps every StreamingState entity name in the current scene to its ID, builds an
		/// EntityTemplateUtil index of the scene, then runs Validate once per target platform and
		/// shows all results in one dialog.
		/// </summary>
		private void OnValidateStreamingStatesInLiveRuntimeResourceManager(Action a)
		{
			var docService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

			Dictionary<string, EntityID> streamingStateNameToIDMap;
			using (Progress.Start("Gathering scene data"))
			{
				streamingStateNameToIDMap = new Dictionary<string, EntityID>();
				foreach (Entity entity in docService.CurrentScene.AllEntitiesRecursive)
				{
					if (Validator.EntitySupportsContract(entity, "StreamingState"))
					{
						// The header identifies streaming states by name and Validate maps those
						// names back to IDs, so two entities with one name would make that mapping
						// ambiguous; the check stops instead.
						if (streamingStateNameToIDMap.ContainsKey(entity.Name))
						{
							Dialog.ShowError(string.Format("Duplicate streaming state name {0}. Check cannot be completed reliably.", entity.Name));
							return;
						}
						streamingStateNameToIDMap[entity.Name] = entity.ID;
					}
				}
			}

			var message = new StringBuilder();

			IPanelService serviceInstance2 = ServiceManager.Instance.GetServiceInstance<IPanelService>();
			using (ProgressLogWindow.ShowIfHidden(serviceInstance2.MainForm))
			using (Progress.Start("Validating live scene streaming state division against scene resource header"))
			{
				EntityTemplateUtil etu;
				using (Progress.Start("Indexing scene using EntityTemplateUtil"))
				{
					EntitySceneData data = docService.CurrentScene.EntityData;

					// This is just a temporary hack to get the link to run.
					ResourceID temp = data.TypeResource;
					// The try/finally restores the previous type resource even if
					// EntityTemplateUtil construction throws, so the scene data is left as it was.
					data.TypeResource = new ResourceID("[modules:/runtime.entity.moduleinfo?ZSpatialEntity.class].entitytype");

					try
					{
						var usedPropertyTypes = new Set<ResourceID>();
						var propertyInfo = new PropertyInfoHelper(usedPropertyTypes);
						etu = new EntityTemplateUtil(data, EntityTypeManager.Instance.LoadEntityTypes(data.CollectUsedTypeResources()),
							propertyInfo, new ErrorContextUtil.DummyErrorContext(), false);
					}
					finally
					{
						data.TypeResource = temp;
					}
				}

				// Each platform gets its own message list, so a failure on one platform does not
				// mark another as failed.
				foreach (TargetPlatform targetPlatform in TargetPlatformFactory.Instance.All)
				{
					message.AppendFormat("Validating resources for {0}:", targetPlatform.ID).AppendLine();

					var messageList = new List<ErrorMessage>();
					IErrorMessageContext errorMessageContext = new CollectionErrorMessageContext(messageList, new StringOrigin("Resource profiler"));

					Validate(docService.CurrentScene, etu, streamingStateNameToIDMap, targetPlatform, errorMessageContext);

					if (messageList.Count > 0)
					{
						message.AppendLine("Validation failed:");
						foreach (ErrorMessage errorMessage in messageList)
						{
							message.Append(errorMessage.ToString(FormatFlags.None));
						}
					}
					else
					{
						message.AppendLine("Validation succeeded.");
					}
				}
			}

			Dialog.Ask(new DialogQuestion("Validation result", message.ToString(), new[] { DialogQuestion.OK }, DialogQuestion.OK));
		}

		/// <summary>
		/// Builds the template packer's resource header for one platform and compares it with the
		/// live profiler list in both directions. Resources found on only one side are reported,
		/// and resources on both sides have their streaming state sets and streamability compared.
		/// All findings go to errorMessageContext rather than being thrown.
		/// </summary>
		private void Validate(Scene scene, EntityTemplateUtil etu, Dictionary<string, EntityID> streamingStateNameToIDMap, TargetPlatform targetPlatform, IErrorMessageContext errorMessageContext)
		{
			var header = new ResourceHeader("TEMP", targetPlatform.Name);
			using (Progress.Start(string.Format("Computing scene resource header for {0}", targetPlatform.ID)))
			{
				etu.AddResourceIDsToHeader(header, new ErrorMessageContextErrorContext(errorMessageContext));
			}

			using (Progress.Start("Comparing"))
			{
				var headerResources = new Set<ResourceID>(header.GetReferencedResources());

				// Check each runtime resource
				foreach (IRuntimeResourceListItem listItem in LiveManager.List.Items)
				{
					// The platform comes from the resource ID's extension; resources of other
					// platforms are skipped so they are not reported as missing from this
					// platform's header.
					if (TargetPlatformFactory.Instance[listItem.ID.PlatformFromExtension] == targetPlatform)
					{
						if (!headerResources.Contains(listItem.ID))
						{
							ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Error, new ResourceOrigin(listItem.ID), "Resource missing from template packer header.");
						}
					}
				}

				// Only resources present in both the header and the live list reach the streaming
				// state comparison below.
				var commonResources = new List<ResourceID>();
				foreach (ResourceID headerResource in headerResources)
				{
					if (LiveManager.List[headerResource] != null)
					{
						commonResources.Add(headerResource);
					}
					else
					{
						ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Error, new ResourceOrigin(headerResource), "Resource missing from live scene profiling.");
					}
				}

				foreach (ResourceID resourceID in commonResources)
				{
					// Gather list of streaming states
					var headerStreamingStateIDs = new Set<EntityID>();
					foreach (int headerResourceStreamingStateIndex in header.GetStreamingStateIndices(resourceID))
					{
						string streamingStateName = header.GetStreamingStateName(headerResourceStreamingStateIndex);

						// Turns header state names back into scene entity IDs so they can be
						// compared with the IDs the live node keys its StreamingStates by.
						EntityID streamingStateID = streamingStateNameToIDMap[streamingStateName];
						headerStreamingStateIDs.Add(streamingStateID);
					}

					LiveRuntimeResourceNode node = (LiveRuntimeResourceNode)LiveManager.List[resourceID];
					// When the header lists states, the state sets must match exactly, ignoring
					// order; for example header {A, B} against live {A} is reported with both
					// sorted name lists. When the header lists none, the live node must not be
					// state streamable.
					if (headerStreamingStateIDs.Count > 0)
					{
						// First check that the set of states are identical.
						if (!node.StreamingStates.Keys.IsPermutationOf(headerStreamingStateIDs))
						{
							ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Error, new ResourceOrigin(resourceID), string.Format("Set of streaming states differ: Scene header:\n{0}\nResource profiler:\n{1}",
								StringUtil.Join("\n", GetSortedStateNames(scene, headerStreamingStateIDs)), StringUtil.Join("\n", GetSortedStateNames(scene, node.StreamingStates.Keys))));
						}

						// Then check that the "state streamable" states are equivalent.
						if (!node.IsStateStreamable && header.IsStateStreamed(resourceID))
						{
							// Only the case of a non-streamable live node against a state-streamed
							// header is reported in this branch.
							ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Error, new ResourceOrigin(resourceID), string.Format("Resource profiler node is not streamable, but scene resource header contains {0} states", headerStreamingStateIDs.Count));
						}
					}
					else if (node.IsStateStreamable)
					{
						ErrorMessageContextUtil.ReportError(errorMessageContext, Severity.Error, new ResourceOrigin(resourceID), "Resource profiler node is streamable, but scene resource header contains no states");
					}
				}
			}
		}

		/// <summary>
		/// Resolves each ID through the scene and sorts the names, so the two lists in a mismatch
		/// message line up alphabetically.
		/// </summary>
		private IEnumerable<string> GetSortedStateNames(Scene scene, IEnumerable<EntityID> streamingStates)
		{
			var sortedNames = new List<string>(streamingStates.Select(scene.FindEntity).Select(entity => entity.Name));
			sortedNames.Sort();
			return sortedNames;
		}

		private void ShowResourceProfiler(Action a)
		{
			IPanelService serviceInstance = ServiceManager.Instance.GetServiceInstance<IPanelService>();
			serviceInstance.ActivateDockWindow("RuntimeResourceView");
		}

		/// <summary>
		/// Every /Settings/Budget occurrence is passed to Load with the same ref variable, so each
		/// one can add to or replace the configuration built so far. With no occurrences, a warning
		/// goes to loadErrors and an empty configuration is returned, so callers never get null.
		/// </summary>
		private BudgetConfiguration LoadBudgetConfiguration()
		{
			BudgetConfiguration budgetConfiguration = null;
			foreach (IXmlNodeListOccurence item in editorSettingsService.GetEditorSettingsNodes("/Settings/Budget"))
			{
				BudgetConfiguration.Load(loadErrors, item.Origin, item.Nodes, ref budgetConfiguration);
			}
			if (budgetConfiguration == null)
			{
				loadErrors.Add(new ErrorMessage("No budget configuration found.", new StringOrigin("Budget handling"), Severity.Warning));
				budgetConfiguration = new BudgetConfiguration();
			}
			return budgetConfiguration;
		}

		/// <summary>
		/// User settings are applied only when the view is first created; later calls return the
		/// same instance.
		/// </summary>
		internal RuntimeResourceView GetViewInstance()
		{
			if (view == null)
			{
				view = new RuntimeResourceView(this);

				IUserSettingsService serviceInstance = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
				view.LoadSettings(UserSettingsPrefix, serviceInstance.UserSettings);
			}
			return view;
		}

		/// <summary>
		/// Saves under the same prefix that GetViewInstance loads from, and only if the view was
		/// ever created.
		/// </summary>
		private void PanelServiceClosing(IPanelService service)
		{
			if (view != null)
			{
				IUserSettingsService serviceInstance = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
				view.SaveSettings(UserSettingsPrefix, serviceInstance.UserSettings);
			}
		}
		#endregion

		#region Runtime manager setup and teardown
		/// <summary>
		/// Gets the generic pool info storing the limit of individual types of resource pools
		/// and their names.
		/// </summary>
		public ResourceTypePoolInfo PoolInfo
		{
			// The first access also loads the budget configuration through the BudgetConfiguration
			// property if it has not been loaded yet.
			get { return poolInfo ?? (poolInfo = new ResourceTypePoolInfo(BudgetConfiguration)); }
		}
		
		/// <summary>
		/// Resource profiler error messages navigation. This is most likely initiated by budget
		/// violation messages.
		/// </summary>
		public void GoTo(IErrorMessageOrigin origin)
		{
			// The cast holds because the constructor registered this service only for
			// BudgetOrigin. The origin's platform, partition and owner become the view's filters
			// before the window is activated.
			var budgetOrigin = (BudgetOrigin)origin;
			view.TargetPlatformFilter = TargetPlatformFactory.Instance[budgetOrigin.PlatformID];
			view.PartitionFilter = budgetOrigin.Partition;
			view.OwnerFilter = RuntimeResourceOwnerFactory.Instance[budgetOrigin.OwnerID];
			ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("RuntimeResourceView");
		}

		/// <summary>
		/// Gets the runtime resource manager, creating it if necessary.
		/// </summary>
		public LiveRuntimeResourceManager LiveManager
		{
			get
			{
				// Created on first access and reused afterwards; Dispose nulls it.
				if (liveManager != null) return liveManager;
				
				liveManager = new LiveRuntimeResourceManager(PoolInfo) { Budget = Budget };
				// Packing is set before the Changed handler is attached, so this assignment does
				// not run LiveManagerPackingChanged.
				liveManager.Packing.Value = false;
				liveManager.Packing.Changed += LiveManagerPackingChanged;
				liveManager.BudgetChanged += OnBudgetChanged;
				liveManager.Totals.Changed += OnTotalsChanged;

				// A binding wraps an existing liveManager, so none can exist before the manager
				// itself is created.
				G2Debug.Assert(sceneBinding == null);
				if (ShouldBindDocument)
				{
					BindDocument();
				}

				return liveManager;
			}
		}

		/// <summary>
		/// Creates a SceneBinding over the live manager for the current document. It expects a
		/// document to be set, and uses the view, or the main form if there is no view, as the
		/// owner of the progress window.
		/// </summary>
		private void BindDocument()
		{
			IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
			using (ProgressLogWindow.ShowIfHidden((IWin32Window)view ?? panelService.MainForm))
			using (Progress.Start("Updating Resource Profiler"))
			{
				G2Debug.Assert(document != null);
				sceneBinding = new SceneBinding(liveManager);
				sceneBinding.Document = document;
			}
		}

		private void UnBindDocument()
		{
			using (Progress.Start("Resetting Resource Profiler"))
			{
				// DisposeAndNull leaves the field null, so GetStreamingStateTrackerNode returns
				// null and the live path of FindEntityNode finds nothing until the next bind.
				DisposableUtil.DisposeAndNull(ref sceneBinding);
			}
		}

		private bool ShouldBindDocument
		{
			get
			{
				// A scene is bound only while a live manager exists and its Packing flag is on.
				return liveManager != null && liveManager.Packing.Value;
			}
		}

		/// <summary>
		/// Gets the diff runtime resource manager, creating it if necessary.
		/// </summary>
		public DiffRuntimeResourceManager DiffManager
		{
			// Created with the Budget current at that time; UpdateBudget later swaps in a new
			// Budget.
			get { return diffManager ?? (diffManager = new DiffRuntimeResourceManager { Budget = Budget }); }
		}

		#endregion

		#region Build list handling
		/// <summary>
		/// Built in the constructor from the snapshot path in the settings and disposed in Dispose.
		/// </summary>
		BuildList buildList;

		/// <summary>
		/// Gets the build list.
		/// </summary>
		public BuildList BuildList
		{
			get { return buildList; }
		}
		#endregion

		#region Naming
		/// <summary>
		/// Formats a runtime resource graph node ID as a string.
		/// </summary>
		/// <param name="nodeID">The ID.</param>
		/// <returns>The name.</returns>
		public string FormatNodeID(RuntimeResourceGraphNodeID nodeID)
		{
			// The resource ID is tried first, then the entity ID, then the node ID's own ToString.
			if (nodeID.ResourceID != null)
			{
				return RuntimeResourceGraphNodeCellViewerManager.ToFriendlyString(nodeID.ResourceID);
			}
			
			if (nodeID.EntityID != null)
			{
				return GetAnyEntityPath(nodeID.EntityID);
			}

			return nodeID.ToString();
		}

		/// <summary>
		/// Formats a streaming state entity ID as a string.
		/// </summary>
		/// <param name="streamingStateID">The ID.</param>
		/// <returns>The name.</returns>
		public string FormatStreamingStateID(EntityID streamingStateID)
		{
			return GetAnyEntityName(streamingStateID);
		}

		/// <summary>
		/// Formats a partition as a string.
		/// </summary>
		/// <param name="partition">The partition.</param>
		/// <returns>The name.</returns>
		public string FormatPartition(Partition partition)
		{
			return partition.GetFriendlyName(GetAnyEntityName);
		}

		/// <summary>
		/// Formats a column partition.
		/// </summary>
		/// <param name="columnPartition">The column partition.</param>
		/// <param name="columnDataVersion">The column data version.</param>
		/// <returns>The name.</returns>
		public string FormatPartition(Partition columnPartition, DataVersion columnDataVersion)
		{
			return DiffRuntimeResourceNode.GetVersionedFieldName(FormatPartition(columnPartition), columnDataVersion);
		}

		/// <summary>
		/// Null gives "None". Otherwise each DataVersion is tried in enum order and the first
		/// entity found supplies the name. With no view, no snapshot or no match, the ID's string
		/// is returned.
		/// </summary>
		private string GetAnyEntityName(EntityID id)
		{
			if (id == null)
			{
				return "None";
			}

			foreach (DataVersion version in Enum.GetValues(typeof(DataVersion)))
			{
				EntityNode node = FindEntityNode(id, version);
				if (node != null)
				{
					return node.Name;
				}
			}
			return id.ToString();
		}

		/// <summary>
		/// Gets the entity path of an entity ID.
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <returns>The path.</returns>
		public string GetAnyEntityPath(EntityID id)
		{
			// Same search as GetAnyEntityName, but it returns the entity path.
			foreach (DataVersion version in Enum.GetValues(typeof(DataVersion)))
			{
				EntityNode node = FindEntityNode(id, version);
				if (node != null)
				{
					return node.Path;
				}
			}
			return id.ToString();
		}
		#endregion

		#region Data lookup

		/// <summary>
		/// Gets the streaming state tracker node for a given ID.
		/// </summary>
		/// <param name="entityID">The streaming state entity ID.</param>
		/// <returns>The streaming states tracker node, or null if it is missing.</returns>
		public IStreamingStateTrackerNode GetStreamingStateTrackerNode(EntityID entityID)
		{
			// Null whenever no scene is bound, that is, with no live manager or with packing off.
			if (sceneBinding == null) return null;
			return sceneBinding.GetStreamingStateTrackerNode(entityID);
		}

		/// <summary>
		/// Finds an entity node from an entity ID.
		/// </summary>
		/// <param name="id">The ID of an entity to look for.</param>
		/// <returns>The entity node if found, null if not found.</returns>
		public EntityNode FindEntityNode(EntityID id, DataVersion version)
		{
			// Looks up an entity in the snapshot the view has selected for the given version. It
			// returns null with no view, with no snapshot selected, or when nothing matches.
			if (view == null)
			{
				return null;
			}

			// DataVersion.Old uses the old selection; every other version uses the new one.
			var snapshotSelection = version == DataVersion.Old ? view.OldSnapshotSelection : view.NewSnapshotSelection;

			if (!InfoFileSelector.IsNoSnapshotSelection(snapshotSelection))
			{
				if (InfoFileSelector.IsLiveSnapshotSelection(snapshotSelection))
				{
					EntityNode liveEntityNode = sceneBinding != null ? sceneBinding.FindEntityNode(id) : null;
					if (liveEntityNode != null)
					{
						return liveEntityNode;
					}
				}
				else
				{
					// Non-live snapshots are searched linearly through every user of every
					// resource node in the diff manager's contents for that version, and the first
					// EntityNode with a matching ID is returned.
					foreach (var resourceNode in DiffManager.GetVersionContents(version).Items)
					{
						foreach (var user in ((IRuntimeResourceNode)resourceNode).Users)
						{
							var entityNode = user.Source as EntityNode;
							if (entityNode != null && entityNode.ID == id)
							{
								return entityNode;
							}
						}
					}
				}
			}
			return null;
		}
		#endregion

		#region Disposal

		/// <summary>
		///  Releases bound resources.
		/// </summary>
		/// <param name="disposing">True to dispose managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The validation handler is detached before the error lists are destroyed and
				// nulled below, so a late Invoke cannot reach ValidateBudget after that.
				budgetValidationLimiter.Invoked -= ValidateBudget;

				if (validationErrors != null)
				{
					ErrorManager.Instance.DestroyLocalList(validationErrors);
					validationErrors = null;
				}
				if (loadErrors != null)
				{
					ErrorManager.Instance.DestroyLocalList(loadErrors);
					loadErrors = null;
				}
				ErrorManager.Instance.RemoveNavigation(this);

				DisposableUtil.DisposeAndNull(ref buildList);
				
				DisposableUtil.DisposeAndNull(ref sceneBinding);

				// Handlers are removed before the manager is disposed and nulled on the next line.
				if (liveManager != null)
				{
					liveManager.Totals.Changed -= OnTotalsChanged;
					liveManager.BudgetChanged -= OnBudgetChanged;
				}
				DisposableUtil.DisposeAndNull(ref liveManager);
				DisposableUtil.DisposeAndNull(ref diffManager);
				DisposableUtil.DisposeAndNull(ref budgetValidationLimiter);
			}
		}

		#endregion

		#region Runtime manager change handling

		/// <summary>
		/// Binds when packing turns on with a live manager present, and unbinds otherwise.
		/// </summary>
		private void LiveManagerPackingChanged(Condition sender)
		{
			if (ShouldBindDocument)
			{
				BindDocument();
			}
			else
			{
				UnBindDocument();
			}
		}

		private void DocumentMainResourcePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateBudget();
		}

		/// <summary>
		/// Moves the MainResource handler to the new document and drops any binding to the old one
		/// before switching. It then rebuilds the budget for the new main resource and turns
		/// packing off, so the new document is bound only once packing is turned on again.
		/// </summary>
		private void DomServiceCurrentDocumentChanged(IEntityDocument newCurrentDocument)
		{
			if (document != null)
			{
				changeHandlers.Remove(document, "MainResource");
			}
			if (ShouldBindDocument)
			{
				UnBindDocument();
			}
			document = newCurrentDocument;
			if (document != null)
			{
				changeHandlers.Add(document, "MainResource", DocumentMainResourcePropertyChanged);
			}
			UpdateBudget();
			if(liveManager != null)
			{
				liveManager.Packing.Value = false;
			}
		}

		/// <summary>
		/// Budget object in effect for the RuntimeResourceView and main resource. Updated to
		/// render a highlight when setting are exceeded for each total displayed.
		/// </summary>
		private Budget Budget
		{
			// Built on demand from the configuration and the current document's main resource; a
			// missing document or an empty main resource gives ResourceID.Empty.
			get
			{
				if(budget != null) return budget;

				ResourceID mainResource = ((document == null) || document.MainResource.IsNullOrEmpty()) ? ResourceID.Empty : document.MainResource;
				budget = new Budget(BudgetConfiguration, mainResource);

				return budget;
			}
		}

		/// <summary>
		/// Updates static configuration source data (budget) by loading from settings.
		/// May be resource level sensitive.
		/// </summary>
		private void UpdateBudget()
		{
			// Clearing the cache makes the next Budget access build a new one; the first manager's
			// access builds it and the second gets the same instance.
			budget = null;

			// Rebind budget to runtime managers.
			if (diffManager != null)
			{
				diffManager.Budget = Budget;
			}
			if (liveManager != null)
			{
				liveManager.Budget = Budget;
			}
		}

		#endregion

		#region Budget validation

		private void OnBudgetChanged(object sender, Budget newBudget)
		{
			// Budget changes and totals changes share one path through the limiter into
			// ValidateBudget.
			budgetValidationLimiter.Invoke();
		}

		private void OnTotalsChanged()
		{
			budgetValidationLimiter.Invoke();
		}

		/// <summary>
		/// Inspects each runtime resource Total, comparing against the current budget if
		/// any. Adds an error message to our list for management.
		/// </summary>
		private void ValidateBudget()
		{
			// Indexes the current messages by origin so each origin's previous message can be
			// found below.
			var originMessageMap = validationErrors.ToDictionary(message => (BudgetOrigin) message.Subject);

			var partitionsInUse = new Set<Partition>(LiveManager.Totals.Partitions);
			// With several partitions, the empty partition is dropped: {empty, P1} becomes {P1},
			// while {empty} alone is kept.
			if (partitionsInUse.Count > 1)
			{
				partitionsInUse.Remove(new Partition(EntityID.Empty, null));
			}

			// Messages for partitions no longer in use are removed, since the loop below never
			// visits them.
			CollectionUtil.RemoveWhere(validationErrors, message => !partitionsInUse.Contains(((BudgetOrigin)message.Subject).Partition));

			// Load only global or local budget and pool usage
			bool? globalOnly = !LiveManager.Budget.IncludeGlobalResources ? false : (bool?) null;

			foreach (Partition partition in partitionsInUse)
			{
				foreach (TargetPlatform targetPlatform in TargetPlatformFactory.Instance.All)
				{
					foreach (RuntimeResourceOwner owner in RuntimeResourceOwnerFactory.Instance.Owners)
					{
						var row = LiveManager.Totals[targetPlatform.ID, partition, owner.ID, globalOnly];
						foreach (PoolID pool in targetPlatform.Pools)
						{
							var column = row.Table.Columns.IndexOf(pool.ToString());
							// Pools with no column in the row, or a DBNull value, produce no
							// message.
							if (column != -1 && !(row[column] is DBNull))
							{
								var amount = (StorageSize) row[column];
								var budget = Budget.GetAmount(targetPlatform.ID, pool, owner.ID);

								var origin = new BudgetOrigin(owner.ID, partition, targetPlatform.ID, pool);
								var percent = GetBudgetRelativePercentage(amount, budget);

								string description;
								Severity severity = GetBudgetViolationSeverity(percent, out description);

								ErrorMessage obsoleteMessage;
								// An unchanged message is kept as is. On a change, the old one is
								// removed and AddMessage adds a new one only for Error, so a drop
								// from over budget to within budget just removes the message.
								if (originMessageMap.TryGetValue(origin, out obsoleteMessage))
								{
									//  The new budget violation error differs from the existing one? Remove existing and replace.
									if (obsoleteMessage.Description != description || obsoleteMessage.Severity != severity)
									{
										validationErrors.Remove(obsoleteMessage);
										AddMessage(validationErrors, origin, severity, description);
									}
								}
								else
								{
									AddMessage(validationErrors, origin, severity, description);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns usage as a fraction of the budget: 150 bytes against 100 gives 1.5. A zero
		/// budget gives positive infinity for any usage and 0 when usage is also zero, which avoids
		/// dividing by zero.
		/// </summary>
		private static float GetBudgetRelativePercentage(StorageSize amount, StorageSize budget)
		{
			if (budget.Bytes != 0)
				return amount.Bytes/(float) budget.Bytes;
			if (amount.Bytes != 0)
				return float.PositiveInfinity;
			return 0;
		}
		
		/// <summary>
		/// Only Error severity is stored, so the list holds only over-budget messages and warnings
		/// are dropped.
		/// </summary>
		private void AddMessage(ICollection<ErrorMessage> list, BudgetOrigin origin, Severity severity, string description)
		{
			if (severity == Severity.Error)
			{
				list.Add(new ErrorMessage(description, origin, severity));
			}
		}

		/// <summary>
		/// Up to and including 1.0 counts as within budget: 1.0 gives Warning with "No budget
		/// violation.", while 1.01 or infinity gives Error with "Over budget.".
		/// </summary>
		private static Severity GetBudgetViolationSeverity(float percent, out string description)
		{
			if (percent <= 1)
			{
				description = "No budget violation.";
				return Severity.Warning;
			}

			description = "Over budget.";
			return Severity.Error;
		}

		#endregion

		#region Resource profiler editor settings
		private BudgetConfiguration budgetConfig;

		/// <summary>
		/// Loaded from editor settings on first access; loading may add entries to loadErrors.
		/// </summary>
		private BudgetConfiguration BudgetConfiguration
		{
			get { return budgetConfig ?? (budgetConfig = LoadBudgetConfiguration()); }
		}

		private ResourceTypePoolInfo poolInfo;
		
		private IEntityDocument document;
		private LiveRuntimeResourceManager liveManager;
		private DiffRuntimeResourceManager diffManager;
		/// <summary>
		/// Exists only while the live manager is packing; BindDocument and UnBindDocument set and
		/// clear it.
		/// </summary>
		private SceneBinding sceneBinding;

		/// <summary>
		/// Reads the Path attribute of every BuildRobotSnapshotSet node across all settings
		/// occurrences; the last one read wins, and a debug assertion expects at least one.
		/// </summary>
		private string GetBuildRobotSnapshotPath()
		{
			string res = null;

			IEnumerable<IXmlNodeListOccurence> resources = editorSettingsService.GetEditorSettingsNodes("/Settings/ResourceProfiler/BuildRobotSnapshotSet");
			foreach (IXmlNodeListOccurence resource in resources)
			{
				foreach (XmlNode node in resource.Nodes)
				{
					res = node.Attributes["Path"].Value;
				}
			}

			G2Debug.Assert(res != null);
			
			return res;

		}
		#endregion
	}
}
