/*
 * Builds the runtime resource view's toolbar and context-menu action groups and binds them to
 * handlers. The handlers copy grid contents, reference trees, streamability diagnostics and budget
 * totals to the clipboard, open the build-selection and snapshot-save dialogs, and select
 * resources in the profiler. A subscription to the resource actions service's selection event
 * keeps two conditions current, and those conditions enable the derived-resource and any-resource
 * actions. Every handler reads the service field without a null check, and Dispose clears that
 * field after it unsubscribes and removes the navigation action it added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Web;

using RENNOTIX.Apps.Editor.View.ResourceProfiler.CellViewerManagers;
using RENNOTIX.Apps.Editor.View.ResourceProfiler.Properties;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.BudgetIcons;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using ResourceReference = RENNOTIX.Base.Model.EngineResourceGraph.ResourceReference;
using RENNOTIX.ToolsBase.Model.PluginServices;

using Xceed.Grid;

using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// User interface actions of the runtime resource view.
	/// </summary>
	sealed partial class RuntimeResourceViewActions : RENNOTIX.Tools.G2Utility.DisposableUtil.StrictDisposable
	{
		/// <summary>
		/// The select contents action name.
		/// </summary>
		public const string SELECT_CONTENTS_ACTION_NAME = "RuntimeResourceView.SelectContents";

		/// <summary>
		/// The toggle packing action name.
		/// </summary>
		public const string TOGGLE_PACKING_ACTION_NAME = "RuntimeResourceView.TogglePacking";

		/// <summary>
		/// The save live data action name.
		/// </summary>
		public const string SAVE_LIVE_DATA_ACTION_NAME = "RuntimeResourceView.SaveLiveData";

		/// <summary>
		/// The toggle small files filter action name.
		/// </summary>
		public const string TOGGLE_SMALL_FILES_FILTER_ACTION_NAME = "RuntimeResourceView.ToggleSmallFilesFilter";

		/// <summary>
		/// The toggle unassigned files filter action name.
		/// </summary>
		public const string TOGGLE_UNASSIGNED_FILES_FILTER_ACTION_NAME = "RuntimeResourceView.ToggleUnassignedFilesFilter";

		/// <summary>
		/// The copy derived resource reference graph action name.
		/// </summary>
		public const string COPY_DERIVED_RESOURCE_REFERENCE_GRAPH_ACTION_NAME = "RuntimeResourceView.CopyDerivedResourceReferenceGraph";

		/// <summary>
		/// The toggle other streaming state users filter action name.
		/// </summary>
		public const string TOGGLE_OTHER_STREAMING_STATE_USERS_FILTER_ACTION_NAME = "RuntimeResourceView.ToggleOtherStreamingStateUsersFilter";

		/// <summary>
		/// The toggle module only files filter action name.
		/// </summary>
		public const string TOGGLE_MODULE_ONLY_FILES_FILTER_ACTION_NAME = "RuntimeResourceView.ToggleModuleOnlyFilesFilter";

		/// <summary>
		/// The toggle global files filter action name.
		/// </summary>
		public const string TOGGLE_GLOBAL_FILES_FILTER_ACTION_NAME = "RuntimeResourceView.ToggleGlobalFilesFilter";

		/// <summary>
		/// The toggle loaded files filter action name.
		/// </summary>
		public const string TOGGLE_LOADED_FILES_FILTER_ACTION_NAME = "RuntimeResourceView.ToggleLoadedFilesFilter";

		readonly RuntimeResourceView view;
		/// <summary>
		/// Not readonly because Dispose sets it to null; the handlers below dereference it
		/// directly.
		/// </summary>
		RuntimeResourceService service;
		readonly IResourceActionsService resourceActionsService;
		/// <summary>
		/// True while at least one selected resource is derived; it enables the reference-tree and
		/// streamability copy actions.
		/// </summary>
		readonly SimpleCondition derivedResourceSelected = new SimpleCondition(null);
		/// <summary>
		/// True while any resource is selected; it enables the select-in-profiler navigation
		/// action.
		/// </summary>
		readonly SimpleCondition resourceSelected = new SimpleCondition(null);
		readonly ActionGroup contextMenuGroup = new ActionGroup("RuntimeResourceView.ContextMenu");
		readonly ActionGroup toolBarGroup = new ActionGroup("RuntimeResourceView.ToolBar");
		/// <summary>
		/// Kept as a field so Dispose can remove this exact instance from the service-owned
		/// navigation group.
		/// </summary>
		readonly DelegateAction selectInResourceProfilerAction;

		/// <summary>
		/// Creates userinterface actions.
		/// </summary>
		public RuntimeResourceViewActions(RuntimeResourceView view, RuntimeResourceService service)
		{
			this.service = service;
			this.view = view;

			// Extract from the resource actions service.

			resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();
			// The service's event now holds a delegate to this object until Dispose removes it.
			resourceActionsService.SelectedResourcesChanged += resourceActionsService_SelectedResourcesChanged;

			// Tree view actions.

			ActionGroup treeView = new ActionGroup(null, "Tree View");
			treeView.IsSubMenu = true;
			// The submenu reuses the view's own tree actions rather than defining new ones.
			treeView.AddAction(view.RootGridTreeActions);

			// Actions that operate on the detail grid.

			ActionGroup detailGrid = new ActionGroup(null);
			detailGrid.IsSeparated = true;

			// These three grid copies are enabled by the view's GridsSelected condition, and each
			// handler also returns early when no current grid exists.
			detailGrid.AddAction(new DelegateAction(null, "Copy contents of current grid as XML", view.GridsSelected, this.OnCopyCurrentGridContentsAsXML) { Image = Resources.Action_Copy });
			detailGrid.AddAction(new DelegateAction(null, "Copy current selection as tab-separated text", view.GridsSelected, this.OnCopyCurrentSelectionAsTabSeparated) { Image = Resources.Action_Copy });
			detailGrid.AddAction(new DelegateAction(null, "Copy memory stats of current selection as tab-separated text", view.GridsSelected, this.OnCopyMemoryOfCurrentSelectionAsTabSeparated) { Image = Resources.Action_Copy });
			// Always enabled because it reads the diff manager's totals, not a grid.
			detailGrid.AddAction(new DelegateAction(null, "Copy totals as XML", Condition.True, this.OnCopyTotalsAsXML) { Image = Resources.Action_Copy });

			// Enabled only through derivedResourceSelected; both handlers skip non-derived ids and
			// report them as missing.
			detailGrid.AddAction(new DelegateAction(null, "Copy Reference Tree", derivedResourceSelected, this.OnCopyDerivedResourceReferenceGraph));
			detailGrid.AddAction(new DelegateAction(null, "Copy Streamability Diagnostics", derivedResourceSelected, this.OnCopyStreamabilityDiagnostics));

			// Actions that operate on the resource profiler, and probably should not be visible if it is not available.

			ActionGroup resourceProfiler = new ActionGroup(null);
			resourceProfiler.IsSeparated = true;

			resourceProfiler.AddAction(new DelegateAction(SELECT_CONTENTS_ACTION_NAME, "Select contents", Condition.True, this.OnSelectContents) { UsingEllipses = true, Description = "Select data sources to display in the resource profiler.", Image = Resources.Action_OpenGraph });
			// No handler delegate is given here; the checked state mirrors the live manager's
			// Packing condition.
			resourceProfiler.AddAction(new DelegateAction(TOGGLE_PACKING_ACTION_NAME, "Toggle profiling live scene", Condition.True) { Description = "Toggle packing of runtime resources in the live scene.", Image = Resources.Action_StartProfiling, IsCheckable = true, CheckedCondition = service.LiveManager.Packing });
			resourceProfiler.AddAction(new DelegateAction(SAVE_LIVE_DATA_ACTION_NAME, "Save snapshot of live data", Condition.True, this.OnSaveLiveData) { Description = "Save snapshot of live scene results.", Image = Resources.Action_SaveSnapshot });

			// View actions.

			ActionGroup filters = new ActionGroup(null);
			filters.IsSeparated = true;

			// The threshold text is built by formatting a 512-unit StorageSize in kilobytes, so
			// the description follows StorageSize's formatting.
			filters.AddAction(new DelegateAction(TOGGLE_SMALL_FILES_FILTER_ACTION_NAME, "Toggle small files filter", Condition.True) { Description = string.Concat("Toggle filtering small files (< ", new StorageSize(512).ToString(2, StorageUnit.KB, true), ")."), Image = Resources.Action_FilterSmallFiles, IsCheckable = true, CheckedCondition = view.FilterSmallFiles });
			filters.AddAction(new DelegateAction(TOGGLE_UNASSIGNED_FILES_FILTER_ACTION_NAME, "Toggle unassigned files filter", Condition.True) { Description = "Toggle filtering of files that are not assigned to any memory pool.", Image = Resources.Action_FilterUnassignedFiles, IsCheckable = true, CheckedCondition = view.FilterUnassignedFiles });
			filters.AddAction(new DelegateAction(TOGGLE_OTHER_STREAMING_STATE_USERS_FILTER_ACTION_NAME, "Toggle other streaming state users filter", Condition.True) { Description = "Toggle filtering of users in other streaming states.", Image = Resources.Action_FilterOtherStreamingStateUsers, IsCheckable = true, CheckedCondition = view.FilterOtherStreamingStateUsers });
			filters.AddAction(new DelegateAction(TOGGLE_MODULE_ONLY_FILES_FILTER_ACTION_NAME, "Toggle module-only files filter", Condition.True) { Description = "Toggle filtering of resources only used by code.", Image = Resources.Action_FilterModuleOnlyFiles, IsCheckable = true, CheckedCondition = view.FilterModuleOnlyFiles });
			filters.AddAction(new DelegateAction(TOGGLE_GLOBAL_FILES_FILTER_ACTION_NAME, "Toggle global files filter", Condition.True) { Description = "Toggle filtering of resources that are scene-independent, i.e. always loaded.", Image = Resources.Action_FilterGlobalFiles, IsCheckable = true, CheckedCondition = view.FilterGlobalFiles });
			filters.AddAction(new DelegateAction(TOGGLE_LOADED_FILES_FILTER_ACTION_NAME, "Toggle loaded files filter", Condition.True) { Description = "Toggle filtering of successfully packed resources.", Image = Resources.Action_FilterLoadedFiles, IsCheckable = true, CheckedCondition = view.FilterLoadedFiles });

			// View actions.

			ActionGroup viewActions = new ActionGroup(null);
			viewActions.IsSeparated = true;

			viewActions.AddAction(new DelegateAction(null, "Reset column order", Condition.True, this.OnResetColumnOrder) { Image = Resources.Action_ResetColumnOrder });

			// Resource actions.

			Bitmap selectInResourceProfilerImage = Resources.Action_SelectInResourceProfiler;
			selectInResourceProfilerImage.MakeTransparent(Color.Magenta);
			// HideWhenDisabled removes it from the shared navigation menu while resourceSelected
			// is false.
			selectInResourceProfilerAction = new DelegateAction("RuntimeResourceView.SelectInResourceProfiler", "Select in Resource Profiler", resourceSelected, this.OnSelectInResourceProfiler) { HideWhenDisabled = true };
			// Added to a group owned by the shared service, so it must be removed in Dispose.
			resourceActionsService.NavigationResourceActions.AddAction(selectInResourceProfilerAction);

			ActionGroup resourceActions = new ActionGroup(null);
			resourceActions.IsSeparated = true;
			// Wraps the service's shared resource actions in a separated group at the end of the
			// context menu.
			resourceActions.AddAction(resourceActionsService.ResourceActions);

			// Setup the toolbar and context menu group.  Note that there cannot be redundant separators in either.

			toolBarGroup.AddAction(resourceProfiler);
			toolBarGroup.AddAction(filters);
			toolBarGroup.AddAction(viewActions);

			contextMenuGroup.AddAction(treeView);
			contextMenuGroup.AddAction(resourceProfiler);
			contextMenuGroup.AddAction(filters);
			contextMenuGroup.AddAction(detailGrid);
			contextMenuGroup.AddAction(resourceActions);
		}

		/// <summary>
		/// Gets the context menu.
		/// </summary>
		public ActionGroup ContextMenuGroup
		{
			get
			{
				return contextMenuGroup;
			}
		}

		/// <summary>
		/// Gets the toolbar.
		/// </summary>
		public ActionGroup ToolBarGroup
		{
			get
			{
				return toolBarGroup;
			}
		}

		/// <summary>
		/// Disposes user interface actions.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only managed cleanup is done, and only when called with disposing true.
			if (disposing)
			{
				resourceActionsService.SelectedResourcesChanged -= resourceActionsService_SelectedResourcesChanged;
				resourceActionsService.NavigationResourceActions.RemoveAction(selectInResourceProfilerAction);

				service = null; // Better not reference this after the strategy has been disposed.
			}
		}

		void resourceActionsService_SelectedResourcesChanged()
		{
			// Both flags are recomputed from the full selection on every change; selecting one
			// source and one derived id sets both to true.
			this.derivedResourceSelected.Value = resourceActionsService.SelectedResources.Any(id => id.IsDerived);
			this.resourceSelected.Value = resourceActionsService.SelectedResources.Any();
		}

		void OnResetColumnOrder(Action a)
		{
			view.ResetColumnOrder();
		}

		void OnCopyStreamabilityDiagnostics(Action a)
		{
			// Holds the selected ids for which contents were found in at least one data version;
			// the missing-resource report is derived from it.
			Set<ResourceID> goodIDs = new Set<ResourceID>();
			StringBuilder buf = new StringBuilder();
			buf.AppendLine("Streamability diagnostics:");
			this.AppendVersionHeader(buf);
			buf.AppendLine();

			// Emits one section per DataVersion enum value, with each selected derived resource
			// printed under every version where it has contents.
			foreach (DataVersion version in Enum.GetValues(typeof(DataVersion)))
			{
				buf.AppendFormat("{0} version:", version);
				buf.AppendLine();

				foreach (ResourceID id in resourceActionsService.SelectedResources)
				{
					if (id.IsDerived)
					{
						// An id without a platform extension is looked up under the view's current
						// target platform filter instead.
						var searchID = !string.IsNullOrEmpty(id.PlatformFromExtension) ? id : id.ReplacePlatform(view.TargetPlatformFilter.Name);
						// The list indexer may return null for an unknown id, which the following
						// check handles.
						DiffRuntimeResourceNode resource = (DiffRuntimeResourceNode)this.service.DiffManager.List[searchID];

						if (resource != null)
						{
							// A resource can exist in the diff but lack contents for one version,
							// in which case it is skipped for that version only.
							IRuntimeResourceNode contents = (IRuntimeResourceNode)resource.GetVersionContents(version);

							if (contents != null)
							{
								buf.AppendFormat("{0}:\n", RuntimeResourceGraphNodeCellViewerManager.ToFriendlyString(id));
								StreamabilityDiagnostics.PrintStreamabilityDiagnostics(contents, service.FormatNodeID, service.FormatStreamingStateID, service.GetStreamingStateTrackerNode, int.MaxValue, buf);
								// The original selected id is recorded, not searchID, so the later
								// subtraction matches the selection exactly.
								goodIDs.Add(id);
							}
						}
					}
				}

				buf.AppendLine();
			}

			// The clipboard is filled before any warning, so partial results are still copied.
			ClipboardUtil.SafeSetText(view, buf.ToString());

			// Report missing resources.

			{
				// Selected minus found: this includes every non-derived id, since those are never
				// looked up.
				Set<ResourceID> missingIDs = new Set<ResourceID>(resourceActionsService.SelectedResources);
				missingIDs.RemoveRange(goodIDs);
				if (missingIDs.Count > 0)
				{
					Dialog.ShowWarning("Unable to find information on the following resources.\nIs the resource profiler enabled?\n\n" + StringUtil.Join("\n", missingIDs));
				}
			}
		}

		void OnCopyDerivedResourceReferenceGraph(Action a)
		{
			Set<ResourceID> goodIDs = new Set<ResourceID>();
			StringBuilder buf = new StringBuilder();
			buf.AppendLine("Resource reference tree. Child nodes use parent nodes.");
			buf.AppendLine("Each node is expanded only once, '...' indicates that node has children, but is already expanded above.");
			this.AppendVersionHeader(buf);
			buf.AppendLine();

			foreach (DataVersion version in Enum.GetValues(typeof(DataVersion)))
			{
				// Reset per version so each version's tree is expanded independently, but shared
				// across the selected resources within a version, so a node already expanded under
				// an earlier selection prints as '...'.
				HashSet<ResourceID> visitedNodes = new HashSet<ResourceID>();
				buf.AppendFormat("{0} version:", version);
				buf.AppendLine();

				foreach (ResourceID id in resourceActionsService.SelectedResources)
				{
					if (id.IsDerived)
					{
						var searchID = !string.IsNullOrEmpty(id.PlatformFromExtension) ? id : id.ReplacePlatform(view.TargetPlatformFilter.Name);
						DiffRuntimeResourceNode resource = (DiffRuntimeResourceNode)this.service.DiffManager.List[searchID];

						if (resource != null)
						{
							IRuntimeResourceNode contents = (IRuntimeResourceNode)resource.GetVersionContents(version);

							if (contents != null)
							{
								// Starts at the resource itself with an empty indent; its users
								// form the branches.
								this.AppendDerivedResourceReferenceGraph(buf, contents, visitedNodes, "");
								goodIDs.Add(id);
							}
						}
					}
				}

				buf.AppendLine();
			}

			ClipboardUtil.SafeSetText(view, buf.ToString());

			// Report missing resources.

			{
				Set<ResourceID> missingIDs = new Set<ResourceID>(resourceActionsService.SelectedResources);
				missingIDs.RemoveRange(goodIDs);
				if (missingIDs.Count > 0)
				{
					Dialog.ShowWarning("Unable to find information on the following resources.\nIs the resource profiler enabled?\n\n" + StringUtil.Join("\n", missingIDs));
				}
			}
		}

		void AppendDerivedResourceReferenceGraph(StringBuilder buf, IRuntimeResourceGraphNode node, ICollection<ResourceID> visitedNodes, string indent)
		{
			// The caller has already written the indent and " +- " branch, so the node text
			// completes that line.
			buf.AppendLine(RuntimeResourceGraphNodeCellViewerManager.ToString(node));

			// Nodes that are not runtime resource nodes are printed as leaves with no expansion.
			IRuntimeResourceNode contents = node as IRuntimeResourceNode;

			if (contents != null)
			{
				// The visited check stops both repeated expansion and infinite recursion on cycles
				// among users.
				if (!visitedNodes.Contains(contents.ID))
				{
					visitedNodes.Add(contents.ID);

					var users = new List<ResourceReference>(contents.Users);
					// Sorted by source so output order does not depend on the order of the Users
					// collection.
					users.Sort(new ResourceReferenceSourceComparer());

					for (int i = 0; i < users.Count; ++i)
					{
						buf.Append(indent);
						buf.Append(" +- ");

						string newIndent = indent;

						// Non-last children get a " |  " continuation so the vertical bar runs
						// down to the next sibling; the last child gets spaces. For users A and B,
						// A's subtree is indented with " |  " and B's with "    ".
						if (i < (users.Count - 1))
						{
							newIndent += " |  ";
						}
						else
						{
							newIndent += "    ";
						}

						this.AppendDerivedResourceReferenceGraph(buf, users[i].Source, visitedNodes, newIndent);
					}
				}
				else
				{
					// An already-expanded node prints "..." only when it actually has users, so
					// leaf repeats print just their name.
					if (contents.Users.Count > 0)
					{
						buf.Append(indent);
						buf.AppendLine(" ...");
					}
				}
			}
		}

		/// <summary>
		/// Orders references by their Source node using the same comparer as the cell viewer
		/// manager.
		/// </summary>
		class ResourceReferenceSourceComparer : IComparer<ResourceReference>
		{
			public int Compare(ResourceReference x, ResourceReference y)
			{
				return RuntimeResourceGraphNodeCellViewerManager.Comparer.Compare(x.Source, y.Source);
			}
		}

		void OnSelectContents(Action a)
		{
			BuildSelectDialog dialog = new BuildSelectDialog();
			// The dialog is a WPF window, so its owner is set through the interop helper to the
			// WinForms top-level handle.
			System.Windows.Interop.WindowInteropHelper windowHelper = new System.Windows.Interop.WindowInteropHelper(dialog);
			windowHelper.Owner = view.TopLevelControl.Handle;
			dialog.BuildList = this.service.BuildList;
			try
			{
				dialog.OldSnapshotSelection = this.view.OldSnapshotSelection;
				dialog.NewSnapshotSelection = this.view.NewSnapshotSelection;
				// ShowDialog returns a nullable bool; comparing with true treats both false and
				// null as cancelled.
				if (dialog.ShowDialog() == true)
				{
					IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();

					using (ProgressLogWindow.ShowIfHidden(panelService.MainForm))
					{
						// Builds load while the progress log window is shown; the using block
						// disposes what ShowIfHidden returns once loading finishes.
						view.LoadBuilds(dialog.OldSnapshotSelection, dialog.NewSnapshotSelection);
					}
				}
			}
			finally
			{
				// The build list is detached in finally, so it is cleared on cancel, success or
				// exception.
				dialog.BuildList = null;
			}
		}

		void OnSaveLiveData(Action a)
		{
			// The live data is serialized before the dialog opens, so the saved snapshot reflects
			// the moment the action was invoked, not when the user confirms.
			var converter = new LiveResourceGraphSerializer(this.service.LiveManager.List, this.service.LiveManager.Budget.Root);
			ResourceGraphDocument document = converter.CreateDocument();

			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.AddExtension = true;
				dialog.CheckPathExists = true;
				dialog.SupportMultiDottedExtensions = true;
				dialog.Filter = "Resource graph (*.info)|*.info|Compressed resource graph (*.info.gz)|*.info.gz";
				// FilterIndex is 1-based, so 2 preselects the compressed .info.gz filter.
				dialog.FilterIndex = 2;
				dialog.Title = "Save live scene resource profiling information...";
				string sceneName = "Unsaved scene";
				var editorService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
				var currentSceneID = editorService.CurrentSceneResourceID;
				if (!currentSceneID.IsNullOrEmpty())
				{
					// Falls back to the resource's display name without extension when no scene
					// name can be derived from the id.
					sceneName = SceneName.GetSceneNameFromResourceID(currentSceneID) ?? Path.GetFileNameWithoutExtension(currentSceneID.DisplayName);
				}
				DateTime now = DateTime.Now;
				// The default name is the scene name followed by a four-digit year, two-digit
				// month and day, then hours, minutes and seconds with no separators.
				dialog.FileName = string.Format("{0} {1:D4}-{2:D2}-{3:D2} {4:D2}{5:D2}{6:D2}", sceneName, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
				if (dialog.ShowDialog(view) != DialogResult.OK)
				{
					// Cancelling returns without writing anything.
					return;
				}

				try
				{
					// Only access and I/O failures are caught and shown; any other exception
					// propagates to the caller.
					ResourceInfoMap.Save(document, dialog.FileName);
				}
				catch (UnauthorizedAccessException ex)
				{
					Dialog.ShowError(view.FindForm(), string.Format("Cannot save document:\n{0}", ex));
				}
				catch (IOException ex)
				{
					Dialog.ShowError(view.FindForm(), string.Format("Cannot save document:\n{0}", ex));
				}
			}
		}

		void OnSelectInResourceProfiler(Action a)
		{
			Set<ResourceID> missingIDs;
			// Found and missing ids are both produced, so a partial match still selects what was
			// found after warning about the rest.
			Set<ResourceID> newSelection = this.FindClosestResourceIDs(resourceActionsService.SelectedResources, out missingIDs);

			if (missingIDs.Count > 0)
			{
				Dialog.ShowWarning("Unable to find information on the following resources.\nIs the resource profiler enabled?\n\n" + StringUtil.Join("\n", missingIDs));
			}

			// Note that we do not immediately clear the filter if a resource isn't found.  It's better tool behaviour to keep the current context active until
			// we know there is no result to display.

			if (newSelection.Count == 0)
			{
				return;
			}

			this.view.SelectResources(newSelection);
		}

		/// <summary>
		/// Maps selected ids to ids present in the diff list: derived ids by direct lookup, source
		/// ids by scanning for derived items built from them for the current target platform.
		/// </summary>
		Set<ResourceID> FindClosestResourceIDs(IEnumerable<ResourceID> targetIDs, out Set<ResourceID> missingTargetIDs)
		{
			missingTargetIDs = new Set<ResourceID>();
			Set<ResourceID> newSelection = new Set<ResourceID>();
			foreach (ResourceID targetID in targetIDs)
			{
				if (targetID.IsDerived)
				{
					// This is easy as it is simply a look up in our diff manager.

					var searchID = !string.IsNullOrEmpty(targetID.PlatformFromExtension) ? targetID : targetID.ReplacePlatform(view.TargetPlatformFilter.Name);
					IRuntimeResourceListItem item = this.service.DiffManager.List[searchID];

					if (item != null)
					{
						newSelection.Add(item.ID);
					}
					else
					{
						// The platform-substituted id is reported, so the warning shows the id
						// that was actually searched for.
						missingTargetIDs.Add(searchID);
					}
				}
				else
				{
					Boolean found = false;
					// A full scan of the diff list for each source id, so cost grows with list
					// size times the number of selected source ids.
					foreach (IRuntimeResourceListItem item in this.service.DiffManager.List.Items)
					{
						// Matches items derived directly from the target or whose source's root is
						// the target; every match is added, not just the first.
						if ((item.ID.SourceResourceID == targetID) || (item.ID.SourceResourceID.Root == targetID))
						{
							// Keeps only items whose platform extension resolves to the same
							// platform ID as the view's filter.
							if (Singleton<TargetPlatformFactory>.Instance[item.ID.PlatformFromExtension].ID == this.view.TargetPlatformFilter.ID)
							{
								newSelection.Add(item.ID);
								found = true;
							}
						}
					}
					if (!found)
					{
						missingTargetIDs.Add(targetID);
					}
				}
			}
			return newSelection;
		}

		void OnCopyCurrentGridContentsAsXML(Action a)
		{
			DetailGrid currentGrid = this.view.CurrentGrid;
			if (currentGrid == null)
			{
				return;
			}

			StringBuilder buf = new StringBuilder();
			// The header text is wrapped in a comment block ahead of the row elements.
			buf.Append("<!--\r\n");
			this.AppendVersionHeader(buf);
			buf.Append("-->\r\n");

			// Data rows are cast, which throws on a non-CellRow, while footer rows are filtered
			// with OfType, which skips non-CellRow entries.
			foreach (CellRow row in currentGrid.DataRows.Cast<CellRow>().Concat(this.view.CurrentGridFooterRows.OfType<CellRow>()))
			{
				// The first cell's display text serves as the row identifier and is excluded from
				// the per-cell loop.
				string rowid = row.Cells[0].GetDisplayText();
				buf.Append(String.Format("<Row ID=\"{0}\">\r\n", HttpUtility.HtmlAttributeEncode(rowid)));

				for (int i = 1; i < row.Cells.Count; ++i)
				{
					var cell = row.Cells[i];
					// Hidden columns are skipped; values use display text, not raw data.
					if (cell.ParentColumn.Visible)
					{
						buf.Append(String.Format("\t<Name=\"{0}\" Value=\"{1}\">\r\n", HttpUtility.HtmlAttributeEncode(cell.FieldName), HttpUtility.HtmlAttributeEncode(cell.GetDisplayText())));
					}
				}

				buf.Append("</row>\r\n");
			}
			
			ClipboardUtil.SafeSetText(view, buf.ToString());
		}

		void OnCopyCurrentSelectionAsTabSeparated(Action a)
		{
			DetailGrid currentGrid = this.view.CurrentGrid;
			if (currentGrid == null)
			{
				return;
			}

			StringBuilder buf = new StringBuilder();
			this.AppendVersionHeader(buf);
			// The predicate accepts every field, so all visible columns are copied.
			this.AppendCurrentSelectionAsTabSeparated(buf, currentGrid, fieldName => true);
			ClipboardUtil.SafeSetText(view, buf.ToString());
		}

		/// <summary>
		/// Like OnCopyCurrentSelectionAsTabSeparated, but only the resource and the memory pool
		/// columns are copied.
		/// </summary>
		void OnCopyMemoryOfCurrentSelectionAsTabSeparated(Action a)
		{
			DetailGrid currentGrid = this.view.CurrentGrid;
			if (currentGrid == null)
			{
				return;
			}

			StringBuilder buf = new StringBuilder();
			this.AppendVersionHeader(buf);
			Pool pool;
			// Keeps the ID column plus any column whose plain field name is a known pool; the out
			// value is discarded and only the lookup result matters.
			this.AppendCurrentSelectionAsTabSeparated(buf, currentGrid, fieldName => fieldName == RuntimeResourceList.ID || Singleton<PoolFactory>.Instance.TryGetValue(fieldName, out pool));
			ClipboardUtil.SafeSetText(view, buf.ToString());
		}

		void AppendCurrentSelectionAsTabSeparated(StringBuilder buf, DetailGrid currentGrid, Predicate<string> includeField)
		{
			// Computed once as a list, so the header and every row use the same column order.
			IEnumerable<int> indices = GetVisibleColumnIndices(currentGrid, includeField);

			buf.AppendLine(StringUtil.Join("\t", indices.Select(index => currentGrid.Columns[index].Title)));

			foreach (CellRow row in currentGrid.DataRows.Cast<CellRow>().Concat(this.view.CurrentGridFooterRows.OfType<CellRow>()))
			{
				// Only selected rows are copied; the header line is written even when none are
				// selected.
				if (row.IsSelected)
				{
					buf.AppendLine(StringUtil.Join("\t", indices.Select(index => row.Cells[index].GetDisplayText())));
				}
			}
		}

		static IEnumerable<int> GetVisibleColumnIndices(DetailGrid currentGrid, Predicate<string> includeField)
		{
			List<Column> columns = currentGrid.Columns.Cast<Column>().Where(column => column.Visible).ToList();
			// Sorting by VisibleIndex matches the on-screen column order after any user
			// reordering.
			columns.Sort((a, b) => a.VisibleIndex.CompareTo(b.VisibleIndex));
			List<int> result = new List<int>();
			foreach (Column column in columns)
			{
				// Field names are reduced to their plain form before the predicate sees them, so
				// predicates compare against plain names.
				string fieldName = DataColumnFactory.GetPlainFieldName(column.FieldName);
				if (includeField(fieldName))
				{
					// The column's Index, not its visible position, is returned because rows
					// address cells by Index.
					result.Add(column.Index);
				}
			}
			return result;
		}

		void OnCopyTotalsAsXML(Action a)
		{
			StringBuilder buf = new StringBuilder();
			buf.Append("<!--\r\n");
			buf.Append("Resource profiler totals, formatted for use in the editorsettings.xml budget configuration.\r\n");
			this.AppendVersionHeader(buf);
			buf.Append("-->\r\n");
			// The totals come from the diff manager, while the header counts come from the live
			// manager.
			buf.Append(this.ToXML(service.DiffManager.Totals));

			ClipboardUtil.SafeSetText(view, buf.ToString());
		}

		void AppendVersionHeader(StringBuilder buf)
		{
			// All counts describe the live manager's list, regardless of which data is displayed.
			String listStats = String.Format("{0} resources, {1} not loaded, {2} loading, {3} updating, {4} failed, {5} loaded.",
				service.LiveManager.List.Count,
				service.LiveManager.List.GetCount(LoadState.NotLoaded),
				service.LiveManager.List.GetCount(LoadState.Loading),
				service.LiveManager.List.GetCount(LoadState.Updating),
				service.LiveManager.List.GetCount(LoadState.Failed),
				service.LiveManager.List.GetCount(LoadState.Loaded)
			);

			// The timestamp uses local time in the current culture's default format.
			buf.Append(String.Format("Generated from {0} on {1}.\r\n", service.LiveManager.Budget.Root, DateTime.Now));
			buf.Append(String.Format("Load state: {0}\r\n", listStats));
		}

		string ToXML(ITotalsMatrix totals)
		{
			// Length of the longest owner enum name, used to pad Amount attributes into one
			// column; with a longest name of 10 characters, owner "Foo" gets 7 padding spaces.
			int maxOwnerNames = 0;

			foreach (RuntimeResourceOwnerID id in Enum.GetValues(typeof(RuntimeResourceOwnerID)))
			{
				String s = id.ToString();
				if (maxOwnerNames < s.Length)
				{
					maxOwnerNames = s.Length;
				}
			}

			StringBuilder buf = new StringBuilder();

			// The whole partition, platform and pool structure is emitted twice, first including
			// residuals and then excluding them, with no label separating the two blocks.
			foreach (bool includeResidual in new[] { true, false })
			{
				foreach (Partition partition in totals.Partitions)
				{
					buf.AppendFormat("<!-- Partition: {0} -->\r\n", service.FormatPartition(partition));

					foreach (TargetPlatform platform in Singleton<TargetPlatformFactory>.Instance.All)
					{
						buf.AppendFormat("<Platform Name=\"{0}\">\r\n", platform.ID);

						foreach (PoolID pool in platform.Pools)
						{
							buf.AppendFormat("\t<Pool Name=\"{0}\">\r\n", pool);

							foreach (RuntimeResourceOwner owner in Singleton<RuntimeResourceOwnerFactory>.Instance.Owners)
							{
								System.Data.DataRow fineData = totals[platform.ID, partition, owner.ID, includeResidual];

								// An owner is skipped when the row lacks a column for the pool or
								// holds DBNull there.
								if (fineData.Table.Columns.Contains(pool.ToString()) && !(fineData[pool.ToString()] is DBNull))
								{
									StorageSize size = (StorageSize)fineData[pool.ToString()];
									// Math.Round rounds midpoints to even: 1536 bytes is 1.5 and
									// becomes 2K, 2560 bytes is 2.5 and becomes 2K, and 512 bytes
									// is 0.5 and becomes 0K, so it is omitted.
									int kb = (int)Math.Round(size.Bytes / 1024.0f);
									if (kb > 0)
									{
										buf.AppendFormat("\t\t<Owner Name=\"{0}\" {2}Amount=\"{1}K\"/>\r\n", owner.ID, kb, StringUtil.Repeat(" ", maxOwnerNames - owner.ID.ToString().Length));
									}
								}
							}

							// The coarse row is indexed without an owner and is written as a
							// commented total after the owner lines.
							System.Data.DataRow coarseData = totals[platform.ID, partition, includeResidual];
							if (coarseData.Table.Columns.Contains(pool.ToString()) && !(coarseData[pool.ToString()] is DBNull))
							{
								StorageSize size = (StorageSize)coarseData[pool.ToString()];
								int kb = (int)Math.Round(size.Bytes / 1024.0f);
								if (kb > 0)
								{
									// Padded by the full maximum name length so the Amount
									// attribute lines up with the owner lines above.
									buf.AppendFormat("\t\t<!-- Total     {1}Amount=\"{0}K\" -->\r\n", kb, StringUtil.Repeat(" ", maxOwnerNames));
								}
							}
							buf.Append("\t</Pool>\r\n");
						}
						buf.Append("</Platform>\r\n");
					}
				}
			}

			return buf.ToString();
		}
	}
}
