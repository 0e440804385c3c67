/*
 * A docked tool window that shows the current entity document as a graph, with a path bar above it
 * and back, forward and recent-scope buttons. GraphBinder connects the document to the graph
 * control: it maps graph elements and pins to entities, and it owns the navigation history. A
 * right-click stores the pin or element under the mouse in shared fields. The pin menu's Opening
 * handler and its Click handlers read those fields, so each action applies to what was under the
 * mouse when the menu was opened. Ctrl+click and the trigger items send pin signals to the
 * engine's scene for the workspace's current scope path. The shortcut keys, the mouse side buttons
 * and the toolbar all call the same history methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Xceed.DockingWindows;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Editor.EntityGraph;
using RENNOTIX.Tools.Editor.EntityGraph.Actions;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.TreeViewExt;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Conditions;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Editor.EntityListWindows;
using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors;
using RENNOTIX.ToolsBase.BugDatabase;
using RENNOTIX.Apps.Editor.Model.UserOptions;
using ReferenceView = RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors.ReferenceView;

namespace RENNOTIX.Tools.Editor
{
	public class GraphView :
		ToolWindow, IKeyboardShortcutScope, IHasHelpTopics
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Designer Minutia

		private GraphControl.GraphControl graphControl;
		private RENNOTIX.Tools.Editor.EntityGraph.GraphPath graphPath;
		private ContextMenuStrip pinContextMenuStrip;
		private ToolStripMenuItem miExposePin;
		private ToolStripMenuItem miExposePinViaDialog;
		private ToolStripMenuItem miRemovePin;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripMenuItem miPinProperties;
		private ToolStripMenuItem miTriggerPin;
		private ToolStripMenuItem triggerTrueToolStripMenuItem;
		private ToolStripMenuItem triggerFalseToolStripMenuItem;
		private ToolStrip toolStrip1;
		private ToolStripButton backButton;
		private ToolStripButton forwardButton;
		private ToolStripDropDownButton historyButton;
		private ContextMenuStrip entityJumpListMenu;
		private ToolStripMenuItem editReferenceToolStripMenuItem;
		private ToolStripMenuItem editReferencesToolStripMenuItem;
		private ToolStripMenuItem removeDuplicatesToolStripMenuItem;
		private ToolStripMenuItem resetToInheritedToolStripMenuItem;
		private ToolStripMenuItem setToTypeDefaultToolStripMenuItem;
		#endregion

		/// <summary>
		/// Built in the constructor and filled by GraphViewActions.ContextActions. It is shown on a
		/// right-click over empty space, or over an element whose customization has no menu of its
		/// own.
		/// </summary>
		private readonly ContextMenuStrip entityContextMenu;
		/// <summary>
		/// Set by RightMouseClickedHandler, and null when the click was not on a pin. The pin menu
		/// is only shown when this field is set, so the pin handlers below rely on it being
		/// non-null.
		/// </summary>
		private IPin contextMenuPin;
		private GraphBinder graphBinder;
		/// <summary>
		/// The entity behind the pin or element that was right-clicked. It is null over empty
		/// space.
		/// </summary>
		private Entity contextMenuEntity;
		/// <summary>
		/// The right-click point, converted from screen coordinates to the graph's absolute
		/// coordinates. ContextMenuPositionAbsolute exposes it to callers.
		/// </summary>
		private PointF contextMenuPositionAbsolute;
		private RENNOTIX.Tools.Services.ISourceControlService sourceControlService;
		private IPanelService panelService;
		private IEngineService engineService;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// OnDispose sits inside the components check, so unhooking events and disposing the
			// binder depends on InitializeComponent having created the container.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
					OnDispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GraphView));
			this.pinContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miExposePin = new System.Windows.Forms.ToolStripMenuItem();
			this.miExposePinViaDialog = new System.Windows.Forms.ToolStripMenuItem();
			this.editReferenceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.editReferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.miRemovePin = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.miPinProperties = new System.Windows.Forms.ToolStripMenuItem();
			this.miTriggerPin = new System.Windows.Forms.ToolStripMenuItem();
			this.triggerTrueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.triggerFalseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.graphControl = new RENNOTIX.Tools.GraphControl.GraphControl();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.backButton = new System.Windows.Forms.ToolStripButton();
			this.forwardButton = new System.Windows.Forms.ToolStripButton();
			this.historyButton = new System.Windows.Forms.ToolStripDropDownButton();
			this.entityJumpListMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.graphPath = new RENNOTIX.Tools.Editor.EntityGraph.GraphPath();
			this.removeDuplicatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.resetToInheritedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.setToTypeDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pinContextMenuStrip.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pinContextMenuStrip
			// 
			this.pinContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miExposePin,
            this.miExposePinViaDialog,
            this.editReferenceToolStripMenuItem,
            this.editReferencesToolStripMenuItem,
            this.removeDuplicatesToolStripMenuItem,
            this.resetToInheritedToolStripMenuItem,
            this.setToTypeDefaultToolStripMenuItem,
            this.miRemovePin,
            this.toolStripSeparator5,
            this.miPinProperties,
            this.miTriggerPin,
            this.triggerTrueToolStripMenuItem,
            this.triggerFalseToolStripMenuItem});
			this.pinContextMenuStrip.Name = "pinContextMenuStrip";
			this.pinContextMenuStrip.Size = new System.Drawing.Size(176, 252);
			this.pinContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.pinContextMenuStrip_Opening);
			// 
			// miExposePin
			// 
			this.miExposePin.Name = "miExposePin";
			this.miExposePin.Size = new System.Drawing.Size(175, 22);
			this.miExposePin.Text = "Expose";
			this.miExposePin.Click += new System.EventHandler(this.miExposePin_Click);
			// 
			// miExposePinViaDialog
			// 
			this.miExposePinViaDialog.Name = "miExposePinViaDialog";
			this.miExposePinViaDialog.Size = new System.Drawing.Size(175, 22);
			this.miExposePinViaDialog.Text = "Expose As...";
			this.miExposePinViaDialog.Click += new System.EventHandler(this.miExposePinViaDialog_Click);
			// 
			// editReferenceToolStripMenuItem
			// 
			this.editReferenceToolStripMenuItem.Name = "editReferenceToolStripMenuItem";
			this.editReferenceToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
			this.editReferenceToolStripMenuItem.Text = "Edit Reference...";
			this.editReferenceToolStripMenuItem.Click += new System.EventHandler(this.editReferenceToolStripMenuItem_Click);
			// 
			// editReferencesToolStripMenuItem
			// 
			this.editReferencesToolStripMenuItem.Name = "editReferencesToolStripMenuItem";
			this.editReferencesToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
			this.editReferencesToolStripMenuItem.Text = "Edit References...";
			this.editReferencesToolStripMenuItem.Click += new System.EventHandler(this.editReferencesToolStripMenuItem_Click);
			// 
			// miRemovePin
			// 
			this.miRemovePin.Name = "miRemovePin";
			this.miRemovePin.Size = new System.Drawing.Size(175, 22);
			this.miRemovePin.Text = "Remove";
			this.miRemovePin.Click += new System.EventHandler(this.miRemovePin_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(172, 6);
			// 
			// miPinProperties
			// 
			this.miPinProperties.Name = "miPinProperties";
			this.miPinProperties.Size = new System.Drawing.Size(175, 22);
			this.miPinProperties.Text = "Properties...";
			this.miPinProperties.Click += new System.EventHandler(this.miPinProperties_Click);
			// 
			// miTriggerPin
			// 
			this.miTriggerPin.Name = "miTriggerPin";
			this.miTriggerPin.Size = new System.Drawing.Size(175, 22);
			this.miTriggerPin.Text = "Trigger";
			this.miTriggerPin.Click += new System.EventHandler(this.miTriggerPin_Click);
			// 
			// triggerTrueToolStripMenuItem
			// 
			this.triggerTrueToolStripMenuItem.Name = "triggerTrueToolStripMenuItem";
			this.triggerTrueToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
			this.triggerTrueToolStripMenuItem.Text = "Trigger true";
			this.triggerTrueToolStripMenuItem.Click += new System.EventHandler(this.triggerTrueToolStripMenuItem_Click);
			// 
			// triggerFalseToolStripMenuItem
			// 
			this.triggerFalseToolStripMenuItem.Name = "triggerFalseToolStripMenuItem";
			this.triggerFalseToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
			this.triggerFalseToolStripMenuItem.Text = "Trigger false";
			this.triggerFalseToolStripMenuItem.Click += new System.EventHandler(this.triggerFalseToolStripMenuItem_Click);
			// 
			// graphControl
			// 
			this.graphControl.AllowDrop = true;
			this.graphControl.AllowElementDrop = false;
			this.graphControl.AllowPinDrop = false;
			this.graphControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.graphControl.Location = new System.Drawing.Point(0, 25);
			this.graphControl.Name = "graphControl";
			this.graphControl.Size = new System.Drawing.Size(756, 446);
			this.graphControl.TabIndex = 2;
			this.graphControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.graphControl_MouseDown);
			this.graphControl.LeftMouseClicked += new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc(this.LeftMouseClickedHandler);
			this.graphControl.RightMouseClicked += new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc(this.RightMouseClickedHandler);
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.backButton,
            this.forwardButton,
            this.historyButton});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(758, 25);
			this.toolStrip1.TabIndex = 4;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// backButton
			// 
			this.backButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.backButton.Image = Properties.Resources.bullet_go;
			this.backButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.backButton.Name = "backButton";
			this.backButton.Size = new System.Drawing.Size(23, 22);
			this.backButton.Text = "Back to previous scope";
			this.backButton.Click += new System.EventHandler(this.BackButton_Click);
			// 
			// forwardButton
			// 
			this.forwardButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.forwardButton.Image = Properties.Resources.bullet_go_back;
			this.forwardButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.forwardButton.Name = "forwardButton";
			this.forwardButton.Size = new System.Drawing.Size(23, 22);
			this.forwardButton.Text = "Forward to next scope";
			this.forwardButton.Click += new System.EventHandler(this.ForwardButton_Click);
			// 
			// historyButton
			// 
			this.historyButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.historyButton.Image = Properties.Resources.bullet_history;
			this.historyButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.historyButton.Name = "historyButton";
			this.historyButton.ShowDropDownArrow = false;
			this.historyButton.Size = new System.Drawing.Size(20, 22);
			this.historyButton.Text = "Recent";
			this.historyButton.DropDownOpening += new System.EventHandler(this.HistoryButton_DropDownOpening);
			// 
			// entityJumpListMenu
			// 
			this.entityJumpListMenu.Name = "entityJumpListMenu";
			this.entityJumpListMenu.Size = new System.Drawing.Size(61, 4);
			// 
			// graphPath
			// 
			this.graphPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.graphPath.BackColor = System.Drawing.SystemColors.Window;
			this.graphPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.graphPath.ContextEntity = null;
			this.graphPath.Location = new System.Drawing.Point(83, 3);
			this.graphPath.Name = "graphPath";
			this.graphPath.Size = new System.Drawing.Size(670, 19);
			this.graphPath.TabIndex = 3;
			// 
			// removeDuplicatesToolStripMenuItem
			// 
			this.removeDuplicatesToolStripMenuItem.Name = "removeDuplicatesToolStripMenuItem";
			this.removeDuplicatesToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
			this.removeDuplicatesToolStripMenuItem.Text = "Remove Duplicates";
			this.removeDuplicatesToolStripMenuItem.Click += new System.EventHandler(this.removeDuplicatesToolStripMenuItem_Click);
			// 
			// resetToInheritedToolStripMenuItem
			// 
			this.resetToInheritedToolStripMenuItem.Name = "resetToInheritedToolStripMenuItem";
			this.resetToInheritedToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
			this.resetToInheritedToolStripMenuItem.Text = "Reset to inherited value";
			this.resetToInheritedToolStripMenuItem.Click += new System.EventHandler(this.resetToInheritedToolStripMenuItem_Click);
			// 
			// setToTypeDefaultToolStripMenuItem
			// 
			this.setToTypeDefaultToolStripMenuItem.Name = "setToTypeDefaultToolStripMenuItem";
			this.setToTypeDefaultToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
			this.setToTypeDefaultToolStripMenuItem.Text = "Set to type default";
			this.setToTypeDefaultToolStripMenuItem.Click += new System.EventHandler(this.setToTypeDefaultToolStripMenuItem_Click);
			// 
			// GraphView
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.graphPath);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.graphControl);
			this.Name = "GraphView";
			this.Size = new System.Drawing.Size(758, 473);
			this.Tag = "Help: Graph View ; Entities";
			this.Text = "Graph";
			this.pinContextMenuStrip.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Registered with the options registry under the "GraphView." prefix once
		/// UserOptionsManager raises ReadyForUserOptions.
		/// </summary>
		private readonly GraphViewUserOptions userOptions = new GraphViewUserOptions();

		/// <summary>
		/// The order of steps matters here. InitializeComponent creates graphPath before the binder
		/// receives it. The binder must exist before its history is subscribed to. UpdateToolBar
		/// comes last because it reads that history.
		/// </summary>
		public GraphView()
		{
			this.Key = "DockKey_GraphView";
			InitializeComponent();

			this.graphBinder = new GraphBinder(this, this.graphPath );
			this.graphBinder.History.NavigationOccurred += new RENNOTIX.Tools.Editor.EntityGraph.GraphHistory.NavigationOccurredHandler(history_NavigationOccurred);

			this.engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();

			this.panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
			// When the panel service finishes, the static handler adds GraphViewActions' external
			// actions.
			this.panelService.InitializationFinished += new GenericDelegates.VoidFunc(panelService_InitializationFinished);

			DisposableSingleton<UserOptionsManager>.Instance.ReadyForUserOptions += new ReadyForUserOptionsHandler(userOptionsService_ReadyForUserOptions);

			// GraphViewActions is initialized with this view before its context actions are
			// registered on the new menu strip.
			GraphViewActions.Initialize(this);
			this.entityContextMenu = new ContextMenuStrip();
			GraphViewActions.ContextActions.RegisterToolStrip(entityContextMenu);

			UpdateToolBar();
		}

		/// <summary>
		/// repeatCount and wasKeyDown are ignored, so every key-down, including auto-repeat, goes
		/// through HandleShortcutKey.
		/// </summary>
		public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
		{
			return HandleShortcutKey(keys);
		}

		/// <summary>
		/// Key-up is never handled, which matches SupportedEvents reporting key-down only.
		/// </summary>
		public bool HandleShortcutKeyUp(Keys keys)
		{
			return false;
		}

		public KeyboardShortcutScopeEventType SupportedEvents
		{
			get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
		}

		/// <summary>
		/// Returns true when the key was used. While the graph control is editing, it returns false
		/// so that keys such as Backspace reach the editor instead of going back in history. Back
		/// and BrowserBack both go back, BrowserForward goes forward, and every other key is passed
		/// to GraphViewActions.
		/// </summary>
		public bool HandleShortcutKey(Keys keys)
		{
			if (this.graphControl.IsEditing)
			{
				return false;
			}

			switch (keys)
			{
				case Keys.BrowserBack:
				case Keys.Back:
					this.graphBinder.History.GoBack();
					return true;
				case Keys.BrowserForward:
					this.graphBinder.History.GoForward();
					return true;
				default:
					return GraphViewActions.Actions.HandleShortcut(keys);
			}
		}

		#region IHasHelpTopics Members

		public IEnumerable<HelpTopic> HelpTopics
		{
			get
			{
				// Topics come from the main selection held by SelectionManager, not from this
				// control's selected elements.
				return HelpTopicUtils.GetHelpTopicsForEntities(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());
			}
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Each unsubscribe builds a new delegate with the same target and method, which removes
		/// the handler added in the constructor. The binder is disposed last and the field is set
		/// to null, after which Document returns null.
		/// </summary>
		private void OnDispose()
		{
			this.engineService = null;

			if (this.panelService != null)
			{
				this.panelService.InitializationFinished -= new GenericDelegates.VoidFunc(panelService_InitializationFinished);
				this.panelService = null;
			}

			DisposableSingleton<UserOptionsManager>.Instance.ReadyForUserOptions -= new ReadyForUserOptionsHandler(userOptionsService_ReadyForUserOptions);

			DisposableUtil.DisposeAndNull(ref this.graphBinder);
		}
		#endregion

		#region Properties

		/// <summary>
		/// The setter clears the graph and resets the view before handing the document to the
		/// binder, so the binder starts from an empty control. The getter returns null once the
		/// binder has been disposed.
		/// </summary>
		public Workspace.EntityDocument Document
		{
			get
			{
				return this.graphBinder == null ? null : this.graphBinder.Document;
			}
			set
			{
				this.graphControl.Clear();
				this.graphControl.ResetView();
				this.graphBinder.Document = value;
			}
		}

		/// <summary>
		/// Write-only and passed straight to the binder.
		/// </summary>
		public IEntityCreator EntityCreator
		{
			set
			{
				this.graphBinder.EntityCreator = value;
			}
		}
		public RENNOTIX.Tools.Services.ISourceControlService SourceControlService
		{
			get { return this.sourceControlService; }
			set { this.sourceControlService = value; }
		}

		/// <summary>
		/// Exposed for plugins. Don't use with the command system.
		/// </summary>
		public GraphBinder GraphBinder
		{
			get
			{
				return this.graphBinder;
			}
		}

		public GraphViewUserOptions UserOptions
		{
			get { return this.userOptions; }
		}

		public IGraphControl GraphControl { get { return graphControl; } }

		public PointF ContextMenuPositionAbsolute { get { return this.contextMenuPositionAbsolute; } }
		#endregion

		#region Interface

		/// <summary>
		/// Returns false when the entity has no element in the graph. The graph control's context
		/// element is judged by its internal pin connections, and any other element by its external
		/// connections.
		/// </summary>
		public bool HasConnections(Entity e)
		{
			var element = this.graphBinder.GetGraphElementFromEntity(e);
			if (element != null)
			{
				if (element == this.graphControl.ContextElement)
				{
					return element.InternalPinConnections.Any();
				}
				else
				{
					return element.ExternalConnections.Any();
				}
			}
			return false;
		}

		/// <summary>
		/// Stops at the first entity that has connections. An empty sequence gives false.
		/// </summary>
		public bool HasConnections(IEnumerable<Entity> entities)
		{
			return entities.Any(HasConnections);
		}

		/// <summary>
		/// Selected elements with no entity behind them are skipped, so the list can be shorter
		/// than the selection.
		/// </summary>
		public List<Entity> GetSelectedEntities()
		{
			List< Entity > entities = new List<Entity>();
			foreach (IElement elem in this.graphControl.SelectedElements)
			{
				Entity e = GraphBinder.GetEntityFromGraphElement( elem );
				if (e != null)
				{
					entities.Add(e);
				}
			}
			return entities;
		}

		internal void ActivateAndFocus()
		{
			this.Activate();
			this.graphControl.Focus();
		}
		internal void ArrangeSelected()
		{
			this.graphControl.ArrangeSelected();
		}

		/// <summary>
		/// Zoom to fit all entities on-screen
		/// </summary>
		internal void ZoomToAll()
		{
			this.graphControl.ZoomToAll();
		}

		internal void ZoomToSelected()
		{
			this.graphControl.ZoomToSelection();
		}

		internal void ZoomToEntity( Entity entity )
		{
			IElement element = this.graphBinder.GetGraphElementFromEntity( entity );
			this.graphControl.ZoomToElement( element );
		}

		/// <summary>
		/// First() throws when nothing is selected, so callers must make sure at least one element
		/// is selected.
		/// </summary>
		internal void EditSelectedEntityComment()
		{
			this.graphControl.EditElementComment( this.graphControl.SelectedElements.First() );
		}
		#endregion

		#region Controlling the Title Text
		/// <summary>
		/// History is enabled only when Entries is neither null nor empty.
		/// </summary>
		internal void UpdateToolBar()
		{
			this.backButton.Enabled = this.graphBinder.History.CanGoBack();
			this.forwardButton.Enabled = this.graphBinder.History.CanGoForward();
			this.historyButton.Enabled = !EnumerableUtil.IsNullOrEmpty(this.graphBinder.History.Entries);
		}

		#endregion

		#region Controlling the Background Color
		/// <summary>
		/// Scene errors are drawn as a border, and errors on the context entity as a background, so
		/// both can show at once.
		/// </summary>
		internal bool SceneHasErrors
		{
			set { this.graphControl.DrawErrorBorder = value; }
		}

		internal bool ContextEntityHasErrors
		{
			set { this.graphControl.DrawErrorBackground = value; }
		}
		#endregion

		#region Controlling the EntityJumpListMenu
		/// <summary>
		/// Each reference is resolved against the document's scene entity. A result of null is
		/// shown as a disabled item by the overload below.
		/// </summary>
		internal void ShowEntityJumpList(IEnumerable<EntityReference> references)
		{
			this.ShowEntityJumpList(references.Select(reference => this.graphBinder.Document.SceneEntity.FindEntity(reference)));
		}

		/// <summary>
		/// Each item shows the entity's path relative to the scene, and the items are sorted by
		/// that text. A maxItems of zero or less, which is the default, means no limit. For
		/// example, with 12 items and maxItems 10, extraItems is 2, items 10 and 11 are removed,
		/// and a trailing "+2 other entities" item is added. With exactly 10 items, extraItems is 0
		/// and no trailing item is added. The menu opens at the cursor.
		/// </summary>
		internal void ShowEntityJumpList(IEnumerable<Entity> entities, int maxItems = -1, string maxItemTextFormat = null, EventHandler handler = null)
		{
			this.entityJumpListMenu.Items.Clear();
			var allItems = new List<ToolStripMenuItem>();
			foreach (Entity e in entities)
			{
				string contextPath = GlobalReferenceUtilities.GetEntityPathInContext(e, this.graphBinder.Document.SceneEntity);
				ToolStripMenuItem mi;
				if (e != null)
				{
					// The local copy gives each item's click handler its own entity to focus.
					Entity entityToFocus = e;
					mi = new ToolStripMenuItem(contextPath, null, (sender, evt) => { GraphBinder.FindAndFocusEntity(entityToFocus); });
				}
				else
				{
					mi = new ToolStripMenuItem(contextPath) { Enabled = false };
				}
				allItems.Add(mi);
			}
			allItems.Sort((x, y) => x.Text.CompareTo(y.Text));
			int extraItems = 0;
			if (maxItems > 0 && allItems.Count >= maxItems)
			{
				extraItems = allItems.Count - maxItems;
				allItems.RemoveRange(maxItems, extraItems);
			}
			ListUtil.AddRange(this.entityJumpListMenu.Items, allItems);

			if (extraItems > 0)
			{
				// A custom format receives the number of dropped items as {0}. A null or empty
				// format falls back to the default text.
				string text = string.Format(EnumerableUtil.IsNullOrEmpty(maxItemTextFormat) ? "+{0} other entities" : maxItemTextFormat, extraItems);
				var item = new ToolStripMenuItem(text);
				// The trailing item is clickable only when the caller passes a handler for it.
				if (handler != null)
				{
					item.Click += handler;
					item.Enabled = true;
				}
				else
				{
					item.Enabled = false;
				}
				this.entityJumpListMenu.Items.Add(item);
			}
			this.entityJumpListMenu.Show(Cursor.Position);
		} 
		#endregion

		#region Initialization
		private static void panelService_InitializationFinished()
		{
			GraphViewActions.AddExternalActions();
		}

		/// <summary>
		/// Every property of userOptions is registered under the "GraphView." prefix.
		/// </summary>
		private void userOptionsService_ReadyForUserOptions(IUserOptionsRegistry registry)
		{
			registry.AddProperties("GraphView.", this.userOptions);
		}

		#endregion

		#region RightClickHandling
		/// <summary>
		/// Returns false when either argument is null or when no pin info is found. Otherwise it
		/// checks for the void data type, which is what marks a pin that is triggered without a
		/// value. IsBoolPin below works the same way for bool pins, which are triggered with true
		/// or false.
		/// </summary>
		private static bool IsVoidPin(Entity ent, IPin pin)
		{
			if (ent == null) return false;
			if (pin == null) return false;
			PinInfo info;
			return GraphBinder.TryGetPinInfo(ent, pin, out info) && info.DataTypeID == TypeInfoManager.voidTypeID;
		}
		private static bool IsBoolPin(Entity ent, IPin pin)
		{
			if (ent == null) return false;
			if (pin == null) return false;
			PinInfo info;
			return GraphBinder.TryGetPinInfo(ent, pin, out info) && info.DataTypeID == TypeInfoManager.boolTypeID;
		}

		/// <summary>
		/// Acts only when ModifierKeys is exactly Control, so Ctrl+Shift+click does nothing. A void
		/// side pin under the mouse is signalled as an input or an output, in the current scope, by
		/// pin name and entity ID.
		/// </summary>
		private void LeftMouseClickedHandler()
		{
			if (ModifierKeys != System.Windows.Forms.Keys.Control)
			{
				return;
			}

			if (this.graphControl.CurrentMouseOverPin != null)
			{
				var pin = this.graphControl.CurrentMouseOverPin;
				var entity = GraphBinder.GetEntityFromGraphElement(pin.Element);

				// Only left and right pins can be signalled. The pin menu uses bottom pins for
				// reference and property edits instead.
				bool isValidPin = pin.Placement == Placement.Left || pin.Placement == Placement.Right;
				if ( isValidPin && IsVoidPin(entity, pin))
				{
					if (GraphBinder.IsInputPin(pin))
					{
						this.engineService.Master.Scene.SignalInputPin(Workspace.Workspace.Instance.CurrentScopePath, GraphBinder.GetEntityPinName(pin), entity.ID );
					}
					else
					{
						this.engineService.Master.Scene.SignalOutputPin(Workspace.Workspace.Instance.CurrentScopePath, GraphBinder.GetEntityPinName(pin), entity.ID);
					}
				}
			}
		}

		/// <summary>
		/// A pin under the mouse takes precedence over its element. The menu is chosen in order:
		/// the pin menu for a pin, then the element's customization menu if it has one, then the
		/// general entity menu.
		/// </summary>
		private void RightMouseClickedHandler()
		{
			if (this.graphControl.CurrentMouseOverPin != null)
			{
				this.contextMenuPin = this.graphControl.CurrentMouseOverPin;
				this.contextMenuEntity = GraphBinder.GetEntityFromGraphElement(this.contextMenuPin.Element);
			}
			else if (this.graphControl.CurrentMouseOverElement != null)
			{
				this.contextMenuPin = null;
				this.contextMenuEntity = GraphBinder.GetEntityFromGraphElement(this.graphControl.CurrentMouseOverElement);
			}
			else
			{
				this.contextMenuPin = null;
				this.contextMenuEntity = null;
			}

			// MousePosition is in screen coordinates. It is converted to client coordinates and
			// then to the graph's absolute coordinates.
			this.contextMenuPositionAbsolute = this.graphControl.ConvertViewToAbs(this.graphControl.PointToClient(MousePosition));

			if (this.contextMenuPin != null)
			{
				this.pinContextMenuStrip.Show(Cursor.Position);
			}
			else
			{
				var customization = (this.graphControl.CurrentMouseOverElement != null)
									? this.graphControl.CurrentMouseOverElement.ElementGadgetCustomization
									: null;
				if ((customization != null) && (customization.ContextMenu != null))
				{
					customization.ContextMenu.Show(Cursor.Position);
				}
				else
				{
					this.entityContextMenu.Show(Cursor.Position);
				}
			}
		}

		#endregion

		#region Edit Menu
		/// <summary>
		/// Enabled states come from PinActions. The edit items are enabled only if the entity
		/// change constraint allows editing. Visibility depends on placement. Side pins show the
		/// trigger items that match their data type and hide the reference items. Square bottom
		/// pins show Edit References and Remove Duplicates, while non-square bottom pins show Edit
		/// Reference. Reset and default items appear only for bottom pins. Separators are updated
		/// last, once every item's final visibility is set.
		/// </summary>
		private void pinContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			miExposePin.Enabled = PinActions.CanExposePinOnParent( this.contextMenuEntity, this.contextMenuPin );
			miExposePinViaDialog.Enabled = PinActions.CanExposePinOnParentViaDialog( this.contextMenuEntity, this.contextMenuPin );
			miRemovePin.Enabled = PinActions.CanRemovePin(this.contextMenuEntity, this.contextMenuPin);
			miPinProperties.Enabled = PinActions.CanOpenPinProperties(this.contextMenuEntity, this.contextMenuPin);

			// Only the constraint is checked here. The document's modifiability is checked later,
			// on click, in VerifyEditEntity.
			var constraintResult = Model.EntityConstraints.CheckChangeEntitiesConstraint(new Entity[] { contextMenuEntity }, null);
			bool canEdit = constraintResult.IsAllowed;
			editReferenceToolStripMenuItem.Enabled = canEdit;
			editReferencesToolStripMenuItem.Enabled = canEdit;
			removeDuplicatesToolStripMenuItem.Enabled = canEdit;
			resetToInheritedToolStripMenuItem.Enabled = canEdit;
			setToTypeDefaultToolStripMenuItem.Enabled = canEdit;
			if (this.contextMenuPin.Placement == Placement.Left || this.contextMenuPin.Placement == Placement.Right)
			{
				// Trigger pin options
				this.miTriggerPin.Visible = IsVoidPin(this.contextMenuEntity, this.contextMenuPin);
				this.triggerTrueToolStripMenuItem.Visible = IsBoolPin(this.contextMenuEntity, this.contextMenuPin);
				this.triggerFalseToolStripMenuItem.Visible = IsBoolPin(this.contextMenuEntity, this.contextMenuPin);
				this.editReferenceToolStripMenuItem.Visible = false;
				this.editReferencesToolStripMenuItem.Visible = false;
				this.removeDuplicatesToolStripMenuItem.Visible = false;
			}
			else
			{
				// Reference options
				this.miTriggerPin.Visible = false;
				this.triggerTrueToolStripMenuItem.Visible = false;
				this.triggerFalseToolStripMenuItem.Visible = false;
				this.editReferencesToolStripMenuItem.Visible = this.contextMenuPin.IsSquare && this.contextMenuPin.Placement == Placement.Bottom;
				this.editReferenceToolStripMenuItem.Visible = !this.contextMenuPin.IsSquare && this.contextMenuPin.Placement == Placement.Bottom;
				this.removeDuplicatesToolStripMenuItem.Visible = this.contextMenuPin.IsSquare && this.contextMenuPin.Placement == Placement.Bottom;
			}
			this.resetToInheritedToolStripMenuItem.Visible = this.contextMenuPin.Placement == Placement.Bottom;
			this.setToTypeDefaultToolStripMenuItem.Visible = this.contextMenuPin.Placement == Placement.Bottom;

			RENNOTIX.Editor.Controls.Helpers.UpdateSeparatorVisibility( pinContextMenuStrip );
		}

		private void miExposePin_Click(object sender, EventArgs e)
		{
			PinActions.ExposePinOnParent(this.Document, this.contextMenuEntity, this.contextMenuPin);
		}

		private void miExposePinViaDialog_Click(object sender, EventArgs e)
		{
			PinActions.ExposePinOnParentViaDialog(this.Document, this.contextMenuEntity, this.contextMenuPin);
		}

		private void miRemovePin_Click(object sender, EventArgs e)
		{
			PinActions.RemovePin(this.Document, this.contextMenuEntity, this.contextMenuPin);
		}

		private void miPinProperties_Click(object sender, EventArgs e)
		{
			PinActions.OpenPinProperties(this.Document, this.contextMenuEntity, this.contextMenuPin);
		}

		/// <summary>
		/// Does nothing without an entity. Input pins go to SignalInputPin and output pins to
		/// SignalOutputPin, the same routing as Ctrl+click.
		/// </summary>
		private void miTriggerPin_Click(object sender, EventArgs e)
		{
			if (null != this.contextMenuEntity)
			{
				G2Debug.Assert( IsVoidPin(this.contextMenuEntity, this.contextMenuPin));

				var pinName = GraphBinder.GetEntityPinName(this.contextMenuPin);
				if (GraphBinder.IsInputPin(this.contextMenuPin))
				{
					this.engineService.Master.Scene.SignalInputPin(Workspace.Workspace.Instance.CurrentScopePath, pinName, this.contextMenuEntity.ID);
				}
				else
				{
					this.engineService.Master.Scene.SignalOutputPin(Workspace.Workspace.Instance.CurrentScopePath, pinName, this.contextMenuEntity.ID);
				}
			}
		}

		/// <summary>
		/// Same routing as the void trigger, but it sends true and asserts a bool pin.
		/// </summary>
		private void triggerTrueToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (null != this.contextMenuEntity)
			{
				G2Debug.Assert(IsBoolPin(this.contextMenuEntity, this.contextMenuPin));

				var pinName = GraphBinder.GetEntityPinName(this.contextMenuPin);
				if (GraphBinder.IsInputPin(this.contextMenuPin))
				{
					this.engineService.Master.Scene.SignalInputPin(Workspace.Workspace.Instance.CurrentScopePath, pinName, this.contextMenuEntity.ID, true);
				}
				else
				{
					this.engineService.Master.Scene.SignalOutputPin(Workspace.Workspace.Instance.CurrentScopePath, pinName, this.contextMenuEntity.ID, true);
				}
			}
		}

		/// <summary>
		/// Same as the true item, but sends false.
		/// </summary>
		private void triggerFalseToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (null != this.contextMenuEntity)
			{
				G2Debug.Assert(IsBoolPin(this.contextMenuEntity, this.contextMenuPin));

				var pinName = GraphBinder.GetEntityPinName(this.contextMenuPin);
				if (GraphBinder.IsInputPin(this.contextMenuPin))
				{
					this.engineService.Master.Scene.SignalInputPin(Workspace.Workspace.Instance.CurrentScopePath, pinName, this.contextMenuEntity.ID, false);
				}
				else
				{
					this.engineService.Master.Scene.SignalOutputPin(Workspace.Workspace.Instance.CurrentScopePath, pinName, this.contextMenuEntity.ID, false);
				}
			}
		}
		#endregion

		#region ToolbarActions

		private void BackButton_Click(object sender, System.EventArgs e)
		{
			this.graphBinder.History.GoBack();
		}

		private void ForwardButton_Click(object sender, System.EventArgs e)
		{
			this.graphBinder.History.GoForward();
		}

		/// <summary>
		/// Parses the stored ID string, resolves its absolute path against the scene entity, and
		/// prefixes it with "Scene" and the path separator.
		/// </summary>
		private string EntityIDToEntityPath(string id)
		{
			EntityID entityID = new EntityID(id);
			string entityPath = GlobalReferenceUtilities.GetReferenceAbsolutePath(new EntityReference(entityID), this.graphBinder.Document.SceneEntity);
			return "Scene" + EntityData.EntityPathSeparator + entityPath;
		}

		/// <summary>
		/// Shows a window of up to eight entries. The top is at most three beyond the current index
		/// and capped at the last entry, and the bottom is seven below the top with a floor of
		/// zero. With 20 entries and current index 5, the window is 1..8. With current index 18,
		/// the top is min(21, 19) = 19 and the window is 12..19. With no entries, the top is -1 and
		/// the loop does not run.
		/// </summary>
		private void HistoryButton_DropDownOpening(object sender, System.EventArgs e)
		{
			// Create the items
			this.historyButton.DropDownItems.Clear();
			int top = Math.Min( this.graphBinder.History.CurrentIndex + 3, this.graphBinder.History.Entries.Count() - 1);
			int bottom = Math.Max(top - 7, 0);
			for (int i = bottom; i <= top; ++i)
			{
				var entityID = this.graphBinder.History.Entries[i];
				string text = EntityIDToEntityPath(entityID);
				// A for-loop variable is shared across iterations, so without this copy every
				// item's lambda would see the final value of i.
				int historyIndex = i;
				var item = new ToolStripMenuItem(text, null, (param0, param1) => { this.graphBinder.History.GoTo(historyIndex); });
				// Inserting at 0 lists higher history indices first. The current entry is checked,
				// and entries whose entity no longer exists are disabled.
				this.historyButton.DropDownItems.Insert(0, item);
				item.Checked = i == this.graphBinder.History.CurrentIndex;
				item.Enabled = Document.SceneEntity.FindEntity(new EntityID(entityID)) != null;
			}
		}

		/// <summary>
		/// The back and forward side buttons on the mouse go back and forward in history.
		/// </summary>
		private void graphControl_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.XButton1)
			{
				this.graphBinder.History.GoBack();
			}
			else if (e.Button == System.Windows.Forms.MouseButtons.XButton2)
			{
				this.graphBinder.History.GoForward();
			}
		}

		/// <summary>
		/// The entity is found again from the pin's element. Nothing happens unless
		/// VerifyEditEntity allows the change.
		/// </summary>
		private void editReferenceToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			var entity = GraphBinder.GetEntityFromGraphElement(this.contextMenuPin.Element);
			if (!this.VerifyEditEntity(entity))
			{
				return;
			}
			var propName = GraphBinder.GetPropertyName(this.contextMenuPin);
			ReferenceView.Edit(new Entity[] { entity }, propName);
		}

		private void editReferencesToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			var entity = GraphBinder.GetEntityFromGraphElement(this.contextMenuPin.Element);
			if (!this.VerifyEditEntity(entity))
			{
				return;
			}

			var propName = GraphBinder.GetPropertyName(this.contextMenuPin);
			ReferenceView.Edit(new Entity[] { entity }, propName);
		}

		private void removeDuplicatesToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			var entity = GraphBinder.GetEntityFromGraphElement(this.contextMenuPin.Element);
			if (!this.VerifyEditEntity(entity))
			{
				return;
			}

			var propName = GraphBinder.GetPropertyName(this.contextMenuPin);
			AuxillaryEntityCommands.RemoveDuplicates(new Entity[] { entity }, propName);

		}

		private void resetToInheritedToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			var entity = GraphBinder.GetEntityFromGraphElement(this.contextMenuPin.Element);
			if (!this.VerifyEditEntity(entity))
			{
				return;
			}

			// The property name comes from the pin's Tag here, while the reference edit handlers
			// use GraphBinder.GetPropertyName.
			string propName = this.contextMenuPin.Tag.ToString();
			CoreEntityCommands.ResetProperty(entity, propName);
		}

		private void setToTypeDefaultToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			var entity = GraphBinder.GetEntityFromGraphElement(this.contextMenuPin.Element);
			if (!this.VerifyEditEntity(entity))
			{
				return;
			}

			string propName = this.contextMenuPin.Tag.ToString();
			CoreEntityCommands.SetDefaultPropertyValue(entity, propName);
		}

		#endregion

		/// <summary>
		/// The constraint result is passed through the document's TryEnsureModifiable. Only the
		/// IsAllowed value of that final result decides whether the edit may go ahead.
		/// </summary>
		private bool VerifyEditEntity(Entity entity)
		{
			ConstraintResult constraintResult = Model.EntityConstraints.CheckChangeEntitiesConstraint(new Entity[] { entity }, null);
			constraintResult = this.Document.TryEnsureModifiable(constraintResult);
			return constraintResult.IsAllowed;
		}

		/// <summary>
		/// Closing both menus on navigation means items captured for the previous scope can no
		/// longer be clicked.
		/// </summary>
		private void history_NavigationOccurred()
		{
			if (entityContextMenu != null && entityContextMenu.Visible)
				entityContextMenu.Close();

			if (pinContextMenuStrip != null && pinContextMenuStrip.Visible)
				pinContextMenuStrip.Close();		
		}

	}
}
