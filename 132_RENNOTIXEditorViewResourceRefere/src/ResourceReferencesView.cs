/*
 * A dock window that shows either what the current resource uses or what uses it, as a tree drawn
 * from one of two ResourceReferenceTree models built together for each resource. Setting
 * CurrentResource or switching direction pushes the previous direction and resource onto a back
 * stack and clears the forward stack, as a browser does. The back and forward buttons, the mouse
 * side buttons and shortcut keys move entries between the two stacks. Double-clicking a row makes
 * that row's resource current. Each row's expansion is stored in its ReferenceNode, so switching
 * direction restores that tree's layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Aga.Controls.Tree;
using RENNOTIX.Editor.Model.ResourceReferences;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.View.ResourceReferences
{
	public class ResourceReferencesView : DockWindow, IKeyboardShortcutScope
	{
		private System.ComponentModel.IContainer components;

		private ToolStripButton refsFromButton;
		private ToolStripButton refsToButton;
		private TreeViewAdv refTree;
		private ReferenceNodeControl nodeControl;
		private ToolStripEx toolStrip;
		private ToolStripButton backButton;
		private ToolStripButton forwardButton;
		private ContextMenuStrip contextMenu;

		/// <summary>
		/// Null means nothing is shown, and both models are then null as well.
		/// </summary>
		private ResourceID currentResource;
		private ReferenceDirection direction;
		private ResourceReferenceTree modelRefTo;
		private ResourceReferenceTree modelRefFrom;
		/// <summary>
		/// Set while UpdateTreeView applies stored expansion, so the Expanded and Collapsed events
		/// this raises are not written back to the nodes.
		/// </summary>
		private bool updatingTreeExpansion;
		/// <summary>
		/// Each entry holds the direction and resource to restore; the top of a stack is the most
		/// recent state.
		/// </summary>
		private Stack<NavigationData> navigationHistoryBack;
		private Stack<NavigationData> navigationHistoryForward;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceReferencesView));
			this.toolStrip = new RENNOTIX.ToolsBase.Controls.ToolStripEx();
			this.refsFromButton = new System.Windows.Forms.ToolStripButton();
			this.refsToButton = new System.Windows.Forms.ToolStripButton();
			this.backButton = new System.Windows.Forms.ToolStripButton();
			this.forwardButton = new System.Windows.Forms.ToolStripButton();
			this.refTree = new Aga.Controls.Tree.TreeViewAdv();

			this.toolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip
			// 
			this.toolStrip.CanOverflow = false;
			this.toolStrip.ClickThrough = true;
			this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refsFromButton,
            this.refsToButton,
            this.backButton,
            this.forwardButton});
			this.toolStrip.Location = new System.Drawing.Point(0, 0);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Size = new System.Drawing.Size(290, 25);
			this.toolStrip.TabIndex = 0;
			this.toolStrip.Text = "toolStrip1";
			// 
			// refsFromButton
			// 
			this.refsFromButton.AutoSize = false;
			this.refsFromButton.Checked = true;
			this.refsFromButton.CheckState = System.Windows.Forms.CheckState.Checked;
			this.refsFromButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.refsFromButton.Image = ((System.Drawing.Image)(resources.GetObject("refsFromButton.Image")));
			this.refsFromButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.refsFromButton.Name = "refsFromButton";
			this.refsFromButton.Size = new System.Drawing.Size(55, 22);
			this.refsFromButton.Text = "Uses";
			this.refsFromButton.Click += new System.EventHandler(this.refsFromButton_Click);
			// 
			// refsToButton
			// 
			this.refsToButton.AutoSize = false;
			this.refsToButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.refsToButton.Image = ((System.Drawing.Image)(resources.GetObject("refsToButton.Image")));
			this.refsToButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.refsToButton.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
			this.refsToButton.Name = "refsToButton";
			this.refsToButton.Size = new System.Drawing.Size(55, 22);
			this.refsToButton.Text = "Used by";
			this.refsToButton.Click += new EventHandler(this.refsToButton_Click);
			// 
			// backButton
			// 
			this.backButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.backButton.Image = global::RENNOTIX.Editor.View.ResourceReferences.Properties.Resources.bullet_go_back;
			this.backButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.backButton.Name = "backButton";
			this.backButton.Size = new System.Drawing.Size(23, 22);
			this.backButton.Text = "Back";
			this.backButton.Click += new EventHandler(this.backButton_Click);
			// 
			// forwardButton
			// 
			this.forwardButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.forwardButton.Image = global::RENNOTIX.Editor.View.ResourceReferences.Properties.Resources.bullet_go;
			this.forwardButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.forwardButton.Name = "forwardButton";
			this.forwardButton.Size = new System.Drawing.Size(23, 22);
			this.forwardButton.Text = "Forward";
			this.forwardButton.Click += new EventHandler(this.forwardButton_Click);
			// 
			// refTree
			// 
			this.refTree.BackColor = System.Drawing.SystemColors.Window;
			this.refTree.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.refTree.DefaultToolTipProvider = null;
			this.refTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.refTree.DragDropMarkColor = System.Drawing.Color.Black;
			this.refTree.LineColor = System.Drawing.SystemColors.ControlDark;
			this.refTree.Location = new System.Drawing.Point(0, 25);
			this.refTree.Model = null;
			this.refTree.Name = "refTree";
			this.refTree.ScrollFirstColumnOnly = false;
			this.refTree.SelectedNode = null;
			this.refTree.ShowNodeToolTips = true;
			this.refTree.Size = new System.Drawing.Size(290, 398);
			this.refTree.TabIndex = 1;
			this.refTree.Text = "treeViewAdv1";
			this.refTree.Collapsed += new System.EventHandler<Aga.Controls.Tree.TreeViewAdvEventArgs>(this.refTree_Collapsed);
			this.refTree.Expanded += new System.EventHandler<Aga.Controls.Tree.TreeViewAdvEventArgs>(this.refTree_Expanded);
			// 
			// ResourceReferencesView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.refTree);
			this.Controls.Add(this.toolStrip);
			this.Name = "ResourceReferencesView";
			this.Size = new System.Drawing.Size(290, 423);
			this.Tag = "Help: Resource References";
			this.Text = "Resource References";
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public ResourceReferencesView()
		{
			InitializeComponent();

			nodeControl = new ReferenceNodeControl(refTree);
			refTree.NodeControls.Add(nodeControl);
			refTree.NodeMouseDoubleClick += refTree_NodeMouseDoubleClick;
			refTree.MouseDown += refTree_MouseDown;

			this.navigationHistoryBack = new Stack<NavigationData>();
			this.navigationHistoryForward = new Stack<NavigationData>();

			// Both stacks are still empty here, so this disables both buttons.
			UpdateNavigationButtons();

			// Must come before RegisterToolStrip below, which reads the ContextActions group that
			// Initialize creates.
			ResourceReferenceTreeActions.Initialize(this);

			contextMenu = new ContextMenuStrip();
			ResourceReferenceTreeActions.ContextActions.RegisterToolStrip(contextMenu);
			refTree.ContextMenuStrip = contextMenu;
			contextMenu.Opening += contextMenu_Opening;

			// Uses the internal setter so the starting direction adds no history entry; with no
			// resource yet, the tree model is null.
			this.SetDirectionInternal(ReferenceDirection.From);
		}

		#region IKeyboardShortcutScope Members

		/// <summary>
		/// Back and BrowserBack go back and BrowserForward goes forward; true reports the key as
		/// handled even when the history is empty.
		/// </summary>
		public bool HandleShortcutKey(Keys keys)
		{
			switch (keys)
			{
				case Keys.BrowserBack:
				case Keys.Back:
					NavigateBackward();
					return true;

				case Keys.BrowserForward:
					NavigateForward();
					return true;

				default:
					return false;
			}
		}

		public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
		{
			return HandleShortcutKey(keys);
		}

		public bool HandleShortcutKeyUp(Keys keys)
		{
			return false;
		}

		public KeyboardShortcutScopeEventType SupportedEvents
		{
			get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
		}

		#endregion

		#region Properties

		public ResourceID CurrentResource
		{
			get { return currentResource; }
			set { SetCurrentResource(value); }
		}

		#endregion

		#region Methods

		private void refTree_MouseDown(object sender, MouseEventArgs e)
		{
			// XButton1 and XButton2 are the mouse's side buttons, mapped to back and forward.
			if (e.Button == System.Windows.Forms.MouseButtons.XButton1)
			{
				NavigateBackward();
			}
			else if (e.Button == System.Windows.Forms.MouseButtons.XButton2)
			{
				NavigateForward();
			}
		}

		/// <summary>
		/// Records the outgoing state only when a resource was already shown, so the first
		/// assignment leaves the history empty.
		/// </summary>
		private void SetCurrentResource(ResourceID value)
		{
			if (currentResource != null)
			{
				AddNavigationEntry();
			}

			this.SetCurrentResourceInternal(value);
		}

		/// <summary>
		/// Rebuilds both direction models for the new resource and leaves the history untouched,
		/// because callers record navigation themselves.
		/// </summary>
		private void SetCurrentResourceInternal(ResourceID value)
		{
			currentResource = value;

			if (currentResource != null)
			{
				modelRefFrom = new ResourceReferenceTree(currentResource, ReferenceDirection.From);
				modelRefTo = new ResourceReferenceTree(currentResource, ReferenceDirection.To);

				refTree.Model = SelectedModel;
				nodeControl.ToolTipProvider = SelectedModel;
				refTree.ExpandAll();
			}
			else
			{
				refTree.Model = null;
				modelRefFrom = null;
				modelRefTo = null;
			}
		}

		private ResourceReferenceTree SelectedModel
		{
			get
			{
				if (Direction == ReferenceDirection.From)
				{
					return modelRefFrom;
				}
				else
				{
					return modelRefTo;
				}
			}
		}

		private ReferenceDirection Direction
		{
			get { return direction; }
		}

		private void refsFromButton_Click(object sender, EventArgs e)
		{
			SetDirection(ReferenceDirection.From);
		}

		private void refsToButton_Click(object sender, EventArgs e)
		{
			SetDirection(ReferenceDirection.To);
		}

		/// <summary>
		/// Swaps in the model for the current direction, then sets each row's expansion from its
		/// ReferenceNode.Expanded, inside BeginUpdate and EndUpdate, so each direction keeps the
		/// layout the user left it in.
		/// </summary>
		private void UpdateTreeView()
		{
			refTree.Model = SelectedModel;
			nodeControl.ToolTipProvider = SelectedModel;

			updatingTreeExpansion = true;

			refTree.BeginUpdate();

			foreach (TreeNodeAdv treeNode in refTree.AllNodes)
			{
				ReferenceNode node = treeNode.Tag as ReferenceNode;
				if (node != null)
				{
					treeNode.IsExpanded = node.Expanded;
				}
			}

			refTree.EndUpdate();

			updatingTreeExpansion = false;
		}

		/// <summary>
		/// Skipped during UpdateTreeView so that restoring stored state is not recorded as a user
		/// change.
		/// </summary>
		private void SetNodeExpansion(TreeNodeAdv treeNode, bool expanded)
		{
			if (!updatingTreeExpansion)
			{
				ReferenceNode node = treeNode.Tag as ReferenceNode;
				if (node != null)
				{
					node.Expanded = expanded;
				}
			}
		}

		private void refTree_Expanded(object sender, TreeViewAdvEventArgs e)
		{
			SetNodeExpansion(e.Node, true);
		}

		private void refTree_Collapsed(object sender, TreeViewAdvEventArgs e)
		{
			SetNodeExpansion(e.Node, false);
		}

		private void backButton_Click(object sender, EventArgs e)
		{
			NavigateBackward();
		}

		private void forwardButton_Click(object sender, EventArgs e)
		{
			NavigateForward();
		}

		private bool CanNavigateBackward()
		{
			return navigationHistoryBack.Count > 0;
		}

		private bool CanNavigateForward()
		{
			return navigationHistoryForward.Count > 0;
		}

		/// <summary>
		/// Any new navigation drops the forward history; for example, going back from C to B and
		/// then opening D leaves C unreachable.
		/// </summary>
		private void AddNavigationEntry()
		{
			this.navigationHistoryForward.Clear();
			this.navigationHistoryBack.Push(new NavigationData(Direction, CurrentResource));
			UpdateNavigationButtons();
		}

		/// <summary>
		/// Saves the current state on the forward stack before restoring the popped entry. The
		/// resource is set before the direction so that UpdateTreeView, run by
		/// SetDirectionInternal, shows the restored resource's model for the restored direction.
		/// </summary>
		private void NavigateBackward()
		{
			if (!CanNavigateBackward())
				return;

			this.navigationHistoryForward.Push(new NavigationData(Direction, this.currentResource));
			NavigationData data = this.navigationHistoryBack.Pop();

			SetCurrentResourceInternal(data.ResourceID);
			SetDirectionInternal(data.Direction);

			UpdateNavigationButtons();
		}

		/// <summary>
		/// Mirrors NavigateBackward with the roles of the two stacks swapped.
		/// </summary>
		private void NavigateForward()
		{
			if (!CanNavigateForward())
				return;

			this.navigationHistoryBack.Push(new NavigationData(Direction, this.currentResource));
			NavigationData data = this.navigationHistoryForward.Pop();

			SetCurrentResourceInternal(data.ResourceID);
			SetDirectionInternal(data.Direction);

			UpdateNavigationButtons();
		}

		private void UpdateNavigationButtons()
		{
			this.backButton.Enabled = CanNavigateBackward();
			this.forwardButton.Enabled = CanNavigateForward();
		}

		/// <summary>
		/// Clicking the direction that is already active does nothing and records no history.
		/// </summary>
		private void SetDirection(ReferenceDirection newDirection)
		{
			if (newDirection == this.direction)
				return;

			AddNavigationEntry();

			SetDirectionInternal(newDirection);
		}

		private void SetDirectionInternal(ReferenceDirection newDirection)
		{
			this.direction = newDirection;
			UpdateToFromButtons();
			UpdateTreeView();
		}

		private void UpdateToFromButtons()
		{
			// Keeps exactly one of the two direction buttons checked.
			this.refsToButton.Checked = (Direction == ReferenceDirection.To);
			this.refsFromButton.Checked = (Direction == ReferenceDirection.From);
		}

		/// <summary>
		/// Hands the selection, zero or one resource, to the shared resource actions service before
		/// the menu opens.
		/// </summary>
		private void contextMenu_Opening(object sender, CancelEventArgs e)
		{
			List<ResourceID> list = new List<ResourceID>();

			if (refTree.SelectedNode != null)
				list.Add(((ReferenceNode) refTree.SelectedNode.Tag).ID);

			IResourceActionsService resActions = RENNOTIX.ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();
			resActions.SelectedResources = list;
		}

		private void refTree_NodeMouseDoubleClick(object sender, Aga.Controls.Tree.TreeNodeAdvMouseEventArgs e)
		{
			// Only left-button double-clicks navigate, and nothing happens when there is no
			// current node.
			if (e.Button != System.Windows.Forms.MouseButtons.Left)
				return;

			if (refTree.CurrentNode == null)
				return;

			ReferenceNode node = (ReferenceNode)refTree.CurrentNode.Tag;
			// Goes through SetCurrentResource so the view being left is recorded for Back.
			SetCurrentResource(node.ID);
		}

		#endregion
	}
}
