/*
 * Shows the properties of a set of target entities in an editable tree grid, with a toolbar for
 * freezing the selection, copying and pasting single values or whole groups of properties,
 * toggling columns, grouping and an info panel, and cloning the grid into a floating window. An
 * EntityPropertyWrapperManager supplies the wrappers. The grid builds one node per wrapper, and as
 * each node is initialized it borrows an inline editor panel from a shared pool, handing the panel
 * back when the node is disposed. Manager events refresh the entities label, the float button and
 * the live-debug subscription, and raise Emptied when no wrappers remain; none of this happens
 * while sleep mode has detached the grid. Settings are only saved after they have been loaded
 * once, and the cloning constructor copies its toggles from a source control onto a frozen manager
 * that it owns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Controls.ValueEditor;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.LiveDebug;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors;
using RENNOTIX.ToolsBase.View.CommonPropertyEditors;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
	/// <summary>
	/// Help topics come from the manager's target entities, and FocusWrapper gives the refocus
	/// helper a way to move keyboard focus to a wrapper's node.
	/// </summary>
	public sealed class EntityPropertyGridControl : UserControl, IHasHelpTopics, RefocusUtil.ICanFocusWrapper
	{
		/// <summary>
		/// Passed to the private constructor as wrapperManagerIsOwned. An owned manager is disposed
		/// in Dispose, while a shared one only loses its reference.
		/// </summary>
		const bool WRAPPER_MANAGER_OWNED = true;
		const bool WRAPPER_MANAGER_SHARED = false;
		const int MAX_HELP_TOPICS_FROM_ENTITY_TYPES = 10;
		/// <summary>
		/// Group-by property the grid uses while the grouping button is checked; unchecking the
		/// button sets an empty string instead.
		/// </summary>
		const string CATEGORY_FIELD_NAME = "Category";
		/// <summary>
		/// Starting height for a fly-out editor, before ShowFlyOut clamps it to the drop-down's
		/// minimum and maximum sizes.
		/// </summary>
		const int DEFAULT_FLY_OUT_HEIGHT = 150;
		
		/// <summary>
		/// Every constructor chains to this one. It builds the child controls and gives the grid a
		/// back reference, which the Delete shortcut uses to reach ResetSelectedNode.
		/// </summary>
		EntityPropertyGridControl()
		{
			InitializeComponent();
			gridControl.Owner = this;
		}

		/// <summary>
		/// Set while flyOutDropDown_Torn closes the drop-down. The tear handler has already taken
		/// the panel away and disposes it itself, so the Closed handler must not try to dispose a
		/// panel that is now null.
		/// </summary>
		readonly ScopeFlag ignoreFlyOutDropDownClosed = new ScopeFlag();

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.DebugUnsubscribeEntity();

				// The DOM service and the floating window's WindowClosed are reached through a
				// global instance and a static event, so their handlers must be removed here or
				// they keep this control reachable after disposal.
				var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
				domService.CurrentDocumentChanging -= this.DomServiceOnCurrentDocumentChanging;
				EntityPropertyGridFloatingWindow.WindowClosed -= EntityPropertyGridFloatingWindow_WindowClosed;
				if (gridControl != null)
				{
					// Clears the edited wrappers while the pool field is still set, so node
					// disposal can still hand panels back to it before the field is nulled on the
					// next line.
					gridControl.Edit<EntityPropertyWrapper>(null);
				}
				inlinePropertyEditorPanelPool = null;
				DisposableUtil.DisposeAndNull(ref flyOutDropDown);
				if (wrapperManager != null)
				{
					wrapperManager.TargetEntitiesChanged -= WrapperManager_TargetEntitiesChanged;
					wrapperManager.AfterWrapperCollectionChanged -= WrapperManager_AfterWrapperCollectionChanged;
					// Only the cloning constructor creates an owned manager. A shared manager
					// belongs to whoever passed it in, so it is just dropped here.
					if (wrapperManagerIsOwned)
					{
						DisposableUtil.DisposeAndNull(ref wrapperManager);
					}
					else
					{
						wrapperManager = null;
					}
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Designer Generated Code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		    this.components = new System.ComponentModel.Container();
		    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EntityPropertyGridControl));
		    this.gridContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
		    this.toolStrip = new RENNOTIX.ToolsBase.Controls.ToolStripEx();
		    this.pasteButton = new System.Windows.Forms.ToolStripButton();
		    this.copyButton = new System.Windows.Forms.ToolStripButton();
		    this.freezeButton = new System.Windows.Forms.ToolStripButton();
		    this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
		    this.pastepropertiesButton = new System.Windows.Forms.ToolStripButton();
		    this.copyPropertiesButton = new System.Windows.Forms.ToolStripButton();
		    this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
		    this.infoPanelButton = new System.Windows.Forms.ToolStripButton();
		    this.groupingButton = new System.Windows.Forms.ToolStripButton();
		    this.settingsToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
		    this.displayNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		    this.typeColumnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		    this.exposingColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		    this.showTargetEntitiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		    this.autoResizeColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		    this.autoSpinnersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		    this.showLiveValuesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		    this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
		    this.removePropertyButton = new System.Windows.Forms.ToolStripButton();
		    this.floatButton = new System.Windows.Forms.ToolStripButton();
		    this.splitContainer1 = new System.Windows.Forms.SplitContainer();
		    this.splitContainerGrid = new System.Windows.Forms.SplitContainer();
		    this.labelEntities = new System.Windows.Forms.Label();
		    this.gridControl = new EntityPropertyGridControl.EntityPropertyGridControlValueEditorControl();
		    this.nameColumn = new RENNOTIX.ToolsBase.Controls.ValueEditor.ValueColumn();
		    this.valueColumn = new RENNOTIX.ToolsBase.Controls.ValueEditor.ValueColumn();
		    this.liveValueColumn = new RENNOTIX.ToolsBase.Controls.ValueEditor.ValueColumn();
		    this.typeColumn = new RENNOTIX.ToolsBase.Controls.ValueEditor.ValueColumn();
		    this.exposedAsColumn = new RENNOTIX.ToolsBase.Controls.ValueEditor.ValueColumn();
		    this.exposesColumn = new RENNOTIX.ToolsBase.Controls.ValueEditor.ValueColumn();
		    this.infoPanel = new RENNOTIX.ToolsBase.View.EntityPropertyGrid.PropertyInfoPanel();
		    this.toolStrip.SuspendLayout();
		    this.splitContainer1.Panel1.SuspendLayout();
		    this.splitContainer1.Panel2.SuspendLayout();
		    this.splitContainer1.SuspendLayout();
		    this.splitContainerGrid.Panel1.SuspendLayout();
		    this.splitContainerGrid.Panel2.SuspendLayout();
		    this.splitContainerGrid.SuspendLayout();
		    this.SuspendLayout();
		    // 
		    // gridContextMenuStrip
		    // 
		    this.gridContextMenuStrip.Name = "gridContextMenuStrip";
		    this.gridContextMenuStrip.Size = new System.Drawing.Size(61, 4);
		    this.gridContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.gridContextMenuStrip_Opening);
		    this.gridContextMenuStrip.VisibleChanged += new System.EventHandler(this.OnGridContextMenuStripVisibleChanged);
		    // 
		    // toolStrip
		    // 
		    this.toolStrip.ClickThrough = true;
		    this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.freezeButton,
            this.copyButton,
            this.pasteButton,
            this.toolStripSeparator1,
            this.copyPropertiesButton,
            this.pastepropertiesButton,
            this.toolStripSeparator2,
            this.infoPanelButton,
            this.groupingButton,
            this.settingsToolStripDropDownButton,
            this.toolStripSeparator3,
            this.removePropertyButton,
            this.floatButton});
		    this.toolStrip.Location = new System.Drawing.Point(0, 0);
		    this.toolStrip.Name = "toolStrip";
		    this.toolStrip.Size = new System.Drawing.Size(428, 25);
		    this.toolStrip.TabIndex = 1;
		    this.toolStrip.Text = "toolStrip1";
		    // 
		    // pasteButton
		    // 
		    this.pasteButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.pasteButton.Image = global::RENNOTIX.ToolsBase.View.EntityPropertyGrid.Properties.Resources.PasteHS;
		    this.pasteButton.ImageTransparentColor = System.Drawing.Color.Black;
		    this.pasteButton.Name = "pasteButton";
		    this.pasteButton.Size = new System.Drawing.Size(23, 22);
		    this.pasteButton.Text = "Paste value";
		    this.pasteButton.ToolTipText = "Paste copied value into current property.";
		    this.pasteButton.Click += new System.EventHandler(this.pasteButton_Click);
		    // 
		    // copyButton
		    // 
		    this.copyButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.copyButton.Image = global::RENNOTIX.ToolsBase.View.EntityPropertyGrid.Properties.Resources.CopyHS;
		    this.copyButton.ImageTransparentColor = System.Drawing.Color.Black;
		    this.copyButton.Name = "copyButton";
		    this.copyButton.Size = new System.Drawing.Size(23, 22);
		    this.copyButton.Text = "Copy value";
		    this.copyButton.ToolTipText = "Copy value of current property.";
		    this.copyButton.Click += new System.EventHandler(this.copyButton_Click);
		    // 
		    // freezeButton
		    // 
		    this.freezeButton.CheckOnClick = true;
		    this.freezeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.freezeButton.Image = global::RENNOTIX.ToolsBase.View.EntityPropertyGrid.Properties.Resources.ActionRequired_03;
		    this.freezeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.freezeButton.Name = "freezeButton";
		    this.freezeButton.Size = new System.Drawing.Size(23, 22);
		    this.freezeButton.Text = "Freeze selection";
		    this.freezeButton.ToolTipText = "Freeze property grid selection to current state.";
		    this.freezeButton.CheckedChanged += new System.EventHandler(this.freezeButton_CheckedChanged);
		    // 
		    // toolStripSeparator1
		    // 
		    this.toolStripSeparator1.Name = "toolStripSeparator1";
		    this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
		    // 
		    // pastepropertiesButton
		    // 
		    this.pastepropertiesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.pastepropertiesButton.Image = global::RENNOTIX.ToolsBase.View.EntityPropertyGrid.Properties.Resources.PasteProps;
		    this.pastepropertiesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.pastepropertiesButton.Name = "pastepropertiesButton";
		    this.pastepropertiesButton.Size = new System.Drawing.Size(23, 22);
		    this.pastepropertiesButton.Text = "Paste Properties";
		    this.pastepropertiesButton.ToolTipText = "Pastes properties from the clipboard if possible";
		    this.pastepropertiesButton.Click += new System.EventHandler(this.pastepropertiesButton_Click);
		    // 
		    // copyPropertiesButton
		    // 
		    this.copyPropertiesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.copyPropertiesButton.Image = global::RENNOTIX.ToolsBase.View.EntityPropertyGrid.Properties.Resources.CopyProps;
		    this.copyPropertiesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.copyPropertiesButton.Name = "copyPropertiesButton";
		    this.copyPropertiesButton.Size = new System.Drawing.Size(23, 22);
		    this.copyPropertiesButton.Text = "Copy properties";
		    this.copyPropertiesButton.ToolTipText = "Copies selected properties to the clipboard";
		    this.copyPropertiesButton.Click += new System.EventHandler(this.copyPropertiesButton_Click);
		    // 
		    // toolStripSeparator2
		    // 
		    this.toolStripSeparator2.Name = "toolStripSeparator2";
		    this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
		    // 
		    // infoPanelButton
		    // 
		    this.infoPanelButton.CheckOnClick = true;
		    this.infoPanelButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.infoPanelButton.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
		    this.infoPanelButton.Image = ((System.Drawing.Image)(resources.GetObject("infoPanelButton.Image")));
		    this.infoPanelButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.infoPanelButton.Margin = new System.Windows.Forms.Padding(0, 1, 2, 2);
		    this.infoPanelButton.Name = "infoPanelButton";
		    this.infoPanelButton.Size = new System.Drawing.Size(23, 22);
		    this.infoPanelButton.Text = "i";
		    this.infoPanelButton.ToolTipText = "Turn on/off info panel at the bottom";
		    this.infoPanelButton.CheckedChanged += new System.EventHandler(this.infoPanelButton_CheckedChanged);
		    // 
		    // groupingButton
		    // 
		    this.groupingButton.Checked = true;
		    this.groupingButton.CheckOnClick = true;
		    this.groupingButton.CheckState = System.Windows.Forms.CheckState.Checked;
		    this.groupingButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
		    this.groupingButton.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
		    this.groupingButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.groupingButton.Name = "groupingButton";
		    this.groupingButton.Size = new System.Drawing.Size(23, 22);
		    this.groupingButton.Text = "G";
		    this.groupingButton.ToolTipText = "Turn on/off grouping by category";
		    this.groupingButton.CheckedChanged += new System.EventHandler(this.groupingButton_CheckedChanged);
		    // 
		    // settingsToolStripDropDownButton
		    // 
		    this.settingsToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.settingsToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.displayNameToolStripMenuItem,
            this.typeColumnToolStripMenuItem,
            this.exposingColumnsToolStripMenuItem,
            this.showTargetEntitiesToolStripMenuItem,
            this.showLiveValuesToolStripMenuItem,
            this.autoResizeColumnsToolStripMenuItem,
            this.autoSpinnersToolStripMenuItem});
		    this.settingsToolStripDropDownButton.Image = ((System.Drawing.Image)(resources.GetObject("settingsToolStripDropDownButton.Image")));
		    this.settingsToolStripDropDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.settingsToolStripDropDownButton.Margin = new System.Windows.Forms.Padding(2, 1, 0, 2);
		    this.settingsToolStripDropDownButton.Name = "settingsToolStripDropDownButton";
		    this.settingsToolStripDropDownButton.Size = new System.Drawing.Size(29, 22);
		    this.settingsToolStripDropDownButton.Text = "Settings";
		    // 
		    // displayNameToolStripMenuItem
		    // 
		    this.displayNameToolStripMenuItem.Checked = true;
		    this.displayNameToolStripMenuItem.CheckOnClick = true;
		    this.displayNameToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
		    this.displayNameToolStripMenuItem.Name = "displayNameToolStripMenuItem";
		    this.displayNameToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
		    this.displayNameToolStripMenuItem.Text = "Display name";
		    this.displayNameToolStripMenuItem.ToolTipText = "Turns on/off using the properties display name instead of the name";
		    this.displayNameToolStripMenuItem.CheckedChanged += new System.EventHandler(this.displayNameButton_CheckedChanged);
		    // 
		    // typeColumnToolStripMenuItem
		    // 
		    this.typeColumnToolStripMenuItem.CheckOnClick = true;
		    this.typeColumnToolStripMenuItem.Name = "typeColumnToolStripMenuItem";
		    this.typeColumnToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
		    this.typeColumnToolStripMenuItem.Text = "Show type column";
		    this.typeColumnToolStripMenuItem.ToolTipText = "Show/Hide Type Column";
		    this.typeColumnToolStripMenuItem.CheckedChanged += new System.EventHandler(this.typeColumnButton_CheckedChanged);
		    // 
		    // exposingColumnsToolStripMenuItem
		    // 
		    this.exposingColumnsToolStripMenuItem.CheckOnClick = true;
		    this.exposingColumnsToolStripMenuItem.Name = "exposingColumnsToolStripMenuItem";
		    this.exposingColumnsToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
		    this.exposingColumnsToolStripMenuItem.Text = "Show exposition columns";
		    this.exposingColumnsToolStripMenuItem.ToolTipText = "Show/Hide Exposes and Exposed as Columns";
		    this.exposingColumnsToolStripMenuItem.CheckedChanged += new System.EventHandler(this.expositionColumnsButton_CheckedChanged);
		    // 
		    // showTargetEntitiesToolStripMenuItem
		    // 
		    this.showTargetEntitiesToolStripMenuItem.CheckOnClick = true;
		    this.showTargetEntitiesToolStripMenuItem.Name = "showTargetEntitiesToolStripMenuItem";
		    this.showTargetEntitiesToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
		    this.showTargetEntitiesToolStripMenuItem.Text = "Show target entities";
		    this.showTargetEntitiesToolStripMenuItem.ToolTipText = "Turn on/off displaying target entities";
		    this.showTargetEntitiesToolStripMenuItem.CheckedChanged += new System.EventHandler(this.entitiesButton_CheckedChanged);
		    // 
		    // autoResizeColumnsToolStripMenuItem
		    // 
		    this.autoResizeColumnsToolStripMenuItem.Checked = true;
		    this.autoResizeColumnsToolStripMenuItem.CheckOnClick = true;
		    this.autoResizeColumnsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
		    this.autoResizeColumnsToolStripMenuItem.Name = "autoResizeColumnsToolStripMenuItem";
		    this.autoResizeColumnsToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
		    this.autoResizeColumnsToolStripMenuItem.Text = "Auto resize columns";
		    this.autoResizeColumnsToolStripMenuItem.CheckedChanged += new System.EventHandler(this.autoResizeColumnsButton_CheckedChanged);
		    // 
		    // autoSpinnersToolStripMenuItem
		    // 
		    this.autoSpinnersToolStripMenuItem.Checked = true;
		    this.autoSpinnersToolStripMenuItem.CheckOnClick = true;
		    this.autoSpinnersToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
		    this.autoSpinnersToolStripMenuItem.Name = "autoSpinnersToolStripMenuItem";
		    this.autoSpinnersToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
		    this.autoSpinnersToolStripMenuItem.Text = "Auto spinners";
		    this.autoSpinnersToolStripMenuItem.CheckedChanged += new System.EventHandler(this.autoSpinnerButton_CheckedChanged);
		    // 
		    // showLiveValuesToolStripMenuItem
		    // 
		    this.showLiveValuesToolStripMenuItem.CheckOnClick = true;
		    this.showLiveValuesToolStripMenuItem.Name = "showLiveValuesToolStripMenuItem";
		    this.showLiveValuesToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
		    this.showLiveValuesToolStripMenuItem.Text = "Show live values";
		    this.showLiveValuesToolStripMenuItem.CheckedChanged += new System.EventHandler(this.showLiveValuesButton_CheckedChangedSubscribe);
		    // 
		    // toolStripSeparator3
		    // 
		    this.toolStripSeparator3.Name = "toolStripSeparator3";
		    this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
		    // 
		    // removePropertyButton
		    // 
		    this.removePropertyButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.removePropertyButton.Enabled = false;
		    this.removePropertyButton.Image = ((System.Drawing.Image)(resources.GetObject("removePropertyButton.Image")));
		    this.removePropertyButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.removePropertyButton.Name = "removePropertyButton";
		    this.removePropertyButton.Size = new System.Drawing.Size(23, 22);
		    this.removePropertyButton.Text = "Remove exposed property";
		    this.removePropertyButton.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
		    this.removePropertyButton.ToolTipText = "Remove this exposed property as well as any links from child entity properties to" +
		        " this property.";
		    this.removePropertyButton.Click += new System.EventHandler(this.removePropertyButton_Click);
		    // 
		    // floatButton
		    // 
		    this.floatButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
		    this.floatButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.floatButton.Image = global::RENNOTIX.ToolsBase.View.EntityPropertyGrid.Properties.Resources.arrow_045;
		    this.floatButton.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.floatButton.Name = "floatButton";
		    this.floatButton.Size = new System.Drawing.Size(23, 22);
		    this.floatButton.Text = "Clone";
		    this.floatButton.ToolTipText = "Clone this property editor to a floating window with frozen content";
		    this.floatButton.Click += new System.EventHandler(this.floatButton_Click);
		    // 
		    // splitContainer1
		    // 
		    this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
		    this.splitContainer1.Location = new System.Drawing.Point(0, 25);
		    this.splitContainer1.Name = "splitContainer1";
		    this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
		    // 
		    // splitContainer1.Panel1
		    // 
		    this.splitContainer1.Panel1.Controls.Add(this.splitContainerGrid);
		    this.splitContainer1.Panel1MinSize = 50;
		    // 
		    // splitContainer1.Panel2
		    // 
		    this.splitContainer1.Panel2.Controls.Add(this.infoPanel);
		    this.splitContainer1.Panel2Collapsed = true;
		    this.splitContainer1.Panel2MinSize = 50;
		    this.splitContainer1.Size = new System.Drawing.Size(428, 370);
		    this.splitContainer1.SplitterDistance = 297;
		    this.splitContainer1.TabIndex = 2;
		    // 
		    // splitContainerGrid
		    // 
		    this.splitContainerGrid.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.splitContainerGrid.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
		    this.splitContainerGrid.Location = new System.Drawing.Point(0, 0);
		    this.splitContainerGrid.Name = "splitContainerGrid";
		    this.splitContainerGrid.Orientation = System.Windows.Forms.Orientation.Horizontal;
		    // 
		    // splitContainerGrid.Panel1
		    // 
		    this.splitContainerGrid.Panel1.Controls.Add(this.labelEntities);
		    this.splitContainerGrid.Panel1Collapsed = true;
		    this.splitContainerGrid.Panel1MinSize = 15;
		    // 
		    // splitContainerGrid.Panel2
		    // 
		    this.splitContainerGrid.Panel2.Controls.Add(this.gridControl);
		    this.splitContainerGrid.Size = new System.Drawing.Size(428, 370);
		    this.splitContainerGrid.SplitterDistance = 30;
		    this.splitContainerGrid.TabIndex = 1;
		    // 
		    // labelEntities
		    // 
		    this.labelEntities.AutoEllipsis = true;
		    this.labelEntities.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.labelEntities.Location = new System.Drawing.Point(0, 0);
		    this.labelEntities.Name = "labelEntities";
		    this.labelEntities.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
		    this.labelEntities.Size = new System.Drawing.Size(150, 30);
		    this.labelEntities.TabIndex = 0;
		    this.labelEntities.Text = "[No entities selected]";
		    // 
		    // gridControl
		    // 
		    this.gridControl.AllowDrop = true;
		    this.gridControl.AlwaysShowScrollbars = System.Windows.Forms.ScrollBars.Vertical;
		    this.gridControl.AutoResizeColumns = true;
		    this.gridControl.BackColor = System.Drawing.SystemColors.Window;
		    this.gridControl.Columns.Add(this.nameColumn);
		    this.gridControl.Columns.Add(this.valueColumn);
		    this.gridControl.Columns.Add(this.liveValueColumn);
		    this.gridControl.Columns.Add(this.typeColumn);
		    this.gridControl.Columns.Add(this.exposedAsColumn);
		    this.gridControl.Columns.Add(this.exposesColumn);
		    this.gridControl.ContextMenuStrip = this.gridContextMenuStrip;
		    this.gridControl.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.gridControl.EnableNodeDrag = true;
		    this.gridControl.ExpandBoxFrameColor = System.Drawing.SystemColors.ControlDarkDark;
		    this.gridControl.ForeColor = System.Drawing.SystemColors.WindowText;
		    this.gridControl.GridColor = System.Drawing.SystemColors.ControlDarkDark;
		    this.gridControl.GroupFont = new System.Drawing.Font("Arial", 8.25F);
		    this.gridControl.HeaderBackColor1 = System.Drawing.SystemColors.ControlLightLight;
		    this.gridControl.HeaderBackColor2 = System.Drawing.SystemColors.ControlDark;
		    this.gridControl.HeaderFont = new System.Drawing.Font("Arial", 8.25F);
		    this.gridControl.HeaderForeColor = System.Drawing.SystemColors.ControlText;
		    this.gridControl.HeaderFrameColor = System.Drawing.SystemColors.ControlDarkDark;
		    this.gridControl.HeaderHeight = 21;
		    this.gridControl.IndentColor = System.Drawing.SystemColors.ControlDark;
		    this.gridControl.IndentGroups = false;
		    this.gridControl.InfoTipDelayTime = 500;
		    this.gridControl.Location = new System.Drawing.Point(0, 0);
		    this.gridControl.Name = "gridControl";
		    this.gridControl.SelectedNode = null;
		    this.gridControl.SelectionBackColor = System.Drawing.SystemColors.Highlight;
		    this.gridControl.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
		    this.gridControl.Size = new System.Drawing.Size(428, 370);
		    this.gridControl.SortIndicatorSize = 9;
		    this.gridControl.TabIndex = 0;
		    this.gridControl.Text = "valueEditorControl1";
		    this.gridControl.TreeNodeStartDrag += new RENNOTIX.ToolsBase.Controls.ValueEditor.TreeNodeStartDragHandler(this.gridControl_TreeNodeStartDrag);
		    this.gridControl.TreeNodeDragOver += new RENNOTIX.ToolsBase.Controls.ValueEditor.TreeNodeDragEventHandler(this.gridControl_TreeNodeDragOver);
		    this.gridControl.SelectedNodeChanged += new RENNOTIX.ToolsBase.Controls.ValueEditor.TreeNodeEventHandler(this.valueEditorControl1_SelectedNodeChanged);
		    this.gridControl.AltClickedNode += new RENNOTIX.ToolsBase.Controls.ValueEditor.TreeNodeEventHandler(this.valueEditorControl1_AltClickedNode);
		    this.gridControl.TreeNodeDragDrop += new RENNOTIX.ToolsBase.Controls.ValueEditor.TreeNodeDragEventHandler(this.gridControl_TreeNodeDragDrop);
		    this.gridControl.InitializeTreeNode += new RENNOTIX.ToolsBase.Controls.ValueEditor.TreeNodeEventHandler(this.valueEditorControl1_InitializeTreeNode);
		    this.gridControl.DisposingTreeNode += new RENNOTIX.ToolsBase.Controls.ValueEditor.TreeNodeEventHandler(this.valueEditorControl1_DisposingTreeNode);
		    this.gridControl.InfoTipNeeded += new RENNOTIX.ToolsBase.Controls.ValueEditor.TreeNodeInfoTipHandler(this.gridControl_InfoTipNeeded);
		    // 
		    // nameColumn
		    // 
		    this.nameColumn.BackColor = System.Drawing.SystemColors.Control;
		    this.nameColumn.DrawBevel = true;
		    this.nameColumn.ForeColor = System.Drawing.SystemColors.ControlText;
		    this.nameColumn.PropertyName = "DisplayName";
		    this.nameColumn.ShowInfoTips = true;
		    this.nameColumn.Text = "Display name";
		    this.nameColumn.Width = 214;
		    // 
		    // valueColumn
		    // 
		    this.valueColumn.PropertyName = "Value";
		    this.valueColumn.Text = "Value";
		    this.valueColumn.Width = 214;
		    // 
		    // liveValueColumn
		    // 
		    this.liveValueColumn.AlwaysEnabled = true;
		    this.liveValueColumn.BackColor = System.Drawing.Color.AliceBlue;
		    this.liveValueColumn.ForeColor = System.Drawing.Color.DarkSlateGray;
		    this.liveValueColumn.PropertyName = "LiveValue";
		    this.liveValueColumn.Text = "Live";
		    this.liveValueColumn.Visible = false;
		    this.liveValueColumn.Width = 214;
		    // 
		    // typeColumn
		    // 
		    this.typeColumn.BackColor = System.Drawing.SystemColors.Control;
		    this.typeColumn.ForeColor = System.Drawing.SystemColors.ControlText;
		    this.typeColumn.PropertyName = "TypeDescription";
		    this.typeColumn.Text = "Type";
		    this.typeColumn.Visible = false;
		    this.typeColumn.Width = 4;
		    // 
		    // exposedAsColumn
		    // 
		    this.exposedAsColumn.BackColor = System.Drawing.SystemColors.Control;
		    this.exposedAsColumn.ForeColor = System.Drawing.Color.Blue;
		    this.exposedAsColumn.PropertyName = "ExposedAsText";
		    this.exposedAsColumn.Text = "Exposed as";
		    this.exposedAsColumn.Visible = false;
		    this.exposedAsColumn.Width = 4;
		    // 
		    // exposesColumn
		    // 
		    this.exposesColumn.BackColor = System.Drawing.SystemColors.Control;
		    this.exposesColumn.ForeColor = System.Drawing.Color.Green;
		    this.exposesColumn.PropertyName = "ExposesText";
		    this.exposesColumn.Text = "Exposes";
		    this.exposesColumn.Visible = false;
		    this.exposesColumn.Width = 4;
		    // 
		    // infoPanel
		    // 
		    this.infoPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		    this.infoPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.infoPanel.Font = new System.Drawing.Font("Arial", 8.25F);
		    this.infoPanel.Location = new System.Drawing.Point(0, 0);
		    this.infoPanel.Name = "infoPanel";
		    this.infoPanel.Size = new System.Drawing.Size(150, 46);
		    this.infoPanel.TabIndex = 0;
		    this.infoPanel.TabStop = false;
		    // 
		    // EntityPropertyGridControl
		    // 
		    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
		    this.Controls.Add(this.splitContainer1);
		    this.Controls.Add(this.toolStrip);
		    this.Name = "EntityPropertyGridControl";
		    this.Size = new System.Drawing.Size(428, 395);
		    this.toolStrip.ResumeLayout(false);
		    this.toolStrip.PerformLayout();
		    this.splitContainer1.Panel1.ResumeLayout(false);
		    this.splitContainer1.Panel2.ResumeLayout(false);
		    this.splitContainer1.ResumeLayout(false);
		    this.splitContainerGrid.Panel1.ResumeLayout(false);
		    this.splitContainerGrid.Panel2.ResumeLayout(false);
		    this.splitContainerGrid.ResumeLayout(false);
		    this.ResumeLayout(false);
		    this.PerformLayout();
        }

		/// <summary>
		/// Container disposed at the end of Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private RENNOTIX.ToolsBase.Controls.ToolStripEx toolStrip;
		private System.Windows.Forms.ToolStripButton copyButton;
		private System.Windows.Forms.ToolStripButton pasteButton;
		private System.Windows.Forms.ToolStripButton freezeButton;
		private System.Windows.Forms.ContextMenuStrip gridContextMenuStrip;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private PropertyInfoPanel infoPanel;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton pastepropertiesButton;
		private System.Windows.Forms.ToolStripButton copyPropertiesButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripButton removePropertyButton;
		private System.Windows.Forms.SplitContainer splitContainerGrid;
		private System.Windows.Forms.ToolStripButton groupingButton;
		private System.Windows.Forms.Label labelEntities;
		private System.Windows.Forms.ToolStripButton floatButton;
		/// <summary>
		/// Uses the nested subclass, which adds the Delete-key reset and the Alt-click event on top
		/// of the plain value editor.
		/// </summary>
		private EntityPropertyGridControl.EntityPropertyGridControlValueEditorControl gridControl;
		private RENNOTIX.ToolsBase.Controls.ValueEditor.ValueColumn nameColumn;
		private RENNOTIX.ToolsBase.Controls.ValueEditor.ValueColumn valueColumn;
		private RENNOTIX.ToolsBase.Controls.ValueEditor.ValueColumn liveValueColumn;
		private RENNOTIX.ToolsBase.Controls.ValueEditor.ValueColumn typeColumn;
		private RENNOTIX.ToolsBase.Controls.ValueEditor.ValueColumn exposesColumn;
		private RENNOTIX.ToolsBase.Controls.ValueEditor.ValueColumn exposedAsColumn;
		private System.Windows.Forms.ToolStripDropDownButton settingsToolStripDropDownButton;
		private System.Windows.Forms.ToolStripButton infoPanelButton;
		private System.Windows.Forms.ToolStripMenuItem displayNameToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem typeColumnToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exposingColumnsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showTargetEntitiesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem autoResizeColumnsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem autoSpinnersToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showLiveValuesToolStripMenuItem;
		
		#endregion

		/// <summary>
		/// Grid subclass that acts as a keyboard shortcut scope. Delete resets the selected
		/// property through the owning control, and a left click with Alt held raises
		/// AltClickedNode.
		/// </summary>
		private sealed class EntityPropertyGridControlValueEditorControl : ValueEditorControl, IKeyboardShortcutScope
		{
			public EntityPropertyGridControl Owner { get; set; }

			public bool HandleShortcutKey(Keys keys)
			{
				// Delete is the only key consumed. Returning false for every other key leaves it
				// to other scopes.
				if (keys == Keys.Delete)
				{
					Owner.ResetSelectedNode();
					return true;
				}
				return false;
			}

			/// <summary>
			/// A held Delete that repeats resets again each time; the repeat count and the earlier
			/// key-down state play no part.
			/// </summary>
			public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
			{
				return HandleShortcutKey(keys);
			}

			public bool HandleShortcutKeyUp(Keys keys)
			{
				return false;
			}

			/// <summary>
			/// Only key-down events are declared, so HandleShortcutKeyUp never consumes a key.
			/// </summary>
			public KeyboardShortcutScopeEventType SupportedEvents
			{
				get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
			}

			/// <summary>
			/// Raised on a left click with Alt held, for the node under the mouse (null if none).
			/// </summary>
			public event TreeNodeEventHandler AltClickedNode;

			/// <summary>
			/// Reads every node's values again and repaints, so the column shows current values.
			/// </summary>
			public void RefreshColumn(ValueColumn column)
			{
				// Flattens each root node together with its subtree, so nested child properties
				// are re-read too, not only top-level rows.
				foreach (TreeNode node in TreeNodes.SelectMany(node => node.SubTree))
				{
					node.UpdateValues();
				}
				// Invalidating with children included also repaints the inline editor panels
				// hosted in the rows.
				Invalidate(true);
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				// The base handler runs first, so normal click handling happens before the Alt
				// handler. MouseOverNode may be null when the click lands on empty space.
				base.OnMouseDown(e);
				if (e.Button == MouseButtons.Left && (ModifierKeys & Keys.Alt) == Keys.Alt && AltClickedNode != null)
				{
					AltClickedNode(this, MouseOverNode);
				}
			}
		}

		/// <summary>
		/// Makes LoadSettings run only once and keeps SaveSettings from writing anything before a
		/// load. Without it, toggle defaults that were never read from settings could overwrite
		/// saved values.
		/// </summary>
		private bool settingsLoaded;

		/// <summary>
		/// Supplies the default frozen state and the editor factories (per property, spinner and
		/// vector spinner) that InitializeTreeNode picks from.
		/// </summary>
		private readonly IEntityPropertyGridControlHost host;


		/// <summary>
		/// True only for a control built by the cloning constructor, whose frozen manager is
		/// created just for it.
		/// </summary>
		private readonly bool wrapperManagerIsOwned;
		private EntityPropertyWrapperManager wrapperManager;
		/// <summary>
		/// The one inline panel that is currently active, kept up to date by
		/// NotifyActivePanelChange.
		/// </summary>
		private InlinePropertyEditorPanel activePanel;
		private readonly IPanelService panelService;
		private FlyOutPropertyEditorDropDown flyOutDropDown;
		private readonly EntityPropertyGridContextMenuHandler contextMenuHandler;
		/// <summary>
		/// Shared with other controls: a clone takes over its source's pool, and each node borrows
		/// and returns panels through it.
		/// </summary>
		private InlinePropertyEditorPanelPool inlinePropertyEditorPanelPool;
		/// <summary>
		/// While true, the grid edits nothing, and the manager-event handlers skip their label and
		/// button updates.
		/// </summary>
		private bool sleepMode;

		/// <summary>
		/// Raised when the manager's wrapper collection changes and ends up empty, as long as sleep
		/// mode is off.
		/// </summary>
		public event EventHandler Emptied;
		
		public EntityPropertyGridControl(IEntityPropertyGridControlHost host, EntityPropertyWrapperManager wrapperManager, InlinePropertyEditorPanelPool pool)
			: this(host, wrapperManager, pool, WRAPPER_MANAGER_SHARED)
		{
			// The private constructor never fills the grid, so each public constructor calls Edit
			// itself once its own setup is done.
			this.gridControl.Edit(wrapperManager.Wrappers);
		}

		/// <summary>
		/// Shared setup. The manager is assigned and subscribed before the freeze button is set,
		/// because the button's CheckedChanged handler writes Frozen onto wrapperManager. The
		/// handler only fires if the host default differs from the button's unchecked start.
		/// </summary>
		private EntityPropertyGridControl(IEntityPropertyGridControlHost host, EntityPropertyWrapperManager newWrapperManager, InlinePropertyEditorPanelPool newPool, bool wrapperManagerIsOwned)
			: this()
		{
			this.wrapperManagerIsOwned = wrapperManagerIsOwned;

			inlinePropertyEditorPanelPool = newPool;

			gridControl.GroupByProperty = CATEGORY_FIELD_NAME;

			EPGFonts.SetBaseFont(gridControl.Font);

			wrapperManager = newWrapperManager;
			this.host = host;
			newWrapperManager.TargetEntitiesChanged += WrapperManager_TargetEntitiesChanged;
			newWrapperManager.AfterWrapperCollectionChanged += WrapperManager_AfterWrapperCollectionChanged;

			freezeButton.Checked = this.host.DefaultManagerFrozen;

			panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();

			// A single drop-down is reused for every fly-out this control shows. Its Closed and
			// Torn handlers manage the panel placed in it.
			flyOutDropDown = new FlyOutPropertyEditorDropDown();
			flyOutDropDown.Closed += flyOutDropDown_Closed;
			flyOutDropDown.Torn += flyOutDropDown_Torn;

			contextMenuHandler = new EntityPropertyGridContextMenuHandler(this);

			// Reads wrapperManager, so it can only run after the manager has been assigned above.
			UpdateFloatButton();

			EntityPropertyGridFloatingWindow.WindowClosed += EntityPropertyGridFloatingWindow_WindowClosed;

			var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			domService.CurrentDocumentChanging += this.DomServiceOnCurrentDocumentChanging;
		}

		/// <summary>
		/// Builds a frozen copy of a source grid that looks at the same scene and target entities.
		/// The copy has its own manager, which it owns and disposes.
		/// </summary>
		public EntityPropertyGridControl(IEntityPropertyGridControlHost host, EntityPropertyGridControl source)
			: this(host, CreateFrozenClonedWrapperManager(source.wrapperManager), source.inlinePropertyEditorPanelPool, WRAPPER_MANAGER_OWNED)
		{
			this.Size = source.Size;

			floatButton.Visible = false;
			// Forcing freeze on also fires the freeze handler, so the manager stays frozen and the
			// entities label panel expands, since a checked freeze keeps it open. The freeze and
			// target-entities controls are hidden because the clone can never follow the
			// selection.
			freezeButton.Checked = true;
			freezeButton.Visible = false;
			showTargetEntitiesToolStripMenuItem.Visible = false;

			this.groupingButton.Checked = source.groupingButton.Checked;
			this.typeColumnToolStripMenuItem.Checked = source.typeColumnToolStripMenuItem.Checked;
			this.infoPanelButton.Checked = source.infoPanelButton.Checked;

			this.autoResizeColumnsToolStripMenuItem.Checked = source.autoResizeColumnsToolStripMenuItem.Checked;
			this.autoSpinnersToolStripMenuItem.Checked = source.autoSpinnersToolStripMenuItem.Checked;

			// Briefly swaps in the handler that does not subscribe. Copying the checked state
			// turns the live column on without subscribing to the first target; the normal handler
			// is restored for later user toggles.
			this.showLiveValuesToolStripMenuItem.CheckedChanged -= showLiveValuesButton_CheckedChangedSubscribe;
			this.showLiveValuesToolStripMenuItem.CheckedChanged += showLiveValuesButton_CheckedChangedDontSubscribe;
			this.showLiveValuesToolStripMenuItem.Checked = source.showLiveValuesToolStripMenuItem.Checked;
			this.showLiveValuesToolStripMenuItem.CheckedChanged -= showLiveValuesButton_CheckedChangedDontSubscribe;
			this.showLiveValuesToolStripMenuItem.CheckedChanged += showLiveValuesButton_CheckedChangedSubscribe;

			this.exposingColumnsToolStripMenuItem.Checked = source.exposingColumnsToolStripMenuItem.Checked;

			// The column layout is copied after the toggles, so whatever LoadColumnSettings
			// restores is applied last.
			gridControl.LoadColumnSettings(source.gridControl.SaveColumnSettings());

			gridControl.Edit(wrapperManager.Wrappers);

			// collapse the label for previewing (not much space)
			if(wrapperManager.TargetEntities.Count == 1)
				this.splitContainerGrid.Panel1Collapsed = true;

			// Follows the same live entity as the source. If the source has none or live values
			// are off, the call only makes sure nothing is subscribed.
			this.DebugSubscribeEntity(source.LiveSubscribedEntity);
		}

		private void DomServiceOnCurrentDocumentChanging()
		{
			// Unchecking runs freezeButton_CheckedChanged, which unfreezes the manager, so the
			// grid follows the selection in the new document.
			this.freezeButton.Checked = false;
		}

		public IEnumerable<HelpTopic> HelpTopics
		{
			get { return HelpTopicUtils.GetHelpTopicsForEntities(wrapperManager.TargetEntities); }
		}

		/// <summary>
		/// Setting true clears the grid's wrappers. Setting false edits the manager's wrappers
		/// again and refreshes the float button and label, whose event-driven updates were skipped
		/// while asleep. Assigning the current value does nothing.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool SleepMode
		{
			get
			{
				return sleepMode;
			}
			set
			{
				if (value != sleepMode)
				{
					sleepMode = value;
					if (sleepMode)
					{
						gridControl.Edit<EntityPropertyWrapper>(null);
					}
					else
					{
						if (wrapperManager != null)
						{
							gridControl.Edit(wrapperManager.Wrappers);
						}
						UpdateFloatButton();
						UpdateEntitiesLabel();
					}
				}
			}
		}

		public EntityPropertyWrapperManager WrapperManager
		{
			get { return wrapperManager; }
		}

		public IEntityPropertyGridControlHost Host
		{
			get { return host; }
		}

		/// <summary>
		/// Each key is the prefix plus a fixed name, so prefix "Main." reads "Main.Grouping". A
		/// missing key leaves the current state alone. Setting Checked fires the matching handler,
		/// so each value takes effect at once. Later calls return straight away.
		/// </summary>
		public void LoadSettings(string prefix, IUserSettings settings)
		{
			if (settingsLoaded)
			{
				return;
			}

			bool flag;
			if (settings.TryGetSetting(prefix + "AutoResizeColumns", out flag))
			{
				autoResizeColumnsToolStripMenuItem.Checked = flag;
			}
			if (settings.TryGetSetting(prefix + "ShowInfoPanel", out flag))
			{
				infoPanelButton.Checked = flag;
			}
			if (settings.TryGetSetting(prefix + "ShowTypeColumn", out flag))
			{
				typeColumnToolStripMenuItem.Checked = flag;
			}
			if (settings.TryGetSetting(prefix + "Grouping", out flag))
			{
				groupingButton.Checked = flag;
			}
			if (settings.TryGetSetting(prefix + "DisplayEntities", out flag))
			{
				showTargetEntitiesToolStripMenuItem.Checked = flag;
			}
			if (settings.TryGetSetting(prefix + "AutoSpinners", out flag))
			{
				autoSpinnersToolStripMenuItem.Checked = flag;
			}
			if (settings.TryGetSetting(prefix + "ShowExposingColumns", out flag))
			{
				exposingColumnsToolStripMenuItem.Checked = flag;
			}
			if (settings.TryGetSetting(prefix + "DisplayName", out flag))
			{
				displayNameToolStripMenuItem.Checked = flag;
			}
			if (settings.TryGetSetting(prefix + "ShowLiveValues", out flag))
			{
				showLiveValuesToolStripMenuItem.Checked = flag;
			}

			string columnSettings;
			if (settings.TryGetSetting(prefix + "ColumnSettings", out columnSettings))
			{
				gridControl.LoadColumnSettings(columnSettings);
			}

			int infoPanelHeight;
			// The stored value is the info panel's height counted from the bottom. With a split
			// height of 370 and a stored 73, the splitter goes to 297. Zero or negative values are
			// skipped, and an out-of-range distance throws and is caught here, so the splitter
			// stays where it was.
			if (settings.TryGetSetting(prefix + "InfoPanelHeight", out infoPanelHeight) && infoPanelHeight > 0)
			{
				try
				{
					splitContainer1.SplitterDistance = Math.Max(0, splitContainer1.Height - infoPanelHeight);
				}
				catch (InvalidOperationException)
				{
				}
				catch (ArgumentException)
				{
				}
			}

			// Set even when no key was found, which allows SaveSettings to write from then on.
			settingsLoaded = true;
		}

		public void SaveSettings(string prefix, IUserSettings settings)
		{
			if (!settingsLoaded)
			{
				return;
			}

			settings.SetUserSetting(prefix + "AutoResizeColumns", autoResizeColumnsToolStripMenuItem.Checked);
			settings.SetUserSetting(prefix + "ColumnSettings", gridControl.SaveColumnSettings());
			// The reverse of the load: 370 - 297 stores 73.
			settings.SetUserSetting(prefix + "InfoPanelHeight", splitContainer1.Height - splitContainer1.SplitterDistance);
			settings.SetUserSetting(prefix + "ShowInfoPanel", infoPanelButton.Checked);
			settings.SetUserSetting(prefix + "ShowTypeColumn", typeColumnToolStripMenuItem.Checked);
			settings.SetUserSetting(prefix + "Grouping", groupingButton.Checked);
			settings.SetUserSetting(prefix + "DisplayEntities", showTargetEntitiesToolStripMenuItem.Checked);
			settings.SetUserSetting(prefix + "AutoSpinners", autoSpinnersToolStripMenuItem.Checked);
			settings.SetUserSetting(prefix + "ShowExposingColumns", exposingColumnsToolStripMenuItem.Checked);
			settings.SetUserSetting(prefix + "DisplayName", displayNameToolStripMenuItem.Checked);
			settings.SetUserSetting(prefix + "ShowLiveValues", showLiveValuesToolStripMenuItem.Checked);
		}

		/// <summary>
		/// The wrapper must be an EntityPropertyWrapper because of the cast. A wrapper with no node
		/// in the grid is ignored.
		/// </summary>
		public void FocusWrapper(IPropertyWrapper wrapper)
		{
			if (wrapper == null)
			{
				return;
			}

			var node = gridControl.FindNode((EntityPropertyWrapper) wrapper);
			if (node != null)
			{
				gridControl.FocusNode(node);
			}
		}

		/// <summary>
		/// Keeps the grid's font in step with the control's own.
		/// </summary>
		public override Font Font
		{
			get { return base.Font; }
			set
			{
				gridControl.Font = value;
				base.Font = value;
			}
		}

		/// <summary>
		/// Looks the name up through the manager's indexer. Returns false when the manager has no
		/// wrapper of that name or the grid has no node for it; otherwise it selects and focuses
		/// that node.
		/// </summary>
		public bool SelectProperty(string propertyName)
		{
			var wrapper = wrapperManager[propertyName];
			if (wrapper == null)
			{
				return false;
			}

			var node = gridControl.FindNode(wrapper);
			if (node == null)
			{
				return false;
			}

			gridControl.SelectedNode = node;
			gridControl.FocusNode(node);
			return true;
		}

		/// <summary>
		/// Changes only the manager's Frozen flag; it does not go through the freeze button.
		/// </summary>
		public void Unfreeze()
		{
			wrapperManager.Frozen = false;
		}

		/// <summary>
		/// Entering the control, for example through the toolbar, passes focus on to the grid
		/// unless the grid or one of its editors already holds it.
		/// </summary>
		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			if (!gridControl.ContainsFocus)
			{
				gridControl.Focus();
			}
		}

		/// <summary>
		/// Enabled only while there are wrappers and no floating window is already open for the
		/// same target entities. WindowClosed and collection changes call this again.
		/// </summary>
		private void UpdateFloatButton()
		{
			floatButton.Enabled = !EnumerableUtil.IsNullOrEmpty(wrapperManager.Wrappers)
				&& !EntityPropertyGridFloatingWindow.IsWindowOpenedFor(wrapperManager.TargetEntities);
		}

		/// <summary>
		/// Clearing and re-editing disposes every node and initializes it again, so each row picks
		/// its editor factory anew, for example after the auto-spinner toggle.
		/// </summary>
		private void RecreateEditors()
		{
			gridControl.Edit<EntityPropertyWrapper>(null);
			gridControl.Edit(wrapperManager.Wrappers);
		}
 
		/// <summary>
		/// A new target set renames the label and moves the live-debug subscription to the first of
		/// the new targets.
		/// </summary>
		private void WrapperManager_TargetEntitiesChanged(object sender, EventArgs e)
		{
			if (!sleepMode)
			{
				UpdateEntitiesLabel();
				this.DebugSubscribeEntity();
			}
		}

		private void RaiseEmptied()
		{
			if (Emptied != null)
			{
				Emptied(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Remove stays disabled without a selection or when PropertyActions refuses the selected
		/// wrapper.
		/// </summary>
		private void UpdateButtons()
		{
			EntityPropertyWrapper prop = SelectedProperty;
			removePropertyButton.Enabled = prop != null && PropertyActions.CanRemoveExposedProperty(prop);
		}

		private void flyOutDropDown_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			if (ignoreFlyOutDropDownClosed)
			{
				return;
			}

			// we need to dispose the control manually because otherwise the control keeps the property
			// wrapper alive and causes memory leaks
			var panel = flyOutDropDown.Panel;
			flyOutDropDown.Panel = null;
			panel.Dispose();
		}

		private void flyOutDropDown_Torn(Point mouseLocation, Point dragPos)
		{
			// Takes the panel's control before detaching it, and closes the drop-down under the
			// flag so the Closed handler leaves it alone.
			FlyOutPropertyEditorPanel panel = flyOutDropDown.Panel.Control;
			flyOutDropDown.Panel = null;
			using (ignoreFlyOutDropDownClosed.Set())
			{
				flyOutDropDown.Close();
			}

			// create new wrapper manager with the same target entities
			var manager = new EntityPropertyWrapperManager
			              	{Frozen = true, Scene = panel.Target.Manager.Scene, TargetEntities = panel.Target.Manager.TargetEntities};
			// A fresh frozen manager over the same targets supplies a wrapper of the same name, so
			// the torn-off window no longer uses the wrapper held by the disposed panel.
			var newPanel = new FlyOutPropertyEditorPanel {Size = panel.Size, Factory = panel.Factory, Target = manager[panel.Target.Name]};

			// we need to dispose the control manually because otherwise the control keeps the property
			// wrapper alive and causes memory leaks
			panel.Dispose();
			// create new tool window
			var wnd = new FlyOutPropertyEditorToolWindow(newPanel, manager) {Location = mouseLocation - (Size)dragPos, Visible = true};
			wnd.BringToFront();
			wnd.Activate();
			// The window is placed so the grab point stays under the mouse: a mouse at (500,300)
			// with a drag offset of (20,10) puts it at (480,290).
			wnd.StartLocating();
		}

		private void UpdateInfoPanel()
		{
			infoPanel.SetProperty(SelectedProperty);
		}

		/// <summary>
		/// Joins target names with ", " after the "Entities: " prefix, so targets A and B give
		/// "Entities: A, B". An empty manager shows the placeholder instead.
		/// </summary>
		private void UpdateEntitiesLabel()
		{
			if (!wrapperManager.IsEmpty)
			{
				var builder = new System.Text.StringBuilder("Entities: ");
				var first = true;
				foreach (var entity in wrapperManager.TargetEntities)
				{
					if (first)
						first = false;
					else
						builder.Append(", ");

					builder.Append(entity.Name);
				}
				labelEntities.Text = builder.ToString();
			}
			else
			{
				labelEntities.Text = "[No entities selected]";
			}
		}

		/// <summary>
		/// Null when nothing is selected; otherwise the selected node's data cast to the wrapper
		/// type.
		/// </summary>
		private EntityPropertyWrapper SelectedProperty
		{
			get
			{
				ValueEditorControl.TreeNode node = gridControl.SelectedNode;
				if (node == null) return null;
				return (EntityPropertyWrapper)node.Data;
			}
		}

		/// <summary>
		/// Only edit controls that are PropertyEditorPanel instances expose an editor; any other
		/// control gives null.
		/// </summary>
		private static IPropertyEditorControl GetPropertyEditorFromNode(ValueEditorControl.TreeNode treeNode)
		{
			var panel = treeNode.EditControl as PropertyEditorPanel;
			if (panel == null) return null;
			return panel.PropertyEditor;
		}

		#region Button Events

		private void pasteButton_Click(object sender, EventArgs e)
		{
			// The clipboard is checked again on click, so a paste that no longer fits does
			// nothing.
			if (CanPaste) PasteCurrentPropertyValue();
		}

		private void copyButton_Click(object sender, EventArgs e)
		{
			CopyCurrentPropertyValue();
		}

		private void freezeButton_CheckedChanged(object sender, EventArgs e)
		{
			// The manager field is nulled during Dispose, so the check guards a handler that fires
			// after that.
			if (wrapperManager != null)
			{
				wrapperManager.Frozen = freezeButton.Checked;
			}
			UpdateEntitiesLabelVisibility();
		}

		private void pastepropertiesButton_Click(object sender, EventArgs e)
		{
			if (CanPasteProperties)
			{
				PasteProperties();
			}
			else
			{
				ShowMessage("Paste properties", "There was nothing on the clipboard that could be pasted");
			}
		}

		private void infoPanelButton_CheckedChanged(object sender, EventArgs e)
		{
			// The info panel sits in the bottom pane, which is collapsed while the button is
			// unchecked.
			splitContainer1.Panel2Collapsed = !infoPanelButton.Checked;
		}

		private void typeColumnButton_CheckedChanged(object sender, EventArgs e)
		{
			if (typeColumn != null)
			{
				typeColumn.Visible = typeColumnToolStripMenuItem.Checked;

				// The type column starts at width 4, so showing it widens it to at least 40.
				if (typeColumn.Visible && typeColumn.Width < 40)
				{
					typeColumn.Width = 40;
				}
			}
		}

	    private void showLiveValuesButton_CheckedChangedSubscribe(object sender, EventArgs e)
	    {
	        // The user-facing handler applies the toggle and then subscribes or unsubscribes,
	        // since DebugSubscribeEntity reads LiveDebugEnabled.
	        this.showLiveValuesButton_CheckedChangedDontSubscribe(sender, e);
	        this.DebugSubscribeEntity();
	    }
        
        private void showLiveValuesButton_CheckedChangedDontSubscribe(object sender, EventArgs e)
		{
		    // Only sets the flag and the column's visibility. Showing the column widens it to at
		    // least 80.
		    this.LiveDebugEnabled = this.showLiveValuesToolStripMenuItem.Checked;
            this.liveValueColumn.Visible = this.LiveDebugEnabled;

			if (this.liveValueColumn.Visible && this.liveValueColumn.Width < 80)
			{
				this.liveValueColumn.Width = 80;
			}
		}

		private void groupingButton_CheckedChanged(object sender, EventArgs e)
		{
			gridControl.GroupByProperty = groupingButton.Checked ? CATEGORY_FIELD_NAME : "";
		}

		private void entitiesButton_CheckedChanged(object sender, EventArgs e)
		{
			UpdateEntitiesLabelVisibility();
		}

		private void UpdateEntitiesLabelVisibility()
		{
			// hide grid wrapper entities label when freeze is checked or display entities are hidden
			splitContainerGrid.Panel1Collapsed = !showTargetEntitiesToolStripMenuItem.Checked && !freezeButton.Checked;
		}

		private void removePropertyButton_Click(object sender, EventArgs e)
		{
			PropertyActions.RemoveExposedProperty(SelectedProperty);
		}

		private static void ShowMessage(string title, string message)
		{
			var msg = new DialogMessage(title, message);
			Dialog.Show(msg);
		}

		private void copyPropertiesButton_Click(object sender, EventArgs e)
		{
			CopyProperties();
		}

        private void gridContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            var node = gridControl.MouseOverNode;
            // With no node under the mouse the menu is cancelled. Otherwise the node is selected
            // first, so every menu action applies to the row that was right-clicked.
            if (node == null) {
                e.Cancel = true;
                return;
            }

            gridControl.SelectedNode = node;

            var menu = (ContextMenuStrip) sender;
            var wrapper = (EntityPropertyWrapper) node.Data;
            bool stopZoneCounter;
            this.contextMenuHandler.SetupContextMenu(menu, wrapper, out stopZoneCounter);

            // Unless stopZoneCounter is set, the editor's extender and then the wrapper's extender
            // may each add items. When it is set, the menu is cancelled as well.
            if (!stopZoneCounter) {
                var extender = GetPropertyEditorFromNode(node) as IPropertyContextMenuExtender;
                if (extender != null) {
                    extender.ExtendContextMenu(wrapper, menu);
                }

                extender = wrapper as IPropertyContextMenuExtender;
                if (extender != null) {
                    extender.ExtendContextMenu(wrapper, menu);
                }
            }

            e.Cancel = stopZoneCounter;
        }

      
        private void OnGridContextMenuStripVisibleChanged(object sender, EventArgs eventArgs)
        {
            // While the menu is open, any change to the command queue closes it. The static
            // subscription is removed once the menu hides, so it does not keep this control alive.
            if (this.gridContextMenuStrip.Visible)
            {
                CommandManager.CommandQueueChanged += this.CloseGridContextMenuStrip;
            }
            else
            {
               CommandManager.CommandQueueChanged -= this.CloseGridContextMenuStrip;
            }
        }

        private void CloseGridContextMenuStrip()
        {
            if (this.gridContextMenuStrip != null)
            {
                this.gridContextMenuStrip.Close();
            }
        }

        #endregion

        /// <summary>
        /// Activating a panel first deactivates the previous one; activating null only deactivates
        /// it. Deactivating a panel always clears activePanel, whichever panel was active.
        /// </summary>
        internal void NotifyActivePanelChange(InlinePropertyEditorPanel panel, bool activated)
		{
			if (activated)
			{
				if (activePanel != null)
				{
					activePanel.Deactivate();
				}
				activePanel = panel;
				if (activePanel != null)
				{
					activePanel.Activate();
				}
			}
			else
			{
				panel.Deactivate();
				activePanel = null;
			}
		}

		internal void DebugSubscribeEntity()
		{
			// Follows the first target entity, or none when there are no targets.
			this.DebugSubscribeEntity(this.wrapperManager.TargetEntities.FirstOrDefault());
		}

        internal void DebugSubscribeEntity(Entity entity)
        {
            // Already following this entity with live values on, so there is nothing to change.
            if (this.LiveDebugEnabled && entity == this.LiveSubscribedEntity)
            {
                return;
            }

			// Always drops the old subscription. When live values are off or the entity is null,
			// nothing new is subscribed, so turning the toggle off ends up unsubscribed.
			this.DebugUnsubscribeEntity();
		    
            if (this.LiveDebugEnabled && entity != null)
			{
                this.LiveSubscribedEntity = entity;

				LiveDebugManager.Instance.Subscribe(entity, HandleDebugUpdateEntity);
			}
		}

		internal void DebugUnsubscribeEntity()
		{
			if (this.LiveSubscribedEntity != null)
			{
				LiveDebugManager.Instance.Unsubscribe(this.LiveSubscribedEntity, HandleDebugUpdateEntity);
				this.LiveSubscribedEntity = null;
			}
		}

		/// <summary>
		/// Called back for the subscribed entity. It re-reads every node so the live column shows
		/// the new values.
		/// </summary>
		internal void HandleDebugUpdateEntity(Entity entity)
		{
			gridControl.RefreshColumn(this.liveValueColumn);
		}

		#region Copy/Paste Support

		internal void CopyCurrentPropertyValue()
		{
			EntityPropertyWrapper wrapper = SelectedProperty;
			
			// Only wrappers with a single value across all targets are copied.
			if (wrapper != null && wrapper.SingleValue)
			{
				// never copy null values
				object value = wrapper.Get();
				if (value == null)
				{
					return;
				}

				string valueAsText;
				// Copy-paste support on the wrapper takes precedence over support on the node's
				// editor. Without either, the data type's converter writes the text in the neutral
				// culture, so the text does not depend on the machine's number format.
				IPropertyCopyPaste extender = wrapper as IPropertyCopyPaste;
				
                // use editor if provided
				if (extender == null)
				{
					extender = GetPropertyEditorFromNode(gridControl.SelectedNode) as IPropertyCopyPaste;
				}

				if (extender != null)
				{
					valueAsText = extender.Copy();
					G2Debug.Assert(valueAsText != null);
				}
				else
				{
					valueAsText = ConvertToStringUsingNeutralCulture(wrapper, value);
				}

				// Stores the data type ID next to the text, which lets CanPaste require an exact
				// type match for typed clipboard data.
				var data = new ClipboardData(wrapper.PropertyInfo.DataTypeID, valueAsText);
				ClipboardUtil.SafeSetData(this, data, valueAsText, false);
			}
		}

		internal bool CanPaste
		{

			get
			{
			    EntityPropertyWrapper wrapper = this.SelectedProperty;
			    if (wrapper == null || wrapper.ReadOnly)
				{
					return false;
				}

				ClipboardData data;
				// Typed clipboard data counts only when its type ID matches the property's type
				// ID. Plain text is tested only when no typed data is present.
				if (ClipboardUtil.SafeGetData(this, out data))
				{
                    // types have to match
                    return data.typeID == wrapper.PropertyInfo.DataTypeID;
				}

				if (ClipboardUtil.SafeContainsText(this))
				{
					string text = ClipboardUtil.SafeGetText(this, "");
					var copyPaste = wrapper as IPropertyCopyPaste ?? GetPropertyEditorFromNode(gridControl.SelectedNode) as IPropertyCopyPaste;

					if (copyPaste != null)
					{
						return copyPaste.CanPasteFrom(text);
					}

					// all we can do is to check if we can convert fromString

					object obj;
					// Without copy-paste support, text is pasteable only if the converter accepts
					// it and yields a non-null value.
					if (TryConvertFromStringWithNeutralCulture(wrapper, text, out obj))
					{
						return obj != null;
					}
				}

				return false;
			}
		}

		internal void PasteCurrentPropertyValue()
		{
		    EntityPropertyWrapper wrapper = this.SelectedProperty;
		    if (wrapper == null) return;
            
            IPropertyCopyPaste copyPaste = wrapper as IPropertyCopyPaste ?? GetPropertyEditorFromNode(gridControl.SelectedNode) as IPropertyCopyPaste;

		    string text;
		    ClipboardData data;
		    // Typed clipboard data supplies its stored text. Otherwise the clipboard's plain text
		    // is used, or an empty string when there is none.
		    if (ClipboardUtil.SafeGetData(this, out data))
		    {
		        text = data.data;
		    }
		    else
		    {
		        text = ClipboardUtil.SafeGetText(this, "");
		    }

		    if (copyPaste != null)
		    {
		        copyPaste.Paste(text);
		        return;
		    }

		    // may throw exception
		    object value = null;
		    // A failed conversion shows an error and leaves value null, so nothing is set.
		    try
		    {
		        value = ConvertFromStringWithNeutralCulture(wrapper, text);
		    }
		    catch(Exception ex)
		    {
		        Dialog.ShowError(this, "Clipboard data is not a valid property value: " + ex.Message);
		    }

		    if (value != null)
		    {
		        wrapper.Set(value);
		    }
		}

		internal void CopyProperties()
		{
			var selectedWrappers = new List<EntityPropertyWrapper>();
			// Candidates are normal single-valued wrappers, minus m_mTransform. The user then
			// picks from them by display name in a selection dialog.
			var wrappers = NormalWrappers.Where(
				wrapper => wrapper.SingleValue && (wrapper.PropertyInfo.Name != "m_mTransform")).ToList();
			
            if (wrappers.Count == 0)
			{
				DialogMessage msg = new DialogMessage("Copy Properties", "There are no copiable properties in the grid");
				Dialog.Show(msg);
				return;
			}

			using (var sd = new SelectDialog())
			{
				if (sd.SelectItems("Select properties to copy!", wrappers, WrapperToString, selectedWrappers) && selectedWrappers.Count > 0)
				{
					var clipboardData = new List<PropClipboardData>();
					foreach (var selectedWrapper in selectedWrappers)
					{
						var value = ConvertToStringUsingNeutralCulture(selectedWrapper, selectedWrapper.Get());
						// Each entry keeps the property name, the type ID as a string and the
						// value as neutral-culture text, so the paste side can match on both name
						// and type.
						clipboardData.Add(new PropClipboardData(selectedWrapper.PropertyInfo.Name, selectedWrapper.PropertyInfo.DataTypeID.ToString(), value));
					}

					ClipboardUtil.SafeSetData(this, clipboardData, null, false);
				}
			}
		}

		internal bool CanPasteProperties
		{
			get
			{
				var clipboardPropertyDatas = ClipboardUtil.SafeGetData<List<PropClipboardData>>(this);
				if (clipboardPropertyDatas == null)
					return false;

				var propertiesByName = GetPropertiesByName();
				// True if at least one clipboard entry matches a normal property both by name and
				// by the string form of its type ID.
				return clipboardPropertyDatas.Any(propData => propertiesByName.ContainsKey(propData.Name) && propertiesByName[propData.Name].DataTypeID.ToString() == propData.Type);
			}
		}

		/// <summary>
		/// Handles paste action by pasting any properties in the clipboard data if currently selected entities has these properties.
		/// </summary>
		internal void PasteProperties()
		{
			// clipboard: List<PropClipboardData>
			var clipboardPropertyDatas = ClipboardUtil.SafeGetData<List<PropClipboardData>>(this);
			// wrapperByName: Dictionary<string, EntityPropertyWrapper>
			var selectedWrapperByName = GetWrappersByName();
			// Groups all the Sets into one composite command, committed only if at least one was
			// recorded. A bad entry shows an error and the loop moves on to the next one.
			using (var compo = new CompositeCommandScope("Pasting multiple properties on selected entities"))
			{
				foreach (var clipboardPropertyData in clipboardPropertyDatas)
				{
					EntityPropertyWrapper selectedWrapper;
					if (selectedWrapperByName.TryGetValue(clipboardPropertyData.Name, out selectedWrapper) && selectedWrapper.PropertyInfo.DataTypeID.ToString() == clipboardPropertyData.Type)
					{
						object value = null;
						try
						{
							value = ConvertFromStringWithNeutralCulture(selectedWrapper, clipboardPropertyData.Value);
						}
						catch (Exception ex)
						{
							Dialog.ShowError(this, "Clipboard data is not a valid property value: " + ex.Message);
						}

						if (value != null)
						{
							selectedWrapper.Set(value);
						}
					}
				}
				compo.CommitIfNonEmpty();
			}
		}

		#endregion

		private IEnumerable<EntityPropertyWrapper> NormalWrappers
		{
			// Special wrappers are excluded from copying, pasting and the name lookups.
			get { return wrapperManager.Wrappers.Where(wrapper => !EntityPropertyWrapperManager.IsSpecialWrapper(wrapper)); }
		}

		private Dictionary<string, PropertyInfo> GetPropertiesByName()
		{
			// ToDictionary throws on a duplicate key, so property names must be unique among the
			// normal wrappers.
			return NormalWrappers.ToDictionary(wrapper => wrapper.PropertyInfo.Name, wrapper => wrapper.PropertyInfo);
		}

		private Dictionary<string, EntityPropertyWrapper> GetWrappersByName()
		{
			return NormalWrappers.ToDictionary(wrapper => wrapper.PropertyInfo.Name);
		}

		private static string WrapperToString(object obj)
		{
			var wrapper = (EntityPropertyWrapper) obj;
			return wrapper.DisplayName;
		}

		#region ContextMenu Events

		private void ShowFlyOut(InlinePropertyEditorPanel source, IPropertyEditorFactory factory, EntityPropertyWrapper target)
		{
			// Closing an open drop-down runs its Closed handler, which disposes the previous panel
			// before a new one takes its place.
			if (flyOutDropDown.Visible)
			{
				flyOutDropDown.Close();
			}
			var panel = new ToolStripFlyOutPropertyEditorPanel();
			panel.Control.Factory = factory;
			panel.Control.Target = target;
			flyOutDropDown.Panel = panel;
			// Tearing is turned off when this target already has a torn-out window.
			flyOutDropDown.EnableTearing = !FlyOutPropertyEditorToolWindow.IsTargetTearedOut(target);
			const int MIN_HEIGHT = DEFAULT_FLY_OUT_HEIGHT;
			// Width comes from the inline panel and height from the default of 150, both clamped
			// to the drop-down's limits. The drop-down then opens directly below the source panel.
			flyOutDropDown.Size = new Size(source.Size.Width, MIN_HEIGHT)
				.Clamp(flyOutDropDown.MinimumSize, flyOutDropDown.MaximumSize);
			flyOutDropDown.Show(source, 0, source.Size.Height);
			flyOutDropDown.BringToFront();
			flyOutDropDown.Focus();
		}

		private void autoResizeColumnsButton_CheckedChanged(object sender, EventArgs e)
		{
			gridControl.AutoResizeColumns = autoResizeColumnsToolStripMenuItem.Checked;
		}

		private void autoSpinnerButton_CheckedChanged(object sender, EventArgs e)
		{
			// Rebuilds every node so the spinner choice in InitializeTreeNode is made again.
			RecreateEditors();
		}

		private void expositionColumnsButton_CheckedChanged(object sender, EventArgs e)
		{
			// Both exposition columns are shown or hidden together, and each is widened to at
			// least 40 when shown.
			exposedAsColumn.Visible = exposesColumn.Visible = exposingColumnsToolStripMenuItem.Checked;
			if (exposedAsColumn.Visible)
			{
				if (exposedAsColumn.Width < 40)
				{
					exposedAsColumn.Width = 40;
				}
				if (exposesColumn.Width < 40)
				{
					exposesColumn.Width = 40;
				}
			}
		}

		private void floatButton_Click(object sender, EventArgs e)
		{
			var wnd = new EntityPropertyGridFloatingWindow(this);
			wnd.Show(this.panelService.MainForm);
			// Stays disabled until a floating window closes or the wrappers change, when
			// UpdateFloatButton runs again.
			this.floatButton.Enabled = false;
		}

		#endregion

		#region GridControl Events

		private void valueEditorControl1_InitializeTreeNode(ValueEditorControl sender, ValueEditorControl.TreeNode treeNode)
		{
			var prop = (EntityPropertyWrapper) treeNode.Data;
			
			IPropertyEditorFactory factory;
			if (prop.EditControlNeeded)
			{
				// Factory order: the wrapper's preferred factory, then the host's factory for the
				// property, then the default. A float property that ends up with the numeric
				// factory while auto spinners is on switches to the host's spinner factory; with
				// the toggle off it keeps the numeric one. Vector types listed by the vector
				// spinner factory follow the same rule.
				factory = prop.PreferredFactory ?? this.host.GetFactory(prop.PropertyInfo) ?? Singleton<DefaultPropertyEditorFactory>.Instance;
				if (TypeInfoManager.GetType(prop.PropertyInfo.DataTypeID) == typeof (float)
				    &&
                    autoSpinnersToolStripMenuItem.Checked
                    &&
                    factory is NumericPropertyEditorFactory)
				{
					factory = host.SpinnerFactory;
				}
                else if (this.host.VectorSpinnersFactory.SupportedTypes.Contains(TypeInfoManager.GetType(prop.PropertyInfo.DataTypeID))
				         &&
                         this.autoSpinnersToolStripMenuItem.Checked
                         && 
                         factory is VectorPropertyEditorFactory)
				{
					factory = this.host.VectorSpinnersFactory;
				}
			}
			else
			{
				// Rows that need no edit control get the empty factory and a control-coloured
				// background.
				factory = Singleton<EmptyPropertyEditorFactory>.Instance;
				treeNode.BackColor = SystemColors.Control;
			}

			IPropertyEditorControl parentEditor = null;
			if (prop.Parent != null)
			{
				// Looks up the parent's node so the child panel can be given its parent's editor.
				var parentNode = this.gridControl.FindNode(prop.Parent);
				parentEditor = GetPropertyEditorFromNode(parentNode);
			}
			// Each setting on the borrowed panel is undone in
			// valueEditorControl1_DisposingTreeNode before the panel goes back to the pool.
			var panel = inlinePropertyEditorPanelPool.GetPanel(factory);
			panel.Target = prop;
			panel.ParentEditor = parentEditor;
			panel.ShowFlyOut += ShowFlyOut;
			panel.TreeNode = treeNode;
			treeNode.EditControl = panel;
			treeNode.Expanded = prop.DefaultExpanded;

			UpdateTreeNodeFromWrapper(treeNode, prop);
		}

		private void valueEditorControl1_DisposingTreeNode(ValueEditorControl sender, ValueEditorControl.TreeNode treeNode)
		{
			// Unhooks the node, the fly-out handler, the parent editor and the target in turn,
			// then returns the panel to the pool. Nodes without an inline panel are skipped.
			var panel = treeNode.EditControl as InlinePropertyEditorPanel;
			if (panel == null) return;

			treeNode.EditControl = null;
			panel.TreeNode = null;
			panel.ShowFlyOut -= ShowFlyOut;
			panel.ParentEditor = null;
			panel.Target = null;
			inlinePropertyEditorPanelPool.ReleasePanel(panel);
		}

		internal static void UpdateTreeNodeFromWrapper(ValueEditorControl.TreeNode treeNode, EntityPropertyWrapper wrapper)
		{
			treeNode.Enabled = !wrapper.ReadOnly;

			// Special wrappers always count as default and never as overridden. A normal
			// single-valued wrapper counts as default only if it is not overridden and
			// PropertyInfo accepts its value as the default. Multi-valued normal wrappers are
			// never default, so they are drawn bold.
			bool overridden = false;
			var isSpecialProperty = EntityPropertyWrapperManager.IsSpecialWrapper(wrapper);
			var isDefaultValue = isSpecialProperty;
			if (!isSpecialProperty && wrapper.SingleValue)
			{
				overridden = wrapper.IsOverridden;
				if (!overridden)
					isDefaultValue = wrapper.PropertyInfo.IsDefaultValue(wrapper.Get());
			}

			treeNode.Font = isDefaultValue ? null : new Font(treeNode.Owner.Font, FontStyle.Bold);

			// Exposed to the parent and exposing gives DarkViolet, exposed only gives MediumBlue,
			// exposing only gives Green, and neither leaves the default colour.
			if (wrapper.IsExposedToParent)
			{
				treeNode.ForeColor = wrapper.ExposesProps ? Color.DarkViolet : Color.MediumBlue;
			}
			else
			{
				treeNode.ForeColor = wrapper.ExposesProps ? Color.Green : Color.Empty;
			}

			// Overridden rows get a light blue background, and every other row gets the control
			// colour.
			treeNode.BackColor = overridden ? Color.LightBlue : SystemColors.Control;
		}

		private void WrapperManager_AfterWrapperCollectionChanged()
		{
			if (!sleepMode)
			{
				UpdateFloatButton();
				// Emptied is raised on each collection change that leaves the manager without
				// wrappers.
				if (wrapperManager.Wrappers.IsEmpty())
				{
					RaiseEmptied();
				}
			}
		}

		private void EntityPropertyGridFloatingWindow_WindowClosed(object sender, EventArgs e)
		{
			// A floating window closing for any target set may make this grid's float button
			// usable again.
			if (!sleepMode)
			{
				UpdateFloatButton();
			}
		}

		private void valueEditorControl1_SelectedNodeChanged(ValueEditorControl sender, ValueEditorControl.TreeNode node)
		{
			UpdateInfoPanel();
			UpdateButtons();
		}

		private void valueEditorControl1_AltClickedNode(ValueEditorControl sender, ValueEditorControl.TreeNode node)
		{
			if (node != null)
			{
				// get prop, go to brick w/ it; if it doesn't exist, for now nothing happens
				var prop = (EntityPropertyWrapper) node.Data;
				// Only single-valued properties, on a first target that belongs to a scene, can
				// switch bricks.
				if (!prop.SingleValue)
				{
					return;
				}
				BrickFile targetBrick = null;
				var entity = prop.FirstTargetEntity;
				if (entity == null || entity.Scene == null)
					return;

			    // An overridden property leads to the first brick that overrides it; otherwise it
			    // leads to the brick that contains the entity. The active brick changes only when
			    // that brick differs from the current one.
			    if (prop.IsOverridden)
				{
					targetBrick = entity.FindPropertyOverridingBricks(prop.Name).FirstOrDefault();
				}
				else
				{
					targetBrick = entity.ContainingBrickFile; // will be the base brick
				}

				if (targetBrick != null && targetBrick != entity.Scene.ActiveBrick)
				{
					DocumentCommands.ChangeActiveBrick(entity.Scene, targetBrick);
				}
			}
		}

		private void ResetSelectedNode()
		{
			if (this.gridControl.SelectedNode != null)
			{
				var prop = (EntityPropertyWrapper) this.gridControl.SelectedNode.Data;
				// Read-only properties are left as they are when Delete is pressed.
				if (!prop.ReadOnly)
				{
					PropertyActions.ResetPropertyValue(prop);
				}
			}
		}

		#endregion

		#region GridControl DragDrop Events

		private void gridControl_TreeNodeStartDrag(ValueEditorControl sender, TreeNodeStartDragEventArgs e)
		{
			var prop = (EntityPropertyWrapper) e.Node.Data;
			// Only items of an array property whose array holds at least two items can be dragged.
			// A lone item, or any other row, refuses the drag.
			if (prop == null || prop.Parent == null || !(prop.Parent is EntityArrayPropertyWrapper) || ((EntityArrayPropertyWrapper)prop.Parent).ItemCount < 2)
			{
				e.Effects = DragDropEffects.None;
				return;
			}
			e.Effects = DragDropEffects.Move;
		}

		private void gridControl_TreeNodeDragOver(ValueEditorControl sender, ValueEditorControl.TreeNode node,
		                                          ValueColumn column, DragEventArgs e)
		{
			// Starts from no effect, so a drop is accepted only when a handler allows it.
			e.Effect = DragDropEffects.None;

			if (e.Data.GetDataPresent(typeof (ValueEditorControl.TreeNode)))
			{
				// special case: if dragging something from the grid, then it's an array reorder
				HandleArrayReorderDragOver(node, e);
				return;
			}

			try
			{
				var prop = (EntityPropertyWrapper) node.Data;
				var extender = GetPropertyEditorFromNode(node) as IPropertyDragDropHandler;
				// The editor's drag handler takes precedence over the wrapper's. Exceptions are
				// reported through G2Debug.Fail rather than escaping the drag event.
				if (extender != null)
				{
					extender.OnDragOver(prop, e);
				}
				else
				{
					extender = prop as IPropertyDragDropHandler;
					if (extender != null)
					{
						extender.OnDragOver(prop, e);
					}
				}
			}
			catch (Exception x)
			{
				G2Debug.Fail(x.ToString());
			}
		}

		private void HandleArrayReorderDragOver(ValueEditorControl.TreeNode node, DragEventArgs e)
		{
			var typedNode = e.Data.GetData<ValueEditorControl.TreeNode>();
			// A move is allowed only for nodes from this same grid, dropped on a different item of
			// the same array.
			if (typedNode.Owner == gridControl)
			{
				var targetProp = (EntityPropertyWrapper) node.Data;
				var sourceProp = (EntityPropertyWrapper) typedNode.Data;
				var arrayParent = (EntityArrayPropertyWrapper) sourceProp.Parent;
				if (targetProp != sourceProp && targetProp.Parent == arrayParent)
				{
					int sourceIndex = arrayParent.IndexOfItem(sourceProp);
					int targetIndex = arrayParent.IndexOfItem(targetProp);
					if (sourceIndex != targetIndex)
					{
						e.Effect = DragDropEffects.Move;
					}
				}
			}
		}

		private void gridControl_TreeNodeDragDrop(ValueEditorControl sender, ValueEditorControl.TreeNode node,
		                                          ValueColumn column, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof (ValueEditorControl.TreeNode)))
			{
				// special case: if dragging something from the grid, then it's an array reorder
				HandleArrayReorderDragDrop(node, e);
				return;
			}

			try
			{
				// Selects the drop row first. An editor handler returns right away; after a
				// wrapper handler, or when there is none, focus goes back to the grid.
				gridControl.SelectedNode = node;

				var prop = (EntityPropertyWrapper) node.Data;
				var extender = GetPropertyEditorFromNode(node) as IPropertyDragDropHandler;
				if (extender != null)
				{
					extender.OnDragDrop(prop, e);
					return;
				}
				extender = prop as IPropertyDragDropHandler;
				if (extender != null)
				{
					extender.OnDragDrop(prop, e);
				}
				gridControl.Focus();
			}
			catch (Exception x)
			{
				G2Debug.Fail(x.ToString());
			}
		}

		private void gridControl_InfoTipNeeded(ValueEditorControl sender, TreeNodeInfoTipArgs args)
		{
			var prop = args.Node.Data as EntityPropertyWrapper;
			if (prop != null)
			{
				args.TooltipWindow.BackColor = Color.WhiteSmoke;
				args.TooltipWindow.BackColor2 = Color.Silver;
				args.TooltipWindow.ForeColor = Color.Black;
				args.TooltipWindow.DrawBevel = false;
				Rectangle r = args.CellScreenRectangle;
				r.Inflate(0, 2);
				var constraintText = "";
				// Constraint text comes before the help text, and the result is trimmed. An
				// overridden property adds "Overridden in" with one brick name per line.
				if (!prop.IsSpecialProperty && !string.IsNullOrEmpty(prop.PropertyInfo.ConstraintText))
				{
					constraintText = string.Format("Constraint: {0}\n\n", prop.PropertyInfo.ConstraintText);
				}
				var toolTip = (constraintText + prop.HelpText).Trim();
				
				var text = "";
				var overrideBricks = "";
				if (prop.IsOverridden)
				{
					var firstEntity = prop.FirstTargetEntity;
					var name = prop.Name;
					var foundBricks = firstEntity.FindPropertyOverridingBricks(name);
					overrideBricks = "Overridden in\n" + string.Join("\n", foundBricks.Select(b => b.Name));
				}
				// Help "Speed" alone shows "Speed"; no help but overridden in brick B1 shows
				// "Overridden in\nB1"; with neither, a fixed placeholder is shown.
				if (toolTip.Length > 0)
				{
					text = toolTip + "\n" + overrideBricks;
				}
				else if (overrideBricks.Length > 0)
				{
					text = overrideBricks;
				}
				else
				{
					text = "(No information provided)";
				}
				args.TooltipWindow.Show(text, r);
			}
		}

		private void HandleArrayReorderDragDrop(ValueEditorControl.TreeNode node, DragEventArgs e)
		{
			var typedNode = e.Data.GetData<ValueEditorControl.TreeNode>();
			var targetProp = (EntityPropertyWrapper) node.Data;
			var sourceProp = (EntityPropertyWrapper) typedNode.Data;
			var arrayParent = (EntityArrayPropertyWrapper) sourceProp.Parent;
			var targetIndex = arrayParent.IndexOfItem(targetProp);
			// Moves the dragged item to the drop target's index, then focuses whichever child now
			// sits at that index.
			arrayParent.MoveItem(sourceProp, targetIndex);
			var movedProp = arrayParent.ChildAt(targetIndex);
			this.FocusWrapper(movedProp);
		}

		#endregion

		private void displayNameButton_CheckedChanged(object sender, EventArgs e)
		{
			// Clearing the grid before switching the name column's bound property, then editing
			// again, rebuilds every row so names are read from the new property.
			gridControl.Edit<EntityPropertyWrapper>(null);
			if (displayNameToolStripMenuItem.Checked)
			{
				nameColumn.Text = "Display name";
				nameColumn.PropertyName = "DisplayName";
			}
			else
			{
				nameColumn.Text = "Name";
				nameColumn.PropertyName = "Name";
			}
			gridControl.Edit(wrapperManager.Wrappers);
		}

		private static EntityPropertyWrapperManager CreateFrozenClonedWrapperManager(EntityPropertyWrapperManager sourceWrapperManager)
		{
			// Frozen from the start, so the clone keeps the source's scene and targets when the
			// selection changes.
			return new EntityPropertyWrapperManager()
				       {
				       	Frozen = true,
				       	Scene = sourceWrapperManager.Scene,
				       	TargetEntities = sourceWrapperManager.TargetEntities
				       };
		}

		private static string ConvertToStringUsingNeutralCulture(EntityPropertyWrapper wrapper, object value)
		{
			var type = TypeInfoManager.GetType(wrapper.PropertyInfo.DataTypeID);
			var conv = TypeConverters.GetTypeConverter(type);
			// Formats with the data type's converter in the neutral culture, so the text matches
			// the parsing in ConvertFromStringWithNeutralCulture.
			return conv.ConvertToString(null, Culture.NeutralCulture, value);
		}

		private static bool TryConvertFromStringWithNeutralCulture(EntityPropertyWrapper prop, string text, out object value)
		{
			var type = TypeInfoManager.GetType(prop.PropertyInfo.DataTypeID);
			var conv = TypeConverters.GetTypeConverter(type);

			// Returns false when the type has no converter, its converter cannot read strings, or
			// the conversion throws; the out value is then null.
			if (conv == null || !conv.CanConvertFrom(typeof (string)))
			{
				value = null;
				return false;
			}

			try
			{
				value = ConvertFromStringWithNeutralCulture(conv, text);
				return true;
			}
			catch (Exception)
			{
				value = null;
				return false;
			}
		}

		private static object ConvertFromStringWithNeutralCulture(EntityPropertyWrapper wrapper, string value)
		{
			var type = TypeInfoManager.GetType(wrapper.PropertyInfo.DataTypeID);
			// Unlike the Try variant, conversion errors are thrown to the caller, which shows them
			// in an error dialog.
			return ConvertFromStringWithNeutralCulture(TypeConverters.GetTypeConverter(type), value);
		}

		private static object ConvertFromStringWithNeutralCulture(TypeConverter conv, string text)
		{
			return conv.ConvertFromString(null, Culture.NeutralCulture, text);
		}

        #region Debugging

		/// <summary>
		/// Mirrors the live-values menu item and controls whether DebugSubscribeEntity subscribes.
		/// </summary>
		private bool LiveDebugEnabled { get; set; }

		/// <summary>
		/// The entity currently subscribed to live updates, or null; DebugUnsubscribeEntity clears
		/// it.
		/// </summary>
		private Entity LiveSubscribedEntity { get; set; }

		#endregion
		
		#region Property Clipboard Data

		/// <summary>
		/// Marked serializable so a list of these can go on the clipboard. Type holds the type ID
		/// as a string, and paste compares it against ToString of the property's type ID.
		/// </summary>
		[Serializable]
		private struct PropClipboardData
		{
			private readonly string name;
			private readonly string type;
			private readonly string value;

			public PropClipboardData(string name, string type, string value)
			{
				this.name = name;
				this.type = type;
				this.value = value;
			}

			public string Name
			{
				get { return this.name; }
			}

			public string Type
			{
				get { return this.type; }
			}

			public string Value
			{
				get { return this.value; }
			}
		}

		#endregion

		/// <summary>
		/// Statically register the common property editors.
		/// </summary>
		static EntityPropertyGridControl()
		{
			// Runs once, before the type is first used, so both sets of common editors are
			// registered before any control builds its first node.
			CommonPropertyEditorsRegistrar.RegisterCommonPropertyEditors();
			CommonEntityPropertyEditorsRegistrar.RegisterCommonEntityPropertyEditors();
		}
	}
}
