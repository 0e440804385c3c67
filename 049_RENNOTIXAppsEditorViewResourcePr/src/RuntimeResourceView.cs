/*
 * A dockable panel that shows runtime resource profiling results in a grid, with toolbars for
 * filters, load progress, budget graphs and actions. The constructor builds the designer controls
 * and then wires helpers that all share one service: a snapshot manager, a list filter driven by a
 * binding over the toolbar selectors, a load-bar driver and budget graphs, and finally binds the
 * grid to them all. The panel follows the DOM service's current document so that entity renames in
 * its scene update names in the grid. Double-clicking a grid node selects an entity, lists the
 * user entities for a count field, or runs the resource's default action. Dispose unhooks every
 * event handler and disposes the helpers, but only unbinds the grid.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;

using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.EntityListWindows;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.BudgetIcons;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;

#endregion

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// Dock window for the resource profiler.
	/// </summary>
	internal sealed class RuntimeResourceView
		: DockWindow, IUserCustomizable
	{
		/// <summary>
		/// Assigned near the end of the constructor and used by Dispose, document tracking and
		/// entity lookups on double-click.
		/// </summary>
		private readonly IDOMService domService;

		private readonly IResourceActionsService resourceActionsService;

		private readonly RuntimeResourceService service;

		/// <summary>
		/// Public single-character string made from character code 0x2014, an em dash.
		/// </summary>
		public static readonly string NULL_STRING = ((char) 0x2014).ToString();

		#region Private Windows Forms Designer variables

		private System.ComponentModel.IContainer components;

		private RuntimeResourceGrid grid;

		private ToolStrip filterToolStrip;
		private ToolStripDropDownButton ownerSelector;
		private ToolStripDropDownButton targetPlatformSelector;
		private RefreshableToolStripComboBox templateRootSelector;
		private ToolStripTextBox substringFilterTextBox;

		private ToolStrip progressToolStrip;
		private ToolStripContainer toolStripContainer1;

		private ToolStripProgressBar loadBar;
		private ToolStripLabel languageLabel;
		private ToolStrip actionsToolStrip;
		private ToolStrip graphToolStrip;
		private ToolStrip infoToolStrip;

		private RefreshableToolStripComboBox streamingStateSelector;

		#endregion Private Windows Forms Designer variables

		#region Ctor and cleanup

		/// <summary>
		/// Disposes of the resources (other than memory) used by the <see cref="T:System.Windows.Forms.Form"></see>.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(
			bool disposing)
		{
			// Unbind must be done here and not in Closed() to avoid the need for weak event handlers.
			if (disposing && !IsDisposed)
			{
				// Eliminate references.
				domService.CurrentDocumentChanged -= domService_CurrentDocumentChanged;
				// Going through the property setter detaches scene_EntityRenamed from the current
				// scene, and a null value attaches nothing new.
				Document = null;

				// Unbind rather than Dispose because Grid will be re-created when this object is used again.
				grid.Unbind();

				// DisposeAndNull clears each field, so the null checks below also keep the event
				// unhooking from running on a field that is already cleared.
				DisposableUtil.DisposeAndNull(ref actions);
				DisposableUtil.DisposeAndNull(ref loadBarDriver);
				if (statusBarGraphs != null)
				{
					statusBarGraphs.GraphDoubleClicked -= statusBarGraphs_GraphDoubleClicked;
					DisposableUtil.DisposeAndNull(ref statusBarGraphs);
				}

				DisposableUtil.DisposeAndNull(ref filterBinding);
				DisposableUtil.DisposeAndNull(ref treeModel);

				if (snapshotManager != null)
				{
					snapshotManager.SnapshotSelectionChanged -= snapshotManager_SnapshotSelectionChanged;
					DisposableUtil.DisposeAndNull(ref snapshotManager);
				}

				// Must explicitly dispose components because not dispsed automatically because there is no Close.
				DisposableUtil.DisposeAndNull(ref components);
			}

			// The base class is disposed only after this panel's own handlers and helpers are
			// released.
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.filterToolStrip = new System.Windows.Forms.ToolStrip();
			this.targetPlatformSelector = new System.Windows.Forms.ToolStripDropDownButton();
			this.ownerSelector = new System.Windows.Forms.ToolStripDropDownButton();
			this.streamingStateSelector = new RENNOTIX.ToolsBase.Controls.RefreshableToolStripComboBox();
			this.templateRootSelector = new RENNOTIX.ToolsBase.Controls.RefreshableToolStripComboBox();
			this.substringFilterTextBox = new System.Windows.Forms.ToolStripTextBox();
			this.grid = new RENNOTIX.Apps.Editor.View.ResourceProfiler.RuntimeResourceGrid();
			this.progressToolStrip = new System.Windows.Forms.ToolStrip();
			this.loadBar = new System.Windows.Forms.ToolStripProgressBar();
			this.languageLabel = new System.Windows.Forms.ToolStripLabel();
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			this.graphToolStrip = new System.Windows.Forms.ToolStrip();
			this.infoToolStrip = new System.Windows.Forms.ToolStrip();
			this.actionsToolStrip = new System.Windows.Forms.ToolStrip();
			this.filterToolStrip.SuspendLayout();
			this.progressToolStrip.SuspendLayout();
			this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// filterToolStrip
			// 
			this.filterToolStrip.Dock = DockStyle.None;
			this.filterToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.filterToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.targetPlatformSelector,
            this.ownerSelector,
            this.streamingStateSelector,
            this.templateRootSelector,
            this.substringFilterTextBox});
			this.filterToolStrip.Location = new System.Drawing.Point(3, 25);
			this.filterToolStrip.Name = "filterToolStrip";
			this.filterToolStrip.Size = new System.Drawing.Size(625, 25);
			this.filterToolStrip.TabIndex = 1;
			this.filterToolStrip.Text = "toolStrip1";
			// 
			// targetPlatformSelector
			// 
			this.targetPlatformSelector.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.targetPlatformSelector.Name = "targetPlatformSelector";
			this.targetPlatformSelector.Size = new System.Drawing.Size(128, 22);
			this.targetPlatformSelector.Text = "<selected platform>";
			this.targetPlatformSelector.ToolTipText = "Filter results by selected platform.";
			// 
			// ownerSelector
			// 
			this.ownerSelector.Name = "ownerSelector";
			this.ownerSelector.Size = new System.Drawing.Size(115, 22);
			this.ownerSelector.Text = "<selected owner>";
			this.ownerSelector.ToolTipText = "Filter results by selected owner.";
			// 
			// streamingStateSelector
			// 
			this.streamingStateSelector.Name = "streamingStateSelector";
			this.streamingStateSelector.Size = new System.Drawing.Size(121, 25);
			this.streamingStateSelector.ToolTipText = "Filter results by selected streaming state.";
			// 
			// templateRootSelector
			// 
			this.templateRootSelector.Name = "templateRootSelector";
			this.templateRootSelector.Size = new System.Drawing.Size(250, 25);
			this.templateRootSelector.ToolTipText = "Filter results by selected template root";
			// 
			// substringFilterTextBox
			// 
			this.substringFilterTextBox.Name = "substringFilterTextBox";
			this.substringFilterTextBox.Size = new System.Drawing.Size(100, 25);
			this.substringFilterTextBox.ToolTipText = "Enter text to filter resource IDs by substring.";
			// 
			// grid
			// 
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.Location = new System.Drawing.Point(0, 0);
			this.grid.Name = "rootGrid";
			this.grid.NodeDoubleClicked += new NodeDoubleClickedHandler(rootGrid_NodeDoubleClicked);
			this.grid.Size = new System.Drawing.Size(888, 340);
			this.grid.TabIndex = 0;
			// 
			// progressToolStrip
			// 
			this.progressToolStrip.Dock = DockStyle.None;
			this.progressToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.progressToolStrip.Items.AddRange(new ToolStripItem[] {
            this.loadBar});
			this.progressToolStrip.Location = new System.Drawing.Point(3, 0);
			this.progressToolStrip.Name = "progressToolStrip";
			this.progressToolStrip.Size = new System.Drawing.Size(105, 27);
			this.progressToolStrip.TabIndex = 2;
			this.progressToolStrip.Text = "toolStrip2";
			// 
			// loadBar
			// 
			this.loadBar.Name = "loadBar";
			this.loadBar.Size = new System.Drawing.Size(100, 24);
			this.loadBar.Step = 1;
			this.loadBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.loadBar.ToolTipText = "Shows progress of loading of derived resource information.";
			// 
			// toolStripContainer1
			// 
			this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.progressToolStrip);
			this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.graphToolStrip);
			this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.infoToolStrip);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.grid);
			this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(888, 340);
			this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStripContainer1.LeftToolStripPanelVisible = false;
			this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.RightToolStripPanelVisible = false;
			this.toolStripContainer1.Size = new System.Drawing.Size(888, 417);
			this.toolStripContainer1.TabIndex = 3;
			this.toolStripContainer1.Text = "toolStripContainer1";
			// 
			// toolStripContainer1.TopToolStripPanel
			// 
			this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.actionsToolStrip);
			this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.filterToolStrip);
			// 
			// graphToolStrip
			// 
			this.graphToolStrip.Dock = DockStyle.None;
			this.graphToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.graphToolStrip.Location = new System.Drawing.Point(258, 0);
			this.graphToolStrip.Name = "graphToolStrip";
			this.graphToolStrip.Size = new System.Drawing.Size(102, 25);
			this.graphToolStrip.TabIndex = 3;
			this.graphToolStrip.Text = "toolStrip2";
			// 
			// infoToolStrip
			// 
			this.infoToolStrip.Dock = DockStyle.None;
			this.infoToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.infoToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.languageLabel});
			this.infoToolStrip.Location = new System.Drawing.Point(258, 0);
			this.infoToolStrip.Name = "infoToolStrip";
			this.infoToolStrip.Size = new System.Drawing.Size(102, 25);
			this.infoToolStrip.TabIndex = 4;
			this.infoToolStrip.Text = "toolStrip4";
			// 
			// actionsToolStrip
			// 
			this.actionsToolStrip.Dock = DockStyle.None;
			this.actionsToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.actionsToolStrip.Location = new System.Drawing.Point(3, 0);
			this.actionsToolStrip.Name = "actionsToolStrip";
			this.actionsToolStrip.Size = new System.Drawing.Size(102, 25);
			this.actionsToolStrip.TabIndex = 1;
			this.actionsToolStrip.Text = "toolStrip3";
			// 
			// RuntimeResourceView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.toolStripContainer1);
			this.Name = "RuntimeResourceView";
			this.Size = new System.Drawing.Size(888, 417);
			this.Tag = "Help: Resource Profiler ; Resource Profiler Web";
			this.Text = "Resource profiler";
			this.filterToolStrip.ResumeLayout(false);
			this.filterToolStrip.PerformLayout();
			this.progressToolStrip.ResumeLayout(false);
			this.progressToolStrip.PerformLayout();
			this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
			this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.PerformLayout();
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion Ctor and cleanup

		/// <summary>
		/// Creates the view for the given service.
		/// </summary>
		public RuntimeResourceView(
			RuntimeResourceService service)
		{
			// Every helper created below is given this same service instance.
			this.service = service;

			// Required for Windows Form Designer support.
			this.InitializeComponent();

			this.ownerSelector.Image = Singleton<IconMap>.Instance.AllRuntimeResourceOwnersIcon;

			// Toolbars are arranged in the order passed: actions before filters at the top, then
			// progress, graphs and info at the bottom.
			ControlUtil.ArrangeToolStrips(toolStripContainer1.TopToolStripPanel, actionsToolStrip, filterToolStrip);
			ControlUtil.ArrangeToolStrips(toolStripContainer1.BottomToolStripPanel, progressToolStrip, graphToolStrip, infoToolStrip);
			// The cue banner text appears in the substring box only while it is empty.
			ControlUtil.SetCueBanner(this.substringFilterTextBox.TextBox, "Substring filter");

			this.resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();
			// The snapshot manager must exist before grid.Bind, and its selection event keeps the
			// window title current.
			this.snapshotManager = new SnapshotManager(this.service);
			this.snapshotManager.SnapshotSelectionChanged += this.snapshotManager_SnapshotSelectionChanged;

			this.treeModel = new RuntimeResourceListFilter(service, this.grid);

			// The binding connects the toolbar selectors to the tree model, so treeModel must be
			// created first; the load bar and budget graphs take this binding and therefore come
			// after it.
			this.filterBinding = new RuntimeResourceListFilterBinding(service, this.treeModel, this.ownerSelector,
				this.targetPlatformSelector, this.templateRootSelector, this.substringFilterTextBox, this.streamingStateSelector);
			this.loadBarDriver = new LoadBarBinding(service, this.loadBar, this.filterBinding);

			this.statusBarGraphs = new BudgetGraphBinding(service, this.filterBinding, graphToolStrip);
			this.statusBarGraphs.GraphDoubleClicked += this.statusBarGraphs_GraphDoubleClicked;

			// The grid is bound last, once the filter, binding and snapshot manager all exist.
			grid.Bind(service, filterBinding, treeModel, snapshotManager);

			// One action set feeds both the grid's context menu and the actions toolbar.
			this.actions = new RuntimeResourceViewActions(this, this.service);
			this.actions.ContextMenuGroup.RegisterToolStrip(grid.GridContextMenuStrip);
			this.actions.ToolBarGroup.RegisterToolStrip(this.actionsToolStrip);

			// The language is read once here and is not refreshed anywhere else in this class.
			this.languageLabel.Text = $"Language: {service.LiveManager.CurrentLanguage}";

			domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

			// The handler is subscribed before the current document is read, and assigning
			// Document attaches the rename handler to its scene.
			domService.CurrentDocumentChanged += domService_CurrentDocumentChanged;

			Document = domService.CurrentDocument;
		}

		/// <summary>
		/// These filter properties pass straight through to the filter binding, which holds the
		/// actual state.
		/// </summary>
		internal TargetPlatform TargetPlatformFilter
		{
			get
			{
				return this.filterBinding.TargetPlatformFilter;
			}

			set
			{
				this.filterBinding.TargetPlatformFilter = value;
			}
		}

		internal RuntimeResourceOwner OwnerFilter
		{
			get
			{
				return this.filterBinding.OwnerFilter;
			}

			set
			{
				this.filterBinding.OwnerFilter = value;
			}
		}

		internal Partition PartitionFilter
		{
			get
			{
				return this.filterBinding.PartitionFilter;
			}

			set
			{
				this.filterBinding.PartitionFilter = value;
			}
		}
		/// <summary>
		/// Read-only views of the selections held by the snapshot manager.
		/// </summary>
		internal ISnapshotSelection OldSnapshotSelection
		{
			get
			{
				return snapshotManager.OldSnapshotSelection;
			}
		}
		internal ISnapshotSelection NewSnapshotSelection
		{
			get
			{
				return snapshotManager.NewSnapshotSelection;
			}
		}

		/// <summary>
		/// This is for commands executed from the tree view - commands executed when the config view is active should look at the active grid through <see cref="GridsSelected"/>.
		/// </summary>
		internal ActionGroup RootGridTreeActions
		{
			get
			{
				return grid.RootGridTreeActions;
			}
		}

		internal SimpleCondition GridsSelected
		{
			get
			{
				return grid.GridsSelected;
			}
		}

		internal SimpleCondition FilterOtherStreamingStateUsers
		{
			get
			{
				return grid.FilterOtherStreamingStateUsers;
			}
		}

		internal void ResetColumnOrder()
		{
			grid.ResetColumnOrder();
		}

		/// <summary>
		/// The current Scene is passed between the two selections and is null when no document is
		/// set.
		/// </summary>
		internal void LoadBuilds(ISnapshotSelection oldVersionSnapshotSelection, ISnapshotSelection newVersionSnapshotSelection)
		{
			snapshotManager.LoadBuilds(oldVersionSnapshotSelection, Scene, newVersionSnapshotSelection);
		}

		public void SelectResources(Set<ResourceID> ids)
		{
			grid.SelectResources(ids);
		}

		/// <summary>
		/// Null when there is no document, and callers must handle that.
		/// </summary>
		private Scene Scene
		{
			get
			{
				if (document == null)
					return null;

				return document.SceneEntity;
			}
		}

		internal Xceed.Grid.DetailGrid CurrentGrid
		{
			get
			{
				return grid.CurrentGrid;
			}
		}

		internal IEnumerable<Xceed.Grid.Row> CurrentGridFooterRows
		{
			get
			{
				return grid.CurrentGridFooterRows;
			}
		}

		internal SimpleCondition FilterSmallFiles
		{
			get
			{
				return filterBinding.FilterSmallFiles;
			}
		}

		internal SimpleCondition FilterUnassignedFiles
		{
			get
			{
				return filterBinding.FilterUnassignedFiles;
			}
		}

		internal SimpleCondition FilterModuleOnlyFiles
		{
			get
			{
				return filterBinding.FilterModuleOnlyFiles;
			}
		}

		internal SimpleCondition FilterLoadedFiles
		{
			get
			{
				return filterBinding.FilterLoadedFiles;
			}
		}

		internal SimpleCondition FilterGlobalFiles
		{
			get
			{
				return filterBinding.FilterGlobalFiles;
			}
		}

		/// <summary>
		/// The setter detaches from the old scene before switching and attaches to the new one, so
		/// setting the same document twice does not add a duplicate handler; all entity names in
		/// the grid are refreshed whenever a scene is attached.
		/// </summary>
		IEntityDocument Document
		{
			get
			{
				return this.document;
			}

			set
			{
				if (Scene != null)
					Scene.EntityRenamed -= scene_EntityRenamed;

				this.document = value;

				if (Scene != null)
				{
					Scene.EntityRenamed += scene_EntityRenamed;
					grid.UpdateEntityNames();
				}
			}
		}

		void rootGrid_NodeDoubleClicked(RuntimeResourceGraphNodeID nodeID, string fieldName)
		{
			{
				// An entity ID takes precedence: if present, the entity is selected on its own or
				// a message is shown, and the resource path is never reached.
				EntityID entityID = nodeID.EntityID;
				if (entityID != null)
				{
					// The lookup uses the DOM service's current scene, not the cached Scene
					// property.
					Entity entity = this.domService.CurrentScene.FindEntity(entityID);
					if (entity == null)
					{
						Dialog.Show(new DialogMessage("Entity no longer present",
							$"Entity {service.GetAnyEntityPath(entityID)} with ID {entityID} is not present in the live scene."));
						return;
					}

					CoreEntityCommands.SelectEntities(ListUtil.GetSingleElementList(entity), true);
					return;
				}
			}

			ResourceID resourceID = nodeID.ResourceID;
			if (resourceID == null)
				return;

			// A field such as an old-version count column is reduced to its base name to test for
			// COUNT, and its prefix then picks the Old or New data version.
			if (DiffRuntimeResourceNode.GetNonVersionedFieldName(fieldName) == RuntimeResourceNode.COUNT.Name)
			{
				DataVersion dataVersion = DiffRuntimeResourceNode.IsOldFieldName(fieldName) ? DataVersion.Old : DataVersion.New;
				ISnapshotSelection snapshotSelection;
				// Nothing happens when no snapshot is selected for that version.
				if (!snapshotManager.TryGetSnapshotSelection(dataVersion, out snapshotSelection))
					return;

				if (!InfoFileSelector.IsLiveSnapshotSelection(snapshotSelection))
				{
					Dialog.ShowInformation("Bringing up list of user entities is only supported in live scene profiling for now.");
					return;
				}

				// Contents can be null, for example before a version is loaded, and in that case
				// the handler returns quietly.
				RuntimeResourceList snapshotResources = this.service.DiffManager.GetVersionContents(dataVersion);
				if (snapshotResources == null)
					return;

				IRuntimeResourceNode resource = (IRuntimeResourceNode) snapshotResources[resourceID];
				List<EntityListItem> listItems = new List<EntityListItem>();
				// Each user entity key is resolved to its live entity node for the same data
				// version.
				foreach (EntityID entityID in resource.UserEntities.Keys)
				{
					LiveEntityNode snapshotEntity = (LiveEntityNode) service.FindEntityNode(entityID, dataVersion);
					listItems.Add(new EntityListItem(snapshotEntity.Entity));
				}

				// Entity list slot 0 is overwritten and its window activated only when at least
				// one entity was found.
				if (listItems.Count > 0)
				{
					Singleton<EntityListManager>.Instance.SetList(0, listItems);
					Singleton<EntityListWindowManager>.Instance.ActivateWindow(0);
				}
			}
			else
			{
				// A derived resource is examined through its source, so double-clicking a derived
				// entry opens the resource it came from.
				ResourceID resourceIDToExamine = resourceID.IsDerived ? resourceID.SourceResourceID : resourceID;
				RENNOTIX.Tools.ActionSystem.Action viewAction = this.resourceActionsService.GetDefaultAction(resourceIDToExamine);
				if (viewAction == null)
					return;

				// The selection is set before the action runs so the action acts on this resource.
				resourceActionsService.SelectedResources = new[]{resourceIDToExamine};
				viewAction.ExecuteOnly();
			}
		}

		void domService_CurrentDocumentChanged(IEntityDocument newCurrentDocument)
		{
			Document = newCurrentDocument;
		}

		void scene_EntityRenamed(Entity entity, string name, string oldName)
		{
			grid.UpdateEntityName(entity);
		}

		void snapshotManager_SnapshotSelectionChanged()
		{
			UpdateTitle();
		}

		void statusBarGraphs_GraphDoubleClicked(TargetPlatformID? targetPlatformID)
		{
			IPanelService panel = ServiceManager.Instance.GetServiceInstance<IPanelService>();
			// The name passed matches this panel's Name, so the profiler is brought forward; a
			// null platform leaves the current platform filter unchanged.
			panel.ActivateDockWindow("RuntimeResourceView");
			if (targetPlatformID != null)
				filterBinding.TargetPlatformFilter = Singleton<TargetPlatformFactory>.Instance[(TargetPlatformID) targetPlatformID];
		}

		void UpdateTitle()
		{
			ISnapshotSelection newSelection;
			// The success results are ignored, and whatever the out values hold is passed to the
			// description helper.
			snapshotManager.TryGetSnapshotSelection(DataVersion.New, out newSelection);
			ISnapshotSelection oldSelection;
			snapshotManager.TryGetSnapshotSelection(DataVersion.Old, out oldSelection);

			Text = $"Resource Profiler - New: {SnapshotManager.GetSnapshotSelectionDescription(newSelection)}, Old: {SnapshotManager.GetSnapshotSelectionDescription(oldSelection)}";
		}

		#region interface IUserCustomizable Members

		/// <summary>
		/// Load settings for panel.
		/// </summary>
		public void LoadSettings(
			string prefix,
			IUserSettings settings)
		{
			// Settings are stored and restored entirely by the grid under the given prefix.
			grid.LoadSettings(prefix, settings);
		}

		/// <summary>
		/// Save settings for panel.
		/// </summary>
		public void SaveSettings(
			string prefix,
			IUserSettings settings)
		{
			grid.SaveSettings(prefix, settings);
		}

		#endregion

		#region Private Instance Properties

		private RuntimeResourceViewActions actions;
		private IEntityDocument document;
		private RuntimeResourceListFilter treeModel;
		private RuntimeResourceListFilterBinding filterBinding;
		private LoadBarBinding loadBarDriver;
		private BudgetGraphBinding statusBarGraphs;
		/// <summary>
		/// Created in the constructor; Dispose checks it for null before unhooking its event.
		/// </summary>
		private SnapshotManager snapshotManager = null;

		#endregion
	}
}
