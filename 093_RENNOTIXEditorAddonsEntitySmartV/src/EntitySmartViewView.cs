/*
 * Shows a docked panel with a custom editor for the one entity in the main selection. When the
 * Entity selection changes while the panel is visible, it tries its custom views in list order and
 * hosts the first one whose SetupView accepts the entity. Otherwise it shows a label for no
 * selection, several selected entities, or an unsupported type. Hiding the panel drops the active
 * view and the remembered entity. Showing it again rebuilds from the current selection, so changes
 * made while it was hidden are picked up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.Addons.EntitySmartView.CustomViews;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Selection;


namespace RENNOTIX.Editor.Addons.EntitySmartView
{
	public class EntitySmartViewView :
		DockWindow
	{
		private IContainer components;
		private ToolStripContainer toolStripContainer1;
		private StatusStrip statusStrip1;
		private Panel layoutPanel;
		private IServiceManager serviceManager;
		/// <summary>
		/// Gates UpdateView. It starts false, so nothing is built until the dock window first
		/// becomes visible.
		/// </summary>
		private bool isShown;
		/// <summary>
		/// The last entity displayed, compared by reference to choose between refreshing and
		/// rebuilding. It is cleared whenever a message label replaces the view or the panel hides.
		/// </summary>
		private Entity selectedEntity;

		private readonly List<ICustomView> customViews;
		private readonly IDOMService domService;
		private ICustomView activeSmartView;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			toolStripContainer1 = new ToolStripContainer();
			statusStrip1 = new StatusStrip();
			layoutPanel = new Panel();
			toolStripContainer1.BottomToolStripPanel.SuspendLayout();
			toolStripContainer1.ContentPanel.SuspendLayout();
			toolStripContainer1.SuspendLayout();
			SuspendLayout();
			// toolStripContainer1
			toolStripContainer1.Anchor =
			(
				((AnchorStyles.Top
					| AnchorStyles.Bottom)
					| AnchorStyles.Left)
				| AnchorStyles.Right);
			// toolStripContainer1.BottomToolStripPanel
			toolStripContainer1.BottomToolStripPanel.Controls.Add(statusStrip1);
			// toolStripContainer1.ContentPanel
			toolStripContainer1.ContentPanel.BackColor = System.Drawing.SystemColors.Control;
			toolStripContainer1.ContentPanel.Controls.Add(layoutPanel);
			toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(605, 405);
			toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			toolStripContainer1.Name = "toolStripContainer1";
			toolStripContainer1.Size = new System.Drawing.Size(605, 452);
			toolStripContainer1.TabIndex = 0;
			toolStripContainer1.Text = "toolStripContainer1";
			// statusStrip1
			statusStrip1.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));
			statusStrip1.Dock = DockStyle.None;
			statusStrip1.Location = new System.Drawing.Point(0, 0);
			statusStrip1.Name = "statusStrip1";
			statusStrip1.Size = new System.Drawing.Size(605, 22);
			statusStrip1.TabIndex = 0;
			layoutPanel.Dock = DockStyle.Fill;
			layoutPanel.Location = System.Drawing.Point.Empty;
			layoutPanel.Name = "layoutPanel";
			layoutPanel.Size = new System.Drawing.Size(605, 405);
			layoutPanel.TabIndex = 2;
			// EntitySmartViewView
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(toolStripContainer1);
			Name = "EntitySmartViewView";
			Size = new System.Drawing.Size(605, 452);
			Text = "Smart View";
			toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
			toolStripContainer1.BottomToolStripPanel.PerformLayout();
			toolStripContainer1.ContentPanel.ResumeLayout(false);
			toolStripContainer1.ResumeLayout(false);
			toolStripContainer1.PerformLayout();
			ResumeLayout(false);
		}

		#endregion

		public EntitySmartViewView()
		{
			InitializeComponent();
			Dock = DockStyle.Fill;

			serviceManager = ServiceManager.Instance;
			domService = serviceManager.GetServiceInstance<IDOMService>();
			Singleton<SelectionManager>.Instance.MainSelectionChanged += OnSelectionChanged;
			// Order matters: the first entry whose SetupView returns true wins, so earlier views
			// take precedence over later ones for the same entity.
			customViews = new List<ICustomView>
			{
				new NPCView(serviceManager),
				new OutfitRepositoryView(
					new List<string>
					{
						"ZClothBundleSpawnEntity",
						"ZHeroOutfitModifier"
					},
					"m_RepositoryId",
					true),
				new ItemSpawnerView(),
				new StateProxyEntityView(),
				new FirearmModelView()
			}; 

			// While isShown is still false, this returns at once.
			UpdateView();
		}

		public override void OnToolWindowVisibleChanged()
		{
			// Goes through the IsShown setter so that becoming visible triggers a rebuild and
			// becoming hidden releases the view.
			IsShown = Visible;
			base.OnToolWindowVisibleChanged();
		}

		private void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
		{
			// Selection changes that do not involve Entity leave the panel as it is.
			if(changedSelectionTypes.Contains(typeof(Entity)))
			{
				UpdateView();
			}
		}

		private void UpdateView()
		{
			if(!IsShown)
			{
				return;
			}

			var selectedEntities = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>();
			if(selectedEntities.Count == 0)
			{
				layoutPanel.Controls.Clear();
				layoutPanel.Controls.Add(new Label {Text = "Nothing selected!"});
				selectedEntity = null;
				return;
			}

			if(selectedEntities.Count > 1)
			{
				layoutPanel.Controls.Clear();
				layoutPanel.Controls.Add(new Label {Text = "Only single selection supported"});
				selectedEntity = null;
				return;
			}

			var newEntity = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().Single();
			// If the same entity is still selected, the existing controls are refreshed instead of
			// running the custom views again.
			if(selectedEntity == newEntity)
			{
				if(activeSmartView != null)
					activeSmartView.RefreshControls();
				return;
			}

			layoutPanel.Controls.Clear();

			// The previous view is kept so OnHide and OnShow fire only when a different view (or
			// none) takes over. If the same view accepts the new entity, neither is called.
			var oldSmartView = activeSmartView;
			activeSmartView = null;
			layoutPanel.SuspendLayout();
			foreach(var smartView in customViews)
			{
				if(smartView.SetupView(domService.CurrentScene, newEntity))
				{
					layoutPanel.Controls.Add(smartView.Control);
					activeSmartView = smartView;
					break;
				}
			}
			layoutPanel.ResumeLayout(true);

			if(oldSmartView != activeSmartView)
			{
				if(oldSmartView != null)
					oldSmartView.OnHide();
				if(activeSmartView != null)
					activeSmartView.OnShow();
			}

			if(activeSmartView == null)
			{
				layoutPanel.Controls.Add(new Label {Text = "Unsupported type"});
			}
			else if(selectedEntity != newEntity)
			{
				activeSmartView.RefreshControls();
			}
			selectedEntity = newEntity;
		}

		private bool IsShown
		{
			get { return isShown; }
			set
			{
				if(isShown == value)
				{
					return;
				}
				isShown = value;
				if(isShown)
				{
					UpdateView();
				}
				else
				{
					// Clearing selectedEntity here means the next show rebuilds the panel even if
					// the selection has not changed.
					if(activeSmartView != null)
					{
						activeSmartView.OnHide();
						activeSmartView = null;
					}
					selectedEntity = null;
				}
			}
		}
	}
}
