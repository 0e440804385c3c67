using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Implements a custom virtual ListView control that exposes a series of convenience operations
	/// like support for binding to a data source, sorting, and dynamically shows/hides columns.
	/// </summary>
	public partial class VirtualListViewEx : UserControl, IKeyboardShortcutScope
	{
		/// <summary>
		/// Null when no sort is applied. Set only through SetSort, and only while the data source
		/// is an ICollectionView that can sort, so it matches the sort descriptions on that view.
		/// </summary>
		private ListSortDirection? sortOrder;
		/// <summary>
		/// Compared against ColumnHeader.Name to choose which header shows the sort icon. It is
		/// null whenever sorting is off.
		/// </summary>
		private string sortColumn;
		private VirtualListViewDataBinding dataBinding;
		private VirtualListViewColumnManager columnManager;
		private VirtualListViewViewedItemManager viewedItemManager;
		private VirtualListViewSelectionManager selectionManager;
		private readonly ActionGroup headerContextMenuActions = new ActionGroup((string)null);
		private readonly ActionGroup rowContextMenuActions = new ActionGroup((string)null);
		private readonly ActionGroup contextMenuActions = new ActionGroup((string)null);
		private bool enableScrollLockHotKey = true;

		public VirtualListViewEx()
		{
			InitializeComponent();
			// The managers are built only outside the designer. Every member that uses them
			// assumes this ran and will throw on a null manager otherwise.
			if (!DesignMode)
			{
				dataBinding = new VirtualListViewDataBinding(listView);
				columnManager = new VirtualListViewColumnManager(listView);
				// The data binding reads its columns through the column manager's mapped provider,
				// so the mapping of hidden and reordered columns applies to the row data too.
				dataBinding.ColumnsProvider = columnManager.MappedColumnsProvider;
				selectionManager = new VirtualListViewSelectionManager(listView, dataBinding);
				selectionManager.SelectedItemsChanged += selectionManager_SelectedItemsChanged;
				viewedItemManager = new VirtualListViewViewedItemManager(listView, selectionManager, dataBinding);
				viewedItemManager.ViewedItemIndex.ValueChanged += viewedItemManager_ViewedItemIndex_ValueChanged;

				// Header menu shows the column visibility actions.
				headerContextMenuActions.AddAction(columnManager.ColumnVisibilityActions);
				// Both groups start out in the combined group. contextMenuStrip_Opening clears
				// this and adds back one group each time the menu opens.
				contextMenuActions.AddAction(headerContextMenuActions);
				contextMenuActions.AddAction(rowContextMenuActions);
				contextMenuActions.RegisterToolStrip(contextMenuStrip);

				// Sort icons.
				AddImage(ListSortDirection.Ascending.ToString(), Properties.Resources.SortAscending);
				AddImage(ListSortDirection.Descending.ToString(), Properties.Resources.SortDescending);
			}
		}

		/// <summary>
		/// Invoked when the user double-clicks on the list view item.
		/// </summary>
		public event Action<object> ItemDoubleClicked;

		/// <summary>
		/// Invoked when the selection changes.
		/// </summary>
		public event System.Action SelectedItemsChanged;

		/// <summary>
		/// Invoked when a tool tip is requested.
		/// </summary>
		public event ToolTipRequestedHandler ToolTipRequested
		{
			add { listView.ToolTipRequested += value; }
			remove { listView.ToolTipRequested -= value; }
		}

		/// <summary>
		/// Gets/sets the collumns provider.
		/// </summary>
		public IColumnsProvider ColumnsProvider
		{
			get { return columnManager.ColumnsProvider; }
			set
			{
				// Changing the columns can drop the sort column. If the current sort no longer
				// names an existing column, sorting is cleared so the view is never sorted on a
				// field that has no header.
				columnManager.ColumnsProvider = value;
				// Make sure the sorting column is valid.
				if (sortColumn != null)
				{
					var found =
						columnManager.ColumnsProvider != null &&
						columnManager.ColumnsProvider.GetColumnNames().Contains(sortColumn);
					if (!found)
					{
						SetSort(null, null);
					}
				}
			}
		}

		/// <summary>
		/// <see cref="VirtualListViewEx"/> doesn't use <see cref="UserControl.ContextMenuStrip"/>.
		/// So setting this attribute has no effect. Do not set this attribute. Use
		/// <see cref="RowContextMenuActions"/> instead.
		/// </summary>
		public override ContextMenuStrip ContextMenuStrip
		{
			get { return contextMenuStrip; }
			// Setting this always fails a debug assertion and leaves the menu unchanged. Add row
			// commands through RowContextMenuActions instead.
			set { G2Debug.Fail("Do set ContextMenuStrip on VirtualListViewEx. Please use RowContextMenuActions instead."); }
		}

		/// <summary>
		/// Gets/sets the data source.
		/// </summary>
		public IEnumerable DataSource
		{
			get { return dataBinding.DataSource; }
			set { dataBinding.DataSource = value; }
		}

		/// <summary>
		/// Gets/sets the column widths.
		/// </summary>
		public IDictionary<string, int> ColumnWidths
		{
			get { return columnManager.ColumnWidths; }
			set { columnManager.ColumnWidths = value; }
		}

		/// <summary>
		/// Gets/sets the column order.
		/// </summary>
		public IEnumerable<string> ColumnOrder
		{
			get { return columnManager.ColumnOrder; }
			set { columnManager.ColumnOrder = value; }
		}

		/// <summary>
		/// Gets/sets the hidden columns.
		/// </summary>
		public IEnumerable<string> HiddenColumns
		{
			get { return columnManager.HiddenColumns; }
			set { columnManager.HiddenColumns = value; }
		}

		/// <summary>
		/// Makes the specified columns visible or not visible.
		/// </summary>
		public void SetColumnVisible(string name, bool visible)
		{
			columnManager.SetColumnVisible(name, visible);
		}

		/// <summary>
		/// Gets/sets whether to display grid lines.
		/// </summary>
		public bool GridLines
		{
			get { return listView.GridLines; }
			set { listView.GridLines = value; }
		}

		/// <summary>
		/// Gets/sets whether rows fully spans the view.
		/// </summary>
		public bool FullRowSelect
		{
			get { return listView.FullRowSelect; }
			set { listView.FullRowSelect = value; }
		}

		/// <summary>
		/// Occurs when the drag operation begins, either as a result of a drag initiation
		/// within the <see cref="VirtualListViewEx"/> or an external drag operation.
		/// </summary>
		public event ItemDragEventHandler ItemDrag
		{
			add { listView.ItemDrag += value; }
			remove { listView.ItemDrag -= value; }
		}

		/// <summary>
		/// Gets the selected items, which are bound data objects.
		/// </summary>
		public IEnumerable<object> SelectedItems
		{
			get { return selectionManager.SelectedItems; }
		}

		/// <summary>
		/// Gets the currently-focused item, which is a bound data object.
		/// </summary>
		public object FocusedItem
		{
			get { return selectionManager.FocusedItem; }
		}

		/// <summary>
		/// Adds an image.
		/// </summary>
		public void AddImage(string key, Image image)
		{
			// The image list is attached only once it holds an image, and RemoveImage detaches it
			// when it is empty again. An empty list is never assigned to the list view.
			if (smallImageList.Images.Count == 0)
			{
				listView.SmallImageList = smallImageList;
			}
			smallImageList.Images.Add(key, image);
		}

		/// <summary>
		/// Removes an image.
		/// </summary>
		public void RemoveImage(string key)
		{
			smallImageList.Images.RemoveByKey(key);
			if (smallImageList.Images.Count == 0)
			{
				listView.SmallImageList = null;
			}
		}

		/// <summary>
		/// Sets the current sorting column and direction.
		/// </summary>
		/// <param name="newSortColumn"><c>null</c> to stop sorting, or the name
		/// of the column to sort-by.</param>
		/// <param name="newSortOrder"><c>null</c> to stop sorting, or the direction to sort.</param>
		public void SetSort(string newSortColumn, ListSortDirection? newSortOrder)
		{
			var collectionView = dataBinding.DataSource as ICollectionView;
			// A source that is not a sortable ICollectionView leaves the sort state and the icons
			// unchanged. Calling SetSort on such a source is silently ignored.
			if (collectionView != null && collectionView.CanSort)
			{
				sortOrder = newSortOrder;
				sortColumn = newSortColumn;
				SetSortDescriptions(collectionView, sortColumn, sortOrder);

				// Update the icons in the list view.
				foreach (ColumnHeader header in listView.Columns)
				{
					// Each header is reset, so only the sorted column shows an icon. Passing a
					// null column or order clears every icon.
					SetIcon(header, header.Name == sortColumn ? sortOrder : null);
				}
			}
		}

		/// <summary>
		/// Gets/sets the <see cref="VirtualListViewEx"/> settings. Do <b>not</b> derive from this class!
		/// </summary>
		public VirtualListViewExSettings Settings
		{
			get
			{
				var columns = new List<VirtualListViewExSettings.ColumnSettings>();
				var columnWidths = columnManager.ColumnWidths;
				// ColumnOrder must contain only names that are keys in ColumnWidths. An order
				// entry with no width throws KeyNotFoundException here.
				foreach (var columnName in columnManager.ColumnOrder)
				{
					columns.Add(new VirtualListViewExSettings.ColumnSettings
					            	{
					            		Name = columnName,
					            		Width = columnWidths[columnName]
					            	});
				}

				var settings =
					new VirtualListViewExSettings
						{
							SortColumn = sortColumn,
							SortOrder = sortOrder,
							Columns = columns,
							HiddenColumns = columnManager.HiddenColumns.ToList(),
						};
				return settings;
			}
			set
			{
				// The sort is applied first, before the columns are restored. It only takes effect
				// if the data source can already sort at this point.
				SetSort(value.SortColumn, value.SortOrder);

				var columnWidths = new Dictionary<string, int>(value.Columns.Count);
				var columnOrder = new List<string>(value.Columns.Count);
				foreach (var columnSettings in value.Columns)
				{
					// A name that appears twice keeps its last width but is added to the order
					// twice.
					columnWidths[columnSettings.Name] = columnSettings.Width;
					columnOrder.Add(columnSettings.Name);
				}

				// Widths and hidden columns are assigned before the order, so the column manager
				// already knows both when the order is applied.
				columnManager.ColumnWidths = columnWidths;
				columnManager.HiddenColumns = value.HiddenColumns;
				columnManager.ColumnOrder = columnOrder;
			}
		}

		/// <summary>
		/// Allow specific behavior to be invoked when the corresponding keyboard shortcuts are
		/// pressed.
		/// </summary>
		public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
		{
			// Only the first key-down of a press is handled. Auto-repeat and key-downs that were
			// already down are passed on, so holding a key does not repeat the action.
			if (repeatCount != 1 || wasKeyDown)
			{
				return false;
			}

			if (CustomShortcuts != null && CustomShortcuts.HandleShortcut(keys))
			{
				return true;
			}

			switch (keys)
			{
				case Keys.Control | Keys.End:
					if (enableScrollLockHotKey)
					{
						// The key is consumed only when the hotkey is enabled. Otherwise Ctrl+End
						// is left for other handlers.
						ScrollLocked.Value = true;
						return true;
					}
					return false;

				case Keys.Control | Keys.A:
					ControlUtil.SelectAll(listView);
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns <c>false</c>, key-up events are unsupported.
		/// </summary>
		public bool HandleShortcutKeyUp(Keys keys)
		{
			return false;
		}

		/// <summary>
		/// Shortcuts of these actions are tried before the list's own.
		/// </summary>
		public ActionGroup CustomShortcuts { get; set; }

		public KeyboardShortcutScopeEventType SupportedEvents
		{
			get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
		}

		/// <summary>
		/// When set to <c>true</c>, prevents the view from "scrolling" when new data arrives.
		/// </summary>
		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public SimpleCondition ScrollLocked
		{
			get { return viewedItemManager.ScrollLocked; }
		}

		/// <summary>
		/// Use a custom copy action, if needed
		/// </summary>
		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public RENNOTIX.Tools.ActionSystem.Action CopyAction { get; set; }

		/// <summary>
		/// Gets/sets the context menu actions to display when the user right-clicks on the list
		/// view row.
		/// </summary>
		public ActionGroup RowContextMenuActions
		{
			get { return rowContextMenuActions; }
		}

		/// <summary>
		/// Gets/sets whether to add support for the 'Ctrl+End' hotkey, which sets the
		/// <see cref="ScrollLocked"/> condition. If the hotkey may be used otherwise in the
		/// context, this should be set to <c>false</c>.
		/// </summary>
		public bool EnableScrollLockHotKey
		{
			get { return enableScrollLockHotKey; }
			set { enableScrollLockHotKey = value; }
		}

		#region Event Handlers

		private void viewedItemManager_ViewedItemIndex_ValueChanged(int newValue, int oldValue)
		{
			// The row highlighted by the data binding follows the item being viewed.
			dataBinding.HighlightedIndex = newValue;
		}

		private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			// Determine where to show.
			// Use the "client" coordinates since the column headers are part
			// of the list view, which gives us client coordinates.
			var inHeader = ControlUtil.IsPointInHeader(listView, listView.PointToClient(contextMenuStrip.Location));

			// Populate the context menu based on from where it was invoked.
			contextMenuActions.Clear(false);
			contextMenuActions.AddAction(inHeader ? headerContextMenuActions : rowContextMenuActions);
			e.Cancel = contextMenuActions.IsEmpty;
		}

		/// <summary>Invoked when the user double-clicked on a list view item.</summary>
		private void listView_DoubleClick(object sender, EventArgs e)
		{
			// Ignore if there is no focused item in the list.
			if (listView.FocusedItem != null)
			{
				RaiseItemDoubleClicked(listView.FocusedItem.Tag);
			}
		}

		/// <summary>Invoked when the user clicks on a column header.</summary>
		private void listView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Get the collection view.
			var collectionView = dataBinding.DataSource as ICollectionView;
			if (collectionView != null && collectionView.CanSort)
			{
				var newSortColumn = listView.Columns[e.Column].Name;

				// Compute the new sort order.
				ListSortDirection? newSortOrder;
				// Clicking a column steps through its sort states. A new column starts ascending,
				// ascending turns to descending, and descending clears the sort. Clearing passes
				// a null column and a null order.
				if (sortColumn != newSortColumn) newSortOrder = ListSortDirection.Ascending;
				else if (!sortOrder.HasValue) newSortOrder = ListSortDirection.Ascending;
				else if (sortOrder.Value == ListSortDirection.Ascending) newSortOrder = ListSortDirection.Descending;
				else if (sortOrder.Value == ListSortDirection.Descending)
				{
					newSortOrder = null;
					newSortColumn = null;
				}
				else
				{
					// Unreachable for defined enum values. It clears the sort in release builds.
					G2Debug.Fail(string.Format("Unknown sort direction {0}", sortOrder.Value));
					newSortOrder = null;
				}

				SetSort(newSortColumn, newSortOrder);
			}
		}

		/// <summary>
		/// Invoked when the selection changes.
		/// </summary>
		void selectionManager_SelectedItemsChanged(UpdateCause updateCause)
		{
			RaiseSelectedItemsChanged();
		}

		#endregion

		#region SetSort Methods

		/// <summary>Sets up the sorting on the data view.</summary>
		/// <param name="collectionView">The collection view.</param>
		/// <param name="fieldName">The name of the field to sort on, or null to ignore.</param>
		/// <param name="sortOrder">The sort order, or null to ignore.</param>
		private static void SetSortDescriptions(ICollectionView collectionView, string fieldName, ListSortDirection? sortOrder)
		{
			// Clear the existing sort descriptions.
			collectionView.SortDescriptions.Clear();

			// Add the requested sort description.
			if (sortOrder.HasValue)
			{
				// A description is added only when a direction is given. Otherwise the view is
				// left with no descriptions and Refresh is not called.
				collectionView.SortDescriptions.Add(new SortDescription(fieldName, sortOrder.Value));
				collectionView.Refresh();
			}
		}

		/// <summary>
		/// Sets the sort icon on the header.
		/// </summary>
		private static void SetIcon(ColumnHeader header, ListSortDirection? sortOrder)
		{
			if (sortOrder.HasValue)
			{
				ControlUtil.SetIcon(header, sortOrder.Value.ToString());
			}
			else
			{
				// -1 removes the header image.
				ControlUtil.SetIcon(header, -1);
			}
		}

		#endregion

		/// <summary>Raises the SelectedItemsChanged event.</summary>
		private void RaiseSelectedItemsChanged()
		{
			if (SelectedItemsChanged != null)
			{
				SelectedItemsChanged();
			}
		}

		/// <summary>
		/// Raises the <see cref="ItemDoubleClicked"/> event.
		/// </summary>
		private void RaiseItemDoubleClicked(object item)
		{
			if (ItemDoubleClicked != null)
			{
				ItemDoubleClicked(item);
			}
		}

		/// <summary>
		/// Call this method once to enable showing selection images.
		/// </summary>
		private void EnableStateImages()
		{
			listView.StateImageList = stateImageList;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Each manager's handler is unsubscribed before the manager is disposed, so no
				// event raised while disposing can reach this control.
				if (viewedItemManager != null)
				{
					viewedItemManager.ViewedItemIndex.ValueChanged -= viewedItemManager_ViewedItemIndex_ValueChanged;
					DisposableUtil.DisposeAndNull(ref viewedItemManager);
				}

				if (selectionManager != null)
				{
					selectionManager.SelectedItemsChanged -= selectionManager_SelectedItemsChanged;
					DisposableUtil.DisposeAndNull(ref selectionManager);
				}

				if (columnManager != null)
				{
					// The data binding's link to the column manager's provider is cut before the
					// column manager is disposed. dataBinding is disposed last because the other
					// managers hold it.
					if (dataBinding != null) dataBinding.ColumnsProvider = null;
					DisposableUtil.DisposeAndNull(ref columnManager);
				}
				DisposableUtil.DisposeAndNull(ref dataBinding);

				if (components != null) components.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
