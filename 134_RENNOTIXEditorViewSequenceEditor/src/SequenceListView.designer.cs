using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text.RegularExpressions;
using TelmeVex;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.SoundServices;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.View.SequenceEditor
{
	partial class SequenceListView
	{
		#region Fields

		/// <summary>
		/// Must be disposed
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStrip mToolStrip;

		private RENNOTIX.Editor.SoundServices.DoubleBufferedListView mainListView;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Timer tooltipDelayTimer;
		private System.Windows.Forms.ContextMenuStrip correctLengthContextMenu;
		private System.Windows.Forms.ToolStripMenuItem correctLengthToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem correctLengthAndFixUpNeighborsToolStripMenuItem;

		private enum ErrorType { None, Warning, Error }

		private RENNOTIX.Tools.Editor.Model.Scene scene = null;
		private SequenceEntityWrapper currentSequenceEntityWrapper = null;
		private Dictionary<EntityID, ErrorType> entityIDToErrorTypeMap = new Dictionary<EntityID, ErrorType>();
		private Dictionary<EntityID, ListViewItem> entityIDToListViewItemMap = new Dictionary<EntityID, ListViewItem>();
		private Dictionary<ResourceID, Set<EntityID>> resourceIDToEntityIDMap = new Dictionary<ResourceID, Set<EntityID>>();
		private Dictionary<EntityID, Set<ResourceID>> entityIDToResourceIDMap = new Dictionary<EntityID, Set<ResourceID>>();

		private Dictionary<string, List<ErrorMessage>> pathToErrorMessageMap
			= new Dictionary<string, List<ErrorMessage>>();
		private ICollection<ErrorMessage> errorList = null;
		private ToolTip tooltip;
		private readonly ScopeFlag isUpdatingView = new ScopeFlag();
		private readonly ScopeFlag hasExternalSelectionChange = new ScopeFlag();
		private readonly IDOMService domService;
		#endregion

		#region Constructuor & Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				//Dispose own resources
				if (errorList != null)
				{
					DisposableSingleton<Apps.Editor.Model.Errors.ErrorManager>.Instance.DestroyLocalList(errorList);
					errorList = null;
				}
				SetCurrentSequenceEntityWrapper(null);
				resourceIDToEntityIDMap.Clear();
				pathToErrorMessageMap.Clear();
				mainListView.Items.Clear();
				entityIDToErrorTypeMap.Clear();
				resourceIDToEntityIDMap.Clear();
				entityIDToResourceIDMap.Clear();
				UnsubscribeFromCurrentSceneEvents();
				Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged -= this.OnExternalSelectionChange;

				domService.CurrentDocumentChanged -= this.OnCurrentDocumentChanged;
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mToolStrip = new System.Windows.Forms.ToolStrip();
			this.mainListView = new RENNOTIX.Editor.SoundServices.DoubleBufferedListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.tooltipDelayTimer = new System.Windows.Forms.Timer(this.components);
			this.correctLengthContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.correctLengthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.correctLengthAndFixUpNeighborsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.correctLengthContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// mToolStrip
			// 
			this.mToolStrip.Location = new System.Drawing.Point(0, 0);
			this.mToolStrip.Name = "mToolStrip";
			this.mToolStrip.Size = new System.Drawing.Size(313, 25);
			this.mToolStrip.TabIndex = 2;
			this.mToolStrip.Text = "toolStrip1";
			// 
			// mainListView
			// 
			this.mainListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader1});
			this.mainListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainListView.FullRowSelect = true;
			this.mainListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.mainListView.HideSelection = false;
			this.mainListView.Location = new System.Drawing.Point(0, 25);
			this.mainListView.MultiSelect = false;
			this.mainListView.Name = "mainListView";
			this.mainListView.OwnerDraw = true;
			this.mainListView.ShowGroups = false;
			this.mainListView.Size = new System.Drawing.Size(313, 312);
			this.mainListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.mainListView.TabIndex = 3;
			this.mainListView.UseCompatibleStateImageBehavior = false;
			this.mainListView.View = System.Windows.Forms.View.Details;
			this.mainListView.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.mainListView_DrawItem);
			this.mainListView.ItemMouseHover += new System.Windows.Forms.ListViewItemMouseHoverEventHandler(this.mainListView_ItemMouseHover);
			this.mainListView.SelectedIndexChanged += new System.EventHandler(this.mainListView_SelectedIndexChanged);
			this.mainListView.SizeChanged += new System.EventHandler(this.mainListView_SizeChanged);
			this.mainListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.mainListView_MouseClick);
			this.mainListView.MouseLeave += new System.EventHandler(this.mainListView_MouseLeave);
			this.mainListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mainListView_MouseMove);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Width = 309;
			// 
			// tooltipDelayTimer
			// 
			this.tooltipDelayTimer.Interval = 500;
			this.tooltipDelayTimer.Tick += new System.EventHandler(this.tooltipDelayTimer_Tick);
			// 
			// correctLengthContextMenu
			// 
			this.correctLengthContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.correctLengthToolStripMenuItem,
			this.correctLengthAndFixUpNeighborsToolStripMenuItem});
			this.correctLengthContextMenu.Name = "correctLengthContextMenu";
			this.correctLengthContextMenu.Size = new System.Drawing.Size(268, 48);
			// 
			// correctLengthToolStripMenuItem
			// 
			this.correctLengthToolStripMenuItem.Name = "correctLengthToolStripMenuItem";
			this.correctLengthToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
			this.correctLengthToolStripMenuItem.Text = "Correct lengths";
			this.correctLengthToolStripMenuItem.Click += new System.EventHandler(this.correctLengthToolStripMenuItem_Click);
			// 
			// correctLengthAndFixUpNeighborsToolStripMenuItem
			// 
			this.correctLengthAndFixUpNeighborsToolStripMenuItem.Name = "correctLengthAndFixUpNeighborsToolStripMenuItem";
			this.correctLengthAndFixUpNeighborsToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
			this.correctLengthAndFixUpNeighborsToolStripMenuItem.Text = "Correct lengths and move neighbors (all tracks)";
			this.correctLengthAndFixUpNeighborsToolStripMenuItem.Click += new System.EventHandler(this.correctLengthAndFixUpNeighborsToolStripMenuItem_Click);
			// 
			// SequenceListView
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.mainListView);
			this.Controls.Add(this.mToolStrip);
			this.Name = "SequenceListView";
			this.Size = new System.Drawing.Size(313, 337);
			this.correctLengthContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public SequenceListView()
		{
			InitializeComponent();

			mainListView.Columns[0].Width = -2;
			Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged += this.OnExternalSelectionChange;
			domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			SequenceListViewActions.Initialize(this, mToolStrip);
			errorList = DisposableSingleton<Apps.Editor.Model.Errors.ErrorManager>.Instance.CreateLocalList();
			domService.CurrentDocumentChanged += this.OnCurrentDocumentChanged;
			SubscribeToSceneEvents(domService.CurrentScene);
		}

		#endregion

		#region Private functions

		private RENNOTIX.Tools.Editor.Model.Entity SelectedEntity
		{
			get
			{
				if (mainListView.SelectedItems.Count <= 0)
					return null;
				else
					return mainListView.SelectedItems[0].Tag as RENNOTIX.Tools.Editor.Model.Entity;
			}
		}

		public void SetCurrentSequenceEntityWrapper(SequenceEntityWrapper sequenceWrapper)
		{
			if (currentSequenceEntityWrapper != null)
			{
				// Unsubscripe from the old wrapper
				currentSequenceEntityWrapper.EndedChanges -=
					SequenceWrapper_EndedChanges;
				currentSequenceEntityWrapper.NodesChanged -=
					SequenceWrapper_NodesChanged;
				currentSequenceEntityWrapper.ItemChanged -=
					SequenceWrapper_ItemChanged;
				if (currentSequenceEntityWrapper.EntityInstance != null)
					currentSequenceEntityWrapper.EntityInstance.ExtraDataChanged -=
						SequenceWrapperEntity_ExtraDataChanged;
			}

			currentSequenceEntityWrapper = sequenceWrapper;

			if (currentSequenceEntityWrapper != null)
			{
				// Subscribe to the new wrapper
				currentSequenceEntityWrapper.EndedChanges +=
					SequenceWrapper_EndedChanges;
				currentSequenceEntityWrapper.NodesChanged +=
					SequenceWrapper_NodesChanged;
				currentSequenceEntityWrapper.ItemChanged +=
					SequenceWrapper_ItemChanged;
				if (currentSequenceEntityWrapper.EntityInstance != null)
					currentSequenceEntityWrapper.EntityInstance.ExtraDataChanged +=
						SequenceWrapperEntity_ExtraDataChanged;
			}

		}

		private void SubscribeToSceneEvents(RENNOTIX.Tools.Editor.Model.Scene newScene)
		{
			using (this.isUpdatingView.Set())
			{
				UnsubscribeFromCurrentSceneEvents();
				scene = newScene;
				if (scene != null)
				{
					scene.HierarchyChanged += new RENNOTIX.Tools.Editor.Model.Scene.HierarchyChangedEventHandler(OnHierarchyChanged);
					scene.EntityRenamed += new RENNOTIX.Tools.Editor.Model.Scene.EntityRenamedEventHandler(OnEntityRenamed);
				}
				PopulateTree();
			}
		}

		private void UnsubscribeFromCurrentSceneEvents()
		{
			if (scene != null)
			{
				scene.HierarchyChanged -= new RENNOTIX.Tools.Editor.Model.Scene.HierarchyChangedEventHandler(OnHierarchyChanged);
				scene.EntityRenamed -= new RENNOTIX.Tools.Editor.Model.Scene.EntityRenamedEventHandler(OnEntityRenamed);
			}
		}

		private static bool IsSequenceOrHasSequenceAmongDescendants(RENNOTIX.Tools.Editor.Model.Entity entity)
		{
			return entity.DescendantsAndSelf.Where(EntityIsSequence).Any();
		}

		private static bool EntityIsSequence(RENNOTIX.Tools.Editor.Model.Entity e)
		{
			return e.EntityType != null && e.EntityType.TypeName.StartsWith("Runtime.Sequence2.Sequence");
		}

		/// <summary>
		///	Should only be called on an initial list view population or when programatically changing selection 
		/// </summary>
		private void EnsureSelectedItemVisibility()
		{
			var selectedItem = mainListView.SelectedItems.Count > 0 ? mainListView.SelectedItems[0] : null;
			if (selectedItem != null)
			{
				// Ensures that the selected item is visible
			   selectedItem.EnsureVisible();
			}
		}

		private void PopulateTree()
		{
			entityIDToListViewItemMap.Clear();
			mainListView.Items.Clear();
			entityIDToErrorTypeMap.Clear();
			resourceIDToEntityIDMap.Clear();
			entityIDToResourceIDMap.Clear();

			if (scene != null)
			{
				this.AddEntitiesToTree(scene.AllEntitiesRecursive);
				EnsureSelectedItemVisibility();
			}
		}

		private void AddEntitiesToTree(IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> entities)
		{
			var addedEntities = new List<RENNOTIX.Tools.Editor.Model.Entity>();
			mainListView.BeginUpdate();
			foreach (RENNOTIX.Tools.Editor.Model.Entity entity in entities)
			{
				if (EntityIsSequence(entity))
				{
					ListViewItem item = mainListView.Items.Add(entity.Name);
					item.Tag = entity;
					this.entityIDToListViewItemMap[entity.ID] = item;
					addedEntities.Add(entity);
				}
			}
			mainListView.Sort();
			mainListView.EndUpdate();

			// Create SequenceEntityWrappers after the Sort() because it deletes all resources from some resource extensions (when there are errors)
			foreach (RENNOTIX.Tools.Editor.Model.Entity entity in addedEntities)
			{
				UpdateErrorMapAndToolTipsForEntity(entity);
			}
		}

		private ErrorType SequenceEntityHasErrors(RENNOTIX.Tools.Editor.Model.Entity entity, out string errorString)
		{
			errorString = string.Empty;
			if (entity == null)
			{
				return ErrorType.None;
			}

			if (pathToErrorMessageMap.ContainsKey(entity.Path))
			{
				foreach (ErrorMessage message in pathToErrorMessageMap[entity.Path])
				{
					errorList.Remove(message);
				}
				pathToErrorMessageMap.Remove(entity.Path);
			}

			var sequenceEntity = SequenceEditorService.TryFindSequence(new[] { entity });

			if (sequenceEntity == null)
			{
				// not a sequence, stop looking for errors
				return ErrorType.None;
			}

			var sequenceWrapper = (currentSequenceEntityWrapper != null && sequenceEntity == currentSequenceEntityWrapper.EntityInstance)
				? currentSequenceEntityWrapper as SequenceEntityWrapper
				: SequenceEditorService.Instance.Bindings.CreateNodeFromEntity(sequenceEntity, null) as SequenceEntityWrapper;

			if (sequenceWrapper == null)
			{
				// couldn't create a sequence wrapper for the entity, stop looking for errors
				return ErrorType.None;
			}


			if (sequenceWrapper.HasErrors)
			{

				errorString = "Error in Sequence Wrapper: " + sequenceWrapper.Name;
				this.AddEntityErrorMessage(entity, errorString, new StringOrigin(entity.Path), Severity.Error);
				if (sequenceWrapper != currentSequenceEntityWrapper)
				{
					sequenceWrapper.Dispose();
				}
				return ErrorType.Error;
			}

			var sb = new StringBuilder();
			var type = ErrorType.None;
			foreach (var node in sequenceWrapper.GetSubNodesRecursive())
			{
				var track = node as EntityWrapper;
				string nodeErrorString;
				if (track != null && track.HasErrors)
				{
					nodeErrorString = string.Format("Error in Entity Wrapper: {0}\n", track.Name);
					this.AddEntityErrorMessage(entity, nodeErrorString, new StringOrigin(entity.Path), Severity.Error);
					sb.Append(nodeErrorString);
					type = ErrorType.Error;
				}
				else
				{
					var trackBase = node as TrackBase;
					if (trackBase != null)
					{
						if (trackBase.HasErrors)
						{
							nodeErrorString = string.Format("Error in Track: {0}\n", trackBase.Name);
							this.AddEntityErrorMessage(entity, nodeErrorString, new StringOrigin(entity.Path), Severity.Error);
							sb.Append(nodeErrorString);
							type = ErrorType.Error;
						}
						else // Only check for warnings on tracks that have no errors
						{
							foreach (ITrackItem item in trackBase.Items)
							{
								if (item.HasErrors)
								{
									var resItem = item as Editor.View.SequenceEditor.Items.ResourceWithLengthItemBase;
									if (resItem != null)
									{
										var resourceHelper = ResourceHelperManager.Instance.GetResourceInfo(resItem.Resource);
										resourceHelper.DataChanged -= Resource_DataChanged;
										resourceHelper.DataChanged += Resource_DataChanged;
										if (!resourceIDToEntityIDMap.ContainsKey(resourceHelper.Resource))
										{
											resourceIDToEntityIDMap[resourceHelper.Resource] = new Set<EntityID>();
										}
										if (!resourceIDToEntityIDMap[resourceHelper.Resource].Contains(entity.ID))
										{
											resourceIDToEntityIDMap[resourceHelper.Resource].Add(entity.ID);
										}
										if (!entityIDToResourceIDMap.ContainsKey(entity.ID))
										{
											entityIDToResourceIDMap[entity.ID] = new Set<ResourceID>();
										}
										if (!entityIDToResourceIDMap[entity.ID].Contains(resourceHelper.Resource))
										{
											entityIDToResourceIDMap[entity.ID].Add(resourceHelper.Resource);
										}
									}
									foreach (ErrorMessage errorMessage in item.ErrorMessages)
									{
										this.AddEntityErrorMessage(entity, errorMessage.Description, errorMessage.Subject, Severity.Error);
										if (type != ErrorType.Error)
										{
											type = errorMessage.Severity == default(Severity) ? ErrorType.Error : ErrorType.Warning;
										}
										sb.AppendFormat("{0}\n", errorMessage.ToString());
									}
								}
							}
						}
					}
				}
			}

			errorString += sb.ToString();
			errorString = errorString.Trim();

			if (sequenceWrapper != currentSequenceEntityWrapper)
			{
				sequenceWrapper.Dispose();
				sequenceWrapper = null;
			}

			return type;
		}

		private void UpdateErrorMapAndToolTipsForEntity(RENNOTIX.Tools.Editor.Model.Entity entity)
		{
			string toolTipString;
			entityIDToErrorTypeMap[entity.ID] = SequenceEntityHasErrors(entity, out toolTipString);

			if (this.entityIDToListViewItemMap.ContainsKey(entity.ID))
			{
				if (entityIDToErrorTypeMap[entity.ID] != ErrorType.None)
				{
					this.entityIDToListViewItemMap[entity.ID].ToolTipText = toolTipString;
				}
				else
				{
					this.entityIDToListViewItemMap[entity.ID].ToolTipText = null;
				}
			}
		}

		private void AddEntityErrorMessage(RENNOTIX.Tools.Editor.Model.Entity entity, string description, IErrorMessageOrigin subject, Severity severity)
		{
			var message = new ErrorMessage(description, subject, severity);
			message.EntityPaths.Add(entity.Path);
			errorList.Add(message);
			if (!pathToErrorMessageMap.ContainsKey(entity.Path))
			{
				pathToErrorMessageMap[entity.Path] = new List<ErrorMessage>();
			}
			pathToErrorMessageMap[entity.Path].Add(message);
		}

		#endregion

		#region Callback functions

		private void OnCurrentDocumentChanged(IEntityDocument newCurrentDocument)
		{
			errorList.Clear();
			this.SubscribeToSceneEvents(newCurrentDocument != null ? newCurrentDocument.SceneEntity : null);
		}

		private void OnHierarchyChanged(RENNOTIX.Tools.EntityModel.EntitySceneData.HierarchyChangeType changeType, RENNOTIX.Tools.Editor.Model.Entity oldParent, RENNOTIX.Tools.Editor.Model.Entity newParent, IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> entities)
		{
			using (this.isUpdatingView.Set())
			{
				switch (changeType)
				{
					case EntitySceneData.HierarchyChangeType.Remove:
						OnEntitiesRemoved(entities);
						break;
					case EntitySceneData.HierarchyChangeType.Add:
						foreach (var entity in entities)
						{
							this.AddEntitiesToTree(entity.DescendantsAndSelf);
						}
						break;
				}
			}
		}

		private void OnEntitiesRemoved(IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> removedEntities)
		{
			// When sequences are removed rebuild the tree from the scene
			if (removedEntities.Any(IsSequenceOrHasSequenceAmongDescendants))
			{
				PopulateTree();
			}
		}

		private void OnEntityRenamed(RENNOTIX.Tools.Editor.Model.Entity entity, string name, string oldName)
		{
			using (this.isUpdatingView.Set())
			{
				if (EntityIsSequence(entity))
				{
					PopulateTree();
				}
			}
		}

		private void mainListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// We need to guard against feedback loop that occurs when someone else programatically changes selection
			if (this.hasExternalSelectionChange)
				return;

			var selectedEntities = SelectedEntity != null ? new[] { SelectedEntity } : new RENNOTIX.Tools.Editor.Model.Entity[0];
			CoreEntityCommands.SelectEntities(selectedEntities);
		}

		private void mainListView_SizeChanged(object sender, EventArgs e)
		{
			this.mainListView.Columns[0].Width = this.mainListView.ClientSize.Width - 6;
		}

		private void mainListView_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
			var entity = e.Item.Tag as RENNOTIX.Tools.Editor.Model.Entity;
			if (entity != null && entityIDToErrorTypeMap.ContainsKey(entity.ID))
			{
				var rect = e.Item.Bounds;
				switch (entityIDToErrorTypeMap[entity.ID])
				{
					case ErrorType.Warning:
						var yellowBrush = new LinearGradientBrush(rect, Color.FromArgb(220, 220, 00), Color.FromArgb(100, 100, 00), LinearGradientMode.Vertical);
						var lightYellowBrush = new LinearGradientBrush(rect, TelmeVex.NxColors.ColorLerp(Color.FromArgb(220, 220, 00), mainListView.BackColor, 0.5f), TelmeVex.NxColors.ColorLerp(Color.FromArgb(100, 100, 00), mainListView.BackColor, 0.5f), LinearGradientMode.Vertical);
						e.Graphics.FillRectangle(e.Item.Selected ? yellowBrush : lightYellowBrush, rect);
						e.Item.ForeColor = mainListView.ForeColor;
						break;
					case ErrorType.Error:
						var redBrush = new LinearGradientBrush(rect, Color.Red, Color.DarkRed, LinearGradientMode.Vertical);
						var lightRedBrush = new LinearGradientBrush(rect, TelmeVex.NxColors.ColorLerp(Color.Red, mainListView.BackColor, 0.5f), TelmeVex.NxColors.ColorLerp(Color.DarkRed, mainListView.BackColor, 0.5f), LinearGradientMode.Vertical);
						e.Graphics.FillRectangle(e.Item.Selected ? redBrush : lightRedBrush, rect);
						e.Item.ForeColor = mainListView.ForeColor;
						break;
					case ErrorType.None:
						e.Item.BackColor = e.Item.Selected ? SystemColors.Highlight : mainListView.BackColor;
						e.DrawBackground();
						e.Item.ForeColor = e.Item.Selected ? SystemColors.HighlightText : mainListView.ForeColor;
						break;
				}
			}
			else
			{
				e.Item.BackColor = e.Item.Selected ? SystemColors.Highlight : mainListView.BackColor;
				e.Item.ForeColor = e.Item.Selected ? SystemColors.HighlightText : mainListView.ForeColor;
				e.DrawBackground();
			}

			if (e.Item.Selected)
			{
				if (!e.Item.Font.Bold)
					e.Item.Font = new Font(e.Item.Font, FontStyle.Bold);
			}
			else
			{
				if (e.Item.Font.Bold)
					e.Item.Font = new Font(e.Item.Font, FontStyle.Regular);
			}
			e.DrawText();
			e.DrawFocusRectangle();
		}

		private void mainListView_ItemMouseHover(object sender, ListViewItemMouseHoverEventArgs e)
		{
			var lv = sender as ListView;

			// Close any tooltip currently displayed
			if (tooltip != null)
			{
				tooltip.Hide(lv);
				tooltip = null;
			}

			if (e.Item.ToolTipText != null && !EnumerableUtil.IsEmpty(e.Item.ToolTipText))
			{
				tooltip = new ToolTip();
				tooltip.Tag = e.Item;
				tooltipDelayTimer.Stop();
				tooltipDelayTimer.Start();
			}
		}

		private void mainListView_MouseMove(object sender, MouseEventArgs e)
		{
			if (tooltip != null)
			{
				// If the pointer is no longer over the same item as the tooltip,
				// hide it.
				ListView lv = sender as ListView;
				ListViewItem tooltipItem = tooltip.Tag as ListViewItem;
				if (lv.GetItemAt(e.X, e.Y) != tooltipItem)
				{
					tooltipDelayTimer.Stop();
					tooltip.Hide(lv);
					tooltip = null;
				}
			}
		}

		private void mainListView_MouseLeave(object sender, EventArgs e)
		{
			if (tooltip != null)
			{
				// Mouse has left the list view; hide the current tooltip
				tooltipDelayTimer.Stop();
				tooltip.Hide(sender as ListView);
				tooltip = null;
			}

		}

		private void mainListView_MouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				var lv = sender as ListView;
				if (lv != null)
				{
					if (lv.SelectedItems.Count == 1)
					{
						var entity = lv.SelectedItems[0].Tag as RENNOTIX.Tools.Editor.Model.Entity;
						bool enable = entity != null && entityIDToErrorTypeMap[entity.ID] == ErrorType.Warning;
						foreach (ToolStripMenuItem item in correctLengthContextMenu.Items)
						{
							item.Enabled = enable;
						}
						correctLengthContextMenu.Show(lv, e.Location);
					}
				}
			}
		}

		private void correctLengthToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (currentSequenceEntityWrapper == null || currentSequenceEntityWrapper.HasErrors)
				return;
			currentSequenceEntityWrapper.CorrectLengths(SequenceEntityWrapper.CorrectLengthsOptions.None);
		}

		private void correctLengthAndFixUpNeighborsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (currentSequenceEntityWrapper == null || currentSequenceEntityWrapper.HasErrors)
				return;
			currentSequenceEntityWrapper.CorrectLengths(SequenceEntityWrapper.CorrectLengthsOptions.AlsoMoveNeighbours);
		}

		private void tooltipDelayTimer_Tick(object sender, EventArgs e)
		{
			tooltipDelayTimer.Stop();

			if (tooltip != null)
			{
				Point toolTipLocation = mainListView.PointToClient(Cursor.Position);
				toolTipLocation.Offset(20, 20);
				ListViewItem item = tooltip.Tag as ListViewItem;
				if (item != null && item.ToolTipText != null && !EnumerableUtil.IsEmpty(item.ToolTipText))
				{
					if (item.ToolTipText.Length > 200)
					{
						Regex breakupLongString = new Regex("(.{200}\\s)");
						tooltip.Show(breakupLongString.Replace(item.ToolTipText, "$1\n"), mainListView, toolTipLocation);
					}
					else
					{
						tooltip.Show(item.ToolTipText, mainListView, toolTipLocation);
					}
				}
			}

		}
		#endregion

		private void OnExternalSelectionChange(IEnumerable<Type> changedselectiontypes)
		{
			// We are only intrested in entities
			if (changedselectiontypes.Contains(typeof(RENNOTIX.Tools.Editor.Model.Entity)) == false)
				return;

			// Guard against feedback loop caused by programatically setting the selction
			using (this.hasExternalSelectionChange.Set())
			{
				var selection = Singleton<SelectionManager>.Instance.GetMainSelection<RENNOTIX.Tools.Editor.Model.Entity>();
				var selectedSequence = SequenceEditorService.TryFindSequence(selection);
				if (this.SelectedEntity != selectedSequence)
				{
					this.mainListView.SetSelectedItem(selectedSequence);
				}
			}
		}

		private void SequenceWrapper_ItemChanged(ISequence sequence, ITrackItem item)
		{
			UpdateErrorMapAndToolTipsForEntity(currentSequenceEntityWrapper.EntityInstance);
			mainListView.Refresh();
		}

		private void SequenceWrapper_NodesChanged(object sender, EventArgs e)
		{
			UpdateErrorMapAndToolTipsForEntity(currentSequenceEntityWrapper.EntityInstance);
			mainListView.Refresh();
		}

		private void SequenceWrapper_EndedChanges()
		{
			UpdateErrorMapAndToolTipsForEntity(currentSequenceEntityWrapper.EntityInstance);
			mainListView.Refresh();
		}

		private void SequenceWrapperEntity_ExtraDataChanged(Tools.Editor.Model.Entity entity, string extraDataKey)
		{
			UpdateErrorMapAndToolTipsForEntity(currentSequenceEntityWrapper.EntityInstance);
			mainListView.Refresh();
		}

		private void Resource_DataChanged(ResourceID resID)
		{
			var refresh = false;
			var resourceHelper = ResourceHelperManager.Instance.GetResourceInfo(resID);
			resourceHelper.DataChanged -= Resource_DataChanged;

			if (resourceIDToEntityIDMap.ContainsKey(resID))
			{
				var entityIDs = resourceIDToEntityIDMap[resID];
				resourceIDToEntityIDMap.Remove(resID);
				foreach (EntityID entityID in entityIDs)
				{
					if (entityIDToResourceIDMap.ContainsKey(entityID))
					{
						entityIDToResourceIDMap[entityID].Remove(resID);
						if (entityIDToResourceIDMap[entityID].IsEmpty)
						{
							entityIDToResourceIDMap.Remove(entityID);
							if (scene != null)
							{
								var entity = scene.FindEntity(entityID);
								if (entity != null)
								{
									var oldType = entityIDToErrorTypeMap[entityID];
									UpdateErrorMapAndToolTipsForEntity(entity);
									if (entityIDToErrorTypeMap[entityID] != oldType)
									{
										refresh = true;
									}
								}
							}
						}
					}
				}
			}

			if (refresh)
				mainListView.Refresh();
		}

	}
}
