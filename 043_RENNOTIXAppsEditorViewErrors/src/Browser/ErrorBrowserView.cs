/*
 * Shows the error messages held by the ErrorManager singleton in a grid, with each message's inner
 * messages in nested detail grids that are filled only when first expanded. The constructor builds
 * the controls, binds the grid to the singleton's list and subscribes to its Initializing,
 * Initialized and ListChanged events. Those events batch grid updates and keep the caption's error
 * and warning counts current. A column layout loaded by LoadSettings is held until the grid's data
 * source next becomes non-null, applied once, and after that column widths are copied into every
 * nested grid. Actions copy the selected messages, revalidate the scene and toggle between fixed
 * and automatic row heights. Double-clicking a cell goes to the message subject or opens a jump
 * list of its references.
 */
namespace RENNOTIX.Apps.Editor.View.Errors.Browser
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	using Xceed.Grid;
	using Xceed.Grid.Collections;
	using Xceed.UI;
	using Xceed.Grid.Viewers;
	using RENNOTIX.Editor.Services;
	using RENNOTIX.Apps.Editor.Model.Errors;
	using RENNOTIX.ToolsBase.Controls;
	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Base.Model.Errors;
	using RENNOTIX.Apps.Editor.XceedGrid;
	using RENNOTIX.Tools.ActionSystem;
	using System.ComponentModel;
	using System.Collections;
	using RENNOTIX.ToolsBase.Docking;
	using System.Drawing;
	using RENNOTIX.Tools.G2Utility.WikiHelp;
	using Action = RENNOTIX.Tools.ActionSystem.Action;

	public class ErrorBrowserView : DockWindow, IHasHelpTopics, IKeyboardShortcutScope
	{
		private System.ComponentModel.IContainer components;
		private RENNOTIX.Apps.Editor.XceedGrid.GridControlEx messageGrid;
		private Xceed.Grid.DataRow dataRowTemplate1;
		private Xceed.Grid.ColumnManagerRow columnManagerRow1;
		private Xceed.Grid.GroupByRow groupByRow1;
		private ContextMenuStrip gridContextMenuStrip;
		/// <summary>
		/// Supplies the error and warning counts that UpdateCaptionText shows in the caption.
		/// </summary>
		private ErrorBrowser errorBrowser;
		/// <summary>
		/// Column layout waiting to be applied; it becomes null once applied, and SaveSettings uses
		/// that null to decide whether to store the grid's current layout.
		/// </summary>
		private GridUserSettings initialColumnSettings;
		private JumpListItemProvider jumpListItemProvider;
		private JumpList jumpList = new JumpList();
		
		public const string ERROR_VIEW_SELECTION_CONTEXT_NAME = "Main";
		
		/// <summary>
		/// True makes rows fixed height so each shows its first line only; the context menu's
		/// checked item is bound to it.
		/// </summary>
		private readonly SimpleCondition showFirstLineOnly = new SimpleCondition(null);
		/// <summary>
		/// Enables the copy action; kept in step with whether any grid row is selected.
		/// </summary>
		private readonly SimpleCondition errorsSelected = new SimpleCondition("ErrorView.ErrorsSelected");
		private readonly ActionGroup shortCutGroup = new ActionGroup("ErrorView.ShortCutGroup");
		private readonly ActionGroup gridContextMenuGroup = new ActionGroup("ErrorView.GridContextMenuGroup");

		#region Construction and Disposal

		public ErrorBrowserView(ErrorBrowser errorBrowser, IDOMService domService, IResourceActionsService resourceActionsService)
		{
			this.errorBrowser = errorBrowser;
			// The order matters: errorBrowser must be set before the caption is built, and the
			// grid and menu strip must exist before InitializeGrid, CreateActions and
			// RegisterToolStrip use them.
			InitializeComponent();
			UpdateCaptionText();
			InitializeGrid();
			CreateActions();
			gridContextMenuGroup.RegisterToolStrip(gridContextMenuStrip);
			((ISupportFullInitializeNotification)DisposableSingleton<ErrorManager>.Instance.List).Initializing += errorManager_Instance_List_Initializing;
			((ISupportInitializeNotification)DisposableSingleton<ErrorManager>.Instance.List).Initialized += errorManager_Instance_List_Initialized;
			// A toggle of the condition recomputes the row height mode for the template and all
			// existing rows.
			showFirstLineOnly.Changed += showFirstLineOnly_Changed;
			jumpListItemProvider = new JumpListItemProvider(this, domService, resourceActionsService);
			jumpList.ItemProvider = jumpListItemProvider;
		}
		
		public IEnumerable<HelpTopic> HelpTopics
		{
			get
			{
				List<HelpTopic> topics = new List<HelpTopic>();
				// Rows that are not DataRow, such as group headers, are skipped; topics from
				// several selected rows are concatenated without removing duplicates.
				foreach (Xceed.Grid.Row row in this.messageGrid.SelectedRows)
				{
					DataRow dataRow = row as DataRow;
					if (dataRow != null)
					{
						ErrorMessage errorMessage = (ErrorMessage)dataRow.SourceObject;
						topics.AddRange(errorMessage.HelpTopics);
					}
				}
				return topics;
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposableUtil.DisposeAndNull(ref jumpList);
				DisposableUtil.DisposeAndNull(ref jumpListItemProvider);
				// The view unsubscribes from the singleton's list here, because the list's event
				// handlers would otherwise keep this disposed view reachable.
				DisposableSingleton<ErrorManager>.Instance.List.ListChanged -= OnListChanged;
				((ISupportFullInitializeNotification)DisposableSingleton<ErrorManager>.Instance.List).Initializing -= errorManager_Instance_List_Initializing;
				((ISupportInitializeNotification)DisposableSingleton<ErrorManager>.Instance.List).Initialized -= errorManager_Instance_List_Initialized;
				errorBrowser = null;
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion
		
		#region Component Designer generated code
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.messageGrid = new RENNOTIX.Apps.Editor.XceedGrid.GridControlEx();
			this.gridContextMenuStrip = new ContextMenuStrip(this.components);
			this.dataRowTemplate1 = new Xceed.Grid.DataRow();
			this.groupByRow1 = new Xceed.Grid.GroupByRow();
			this.columnManagerRow1 = new Xceed.Grid.ColumnManagerRow();
			((System.ComponentModel.ISupportInitialize)(this.messageGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
			this.SuspendLayout();
			this.messageGrid.AllowCellNavigation = false;
			this.messageGrid.AutoToolTips = true;
			this.messageGrid.ContextMenuStrip = this.gridContextMenuStrip;
			this.messageGrid.DataRowTemplate = this.dataRowTemplate1;
			this.messageGrid.Dock = DockStyle.Fill;
			this.messageGrid.FixedHeaderRows.Add(this.groupByRow1);
			this.messageGrid.FixedHeaderRows.Add(this.columnManagerRow1);
			this.messageGrid.InactiveSelectionBackColor = System.Drawing.SystemColors.Control;
			this.messageGrid.InactiveSelectionForeColor = System.Drawing.SystemColors.ControlText;
			this.messageGrid.Location = new System.Drawing.Point(0, 0);
			this.messageGrid.Name = "messageGrid";
			this.messageGrid.RowSelectorPane.Visible = false;
			this.messageGrid.Size = new System.Drawing.Size(781, 280);
			this.messageGrid.TabIndex = 2;
			this.messageGrid.Trimming = StringTrimming.EllipsisCharacter;
			this.messageGrid.UIStyle = UIStyle.Office2007Blue;
			this.messageGrid.SelectedRowsChanged += messageGrid_SelectedRowsChanged;
			this.gridContextMenuStrip.Name = "gridContextMenuStrip";
			this.gridContextMenuStrip.Size = new System.Drawing.Size(61, 4);
			this.gridContextMenuStrip.Opening += gridContextMenuStrip_Opening;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.messageGrid);
			this.Name = "ErrorBrowserView";
			this.Size = new System.Drawing.Size(781, 280);
			this.Tag = "Help: Error Browser";
			((System.ComponentModel.ISupportInitialize)(this.messageGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
		
		#region Key combinations

		/// <summary>
		/// The shortcut group holds only the copy action, so Ctrl+C is the one key this scope
		/// handles.
		/// </summary>
		public bool HandleShortcutKey(Keys keys)
		{
			return shortCutGroup.HandleShortcut(keys);
		}

		public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
		{
			return HandleShortcutKey(keys);
		}

		public bool HandleShortcutKeyUp(Keys keys)
		{
			return false;
		}

		/// <summary>
		/// Only key-down events are requested, which is why HandleShortcutKeyUp just returns false.
		/// </summary>
		public KeyboardShortcutScopeEventType SupportedEvents
		{
			get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
		}

		#endregion

		#region Table settings load/save

		public void LoadSettings(string prefix, IUserSettings settings)
		{
			// With no stored layout, the default is Severity, SubjectName, Description at widths
			// 15, 158 and 645. The layout is not applied here; messageGrid_DataSourceChanged
			// applies it.
			if (!settings.TryGetSetting(prefix + "ColumnSettings", out initialColumnSettings))
			{
				initialColumnSettings = new GridUserSettings
				                        	{
				                        		FixedColumnSplitterIndex = 0,
				                        		ColumnOrder = new List<string> {"Severity", "SubjectName", "Description"},
				                        		ColumnWidths = new DictionarySerializationWrapper<string, int>(new Dictionary<string, int> {{"Severity", 15}, {"SubjectName", 158}, {"Description", 645}})
				                        	};
			}
			messageGrid.DataSourceChanged += messageGrid_DataSourceChanged;

			bool showFirstLineOnlyResult;
			// The flag is changed only when a stored value exists, so the condition otherwise
			// keeps its current value.
			if (settings.TryGetSetting(prefix + "ShowFirstLineOnly", out showFirstLineOnlyResult))
			{
				showFirstLineOnly.Value = showFirstLineOnlyResult;
			}
		}

		public void SaveSettings(string prefix, IUserSettings settings)
		{
			// While a loaded layout is still pending, the stored layout is left as it is rather
			// than being replaced by the grid's unconfigured columns.
			if (initialColumnSettings == null)
			{
				settings.SetUserSetting(prefix + "ColumnSettings", new GridUserSettings(messageGrid));
			}
			settings.SetUserSetting(prefix + "ShowFirstLineOnly", showFirstLineOnly.State);
		}

		#endregion Table settings load/save
		
		#region Initialize grid
		
		private void InitializeGrid()
		{
			// Runs before the data source is set, so the row template already has the right height
			// mode when rows are created.
			UpdateRowHeightMode();
			messageGrid.BeginInit();
			try
			{
				foreach (Xceed.Grid.Row row in messageGrid.FixedHeaderRows)
				{
					if (row is GroupByRow)
					{
						row.Visible = false;
					}
				}
				// The detail template is added before the data source is set, so top-level rows
				// are created with a collapsed nested grid.
				messageGrid.DetailGridTemplates.Add(CreateDetailGrid());
				messageGrid.CellViewerManagerMapping.Add(typeof(Severity),
				                                         new SeverityCellViewerManager());
				// The same row and column handlers are attached to every nested level in
				// CreateDetailGrid.
				messageGrid.AddingDataRow += OnAddingDataRow;
				messageGrid.ColumnAdded += OnColumnAdded;

				messageGrid.DataSource = DisposableSingleton<ErrorManager>.Instance.List;
				DisposableSingleton<ErrorManager>.Instance.List.ListChanged += OnListChanged;
			}
			finally
			{
				messageGrid.EndInit();
			}
		}
		
		private void OnListChanged(object sender, ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				// Only changes that alter the number of messages refresh the caption; other change
				// types leave it as it is.
				case ListChangedType.Reset:
				case ListChangedType.ItemAdded:
				case ListChangedType.ItemDeleted:
					UpdateCaptionText();
					break;
			}
		}
		
		#endregion Initialize grid

		#region Actions

		private void CreateActions()
		{
			// The grid's own tree actions are placed in a separate group so they appear apart from
			// the error actions in the menu.
			ActionGroup gridTreeActions = new ActionGroup(null) {IsSeparated = true};
			gridTreeActions.AddAction(messageGrid.TreeActions, true);

			// One action instance serves both the Ctrl+C shortcut and the context menu, and
			// errorsSelected enables it in both places.
			Action copyAction = new DelegateAction("ErrorView.CopySelectedErrors", "Copy selected errors", errorsSelected, OnCopySelectedErrors) { Shortcut = Keys.C | Keys.Control, Image = global::RENNOTIX.Apps.Editor.View.Errors.Properties.Resources.CopyHS };
			shortCutGroup.InsertAction(copyAction);
			
			gridContextMenuGroup.AddAction(gridTreeActions, true);
			gridContextMenuGroup.AddAction(new DelegateAction("ErrorView.RefreshErrors", "Refresh Entity Errors", null, OnRefreshErrors) { Description = "Refreshes Error Browser contents." }, true);
			gridContextMenuGroup.AddAction(copyAction, true);
			// This toggle has no handler of its own; its checked state is the showFirstLineOnly
			// condition, whose Changed event drives the row heights.
			gridContextMenuGroup.AddAction(new ActionGroup(null, new Action[] { new DelegateAction(null, "Show First Line Only", true, Condition.True, null) { CheckedCondition = showFirstLineOnly } }) { IsSeparated = true }, true);
		}

		private void OnCopySelectedErrors(Action a)
		{
			StringBuilder buf = new StringBuilder();
			foreach (Xceed.Grid.Row row in messageGrid.SelectedRows)
			{
				// A row under a selected ancestor is skipped because WriteMessage already writes
				// all inner messages recursively, so copying it as well would duplicate the text.
				if (!HasSelectedAncestor(row))
				{
					DataRow dataRow = row as DataRow;
					if (dataRow != null)
					{
						ErrorMessage message = (ErrorMessage)dataRow.SourceObject;
						WriteMessage(buf, message, "");
					}
				}
			}
			
			ClipboardUtil.SafeSetText(this, buf.ToString());
		}

		private void OnRefreshErrors( Action a )
		{
			DisposableSingleton<ErrorManager>.Instance.ValidateScene();
		}
		
		#endregion Actions
		
		/// <summary>
		/// Walks up through each nested grid's parent data row; the top-level grid has no parent
		/// row, which ends the recursion with false.
		/// </summary>
		private static bool HasSelectedAncestor(Row row)
		{
			if (row.ParentGrid == null)
			{
				return false;
			}
			DataRow dataRow = row.ParentGrid.ParentDataRow;
			if (dataRow == null)
			{
				return false;
			}
			return dataRow.IsSelected || HasSelectedAncestor(dataRow);
		}
		
		/// <summary>
		/// Each message becomes a severity and timestamp line, a "subject: description" line and a
		/// blank line. Inner messages follow with four more spaces of indent per level, so a
		/// grandchild's lines start with eight spaces.
		/// </summary>
		private static void WriteMessage(StringBuilder buf, ErrorMessage message, string indent)
		{
			buf.Append(indent);
			buf.Append(message.Severity);
			buf.Append(" ");
			// The time is written to hundredths of a second.
			buf.Append(message.CreateTime.ToString("yyyy-MM-dd HH:mm:ss.ff"));
			buf.Append("\r\n");

			buf.Append(indent);
			buf.Append(message.SubjectName);
			buf.Append(": ");
			buf.Append(message.Description);
			buf.Append("\r\n");
			buf.Append("\r\n");

			foreach (ErrorMessage subMessage in message.InnerMessages)
			{
				WriteMessage(buf, subMessage, indent + "    ");
			}
		}
		
		private void messageGrid_DataSourceChanged(object sender, EventArgs e)
		{
			if (messageGrid.DataSource != null)
			{
				// The pending layout is applied once, then the handler removes itself, and the
				// field is cleared so SaveSettings starts saving the live layout.
				initialColumnSettings.Apply(messageGrid);
				initialColumnSettings = null;
				messageGrid.DataSourceChanged -= messageGrid_DataSourceChanged;
			}
		}
		
		#region Detail rows
		
		private Xceed.Grid.DetailGrid CreateDetailGrid()
		{
			// The template starts collapsed with an empty list; OnCollapsedChanged supplies the
			// real inner messages when it is first expanded.
			Xceed.Grid.DetailGrid detailGridTemplate =
				new Xceed.Grid.DetailGrid
					{
						DataSource = new List<ErrorMessage>(),
						Collapsed = true,
						AllowCellNavigation = false,
					};
			detailGridTemplate.BottomMargin.Height = 1;
			detailGridTemplate.TopMargin.Height = 1;
			detailGridTemplate.CollapsedChanged += OnCollapsedChanged;
			detailGridTemplate.AddingDataRow += OnAddingDataRow;
			detailGridTemplate.ColumnAdded += OnColumnAdded;
			return detailGridTemplate;
		}

		private void OnColumnAdded(object sender, ColumnAddedEventArgs e)
		{
			DetailGrid detailGrid = e.Column.ParentGrid;
			DetailGrid parentGrid = detailGrid.ParentGrid;
			// A nested grid takes the width of the parent grid's column with the same field name,
			// so the levels stay aligned. Only the top-level grid, which has no parent, gets the
			// 250, 250 and 50 defaults.
			if (parentGrid != null && parentGrid.Columns.IndexOf(e.Column.FieldName) != -1)
			{
				// Do not change size in detail grids
				e.Column.Width = parentGrid.Columns[e.Column.FieldName].Width;
			}
			else if (e.Column.FieldName == "SubjectName")
			{
				e.Column.Width = 250;
			}
			else if (e.Column.FieldName == "Description")
			{
				e.Column.Width = 250;
			}
			else if (e.Column.FieldName == "Severity")
			{
				// Sorting Severity descending puts the most severe messages first.
				e.Column.SortDirection = SortDirection.Descending;
				e.Column.Width = 50;
			}
			e.Column.WidthChanged += OnColumnWidthChanged;

			DataRow template = detailGrid.DataRowTemplate;
			// The double-click handler is attached to the row template's cell at this column
			// index, the cell from which the grid builds its rows.
			DataCell templateCell = (DataCell)template.Cells[e.Column.Index];
			templateCell.DoubleClick += OnCellDoubleClick;
		}

		private void OnColumnWidthChanged(object sender, EventArgs e)
		{
			// When a column is resized, update all the detail grids
			Xceed.Grid.Column column = (Xceed.Grid.Column)sender;
			// The update starts at the top-level grid and sets the width by column index at every
			// level, including the grid that raised the event. This relies on all levels having
			// the same columns in the same order.
			SetColumnWidthRecursively(messageGrid.AsDetailGrid(), column.Index, column.Width);
		}
		
		/// <summary>
		/// The traversal is depth first and only reaches nested grids that already exist on data
		/// rows.
		/// </summary>
		private static void SetColumnWidthRecursively(DetailGrid grid, int columnIndex, int columnWidth)
		{
			grid.Columns[columnIndex].Width = columnWidth;
			foreach (DataRow dataRow in grid.DataRows)
			{
				foreach (DetailGrid childGrid in dataRow.DetailGrids)
				{
					SetColumnWidthRecursively(childGrid, columnIndex, columnWidth);
				}
			}
		}

		private static void OnAddingDataRow(object sender, AddingDataRowEventArgs e)
		{
			ErrorMessage errorMessage = (ErrorMessage)e.DataRow.SourceObject;
			// A single MoveNext is enough to tell whether any inner message exists, without
			// counting them all.
			bool hasInnerMessages = errorMessage.InnerMessages.GetEnumerator().MoveNext();

			// Always set this, otherwise the template's value might get used and the http://grid.xceedsoft.com/detail.aspx?ID=2511 bug occurs
			e.DataRow.ShowPlusMinus = hasInnerMessages ? ShowPlusMinus.NotCollapsedForNewRow : ShowPlusMinus.NotVisible;
		}

		private void OnCollapsedChanged(object sender, EventArgs e)
		{
			DetailGrid detailGrid = (DetailGrid)sender;
			// The Tag marks a nested grid that has already been filled, so later expansions keep
			// the existing rows instead of rebinding.
			if (!detailGrid.Collapsed && detailGrid.Tag == null)
			{
				// Lazily load row contents
				if (detailGrid.DetailGridTemplates.Count == 0)
				{
					// The template for the next nesting level is added only when this level is
					// first expanded, which keeps deep message trees from building grids nobody
					// opens.
					detailGrid.DetailGridTemplates.Add(CreateDetailGrid());
					detailGrid.UpdateDetailGrids();
				}
				ErrorMessage errorMessage = (ErrorMessage)detailGrid.ParentDataRow.SourceObject;
				// The grid is bound to a copied list, so it shows the inner messages as they were
				// at first expansion.
				detailGrid.DataSource = new List<ErrorMessage>(errorMessage.InnerMessages);
				detailGrid.Tag = "Populated!";
			}
		}
		
		#endregion Detail rows
		
		private void UpdateCaptionText()
		{
			StringBuilder buf = new StringBuilder();
			int warningCount = errorBrowser.GetErrorCount(Severity.Warning);
			int errorCount = errorBrowser.GetErrorCount(Severity.Error);
			// Examples: 0 errors and 0 warnings give "Errors", 3 errors give "Errors (3)", 2
			// warnings alone give "Warnings (2)", and both give "Errors (3) Warnings (2)".
			if (errorCount == 0 && warningCount == 0)
			{
				buf.Append("Errors");
			}
			else
			{
				if (errorCount > 0)
				{
					buf.AppendFormat("Errors ({0})", errorCount);
				}
				if (warningCount > 0)
				{
					// A leading space is added only when the error part was written before it.
					buf.AppendFormat(errorCount == 0 ? "Warnings ({0})" : " Warnings ({0})", warningCount);
				}
			}
			this.Text = buf.ToString();
		}
		
		private void errorManager_Instance_List_Initializing(object sender, EventArgs e)
		{
			// Paired with the Initialized handler, so the grid stays in BeginInit while the list
			// is reloaded in bulk.
			messageGrid.BeginInit();
		}

		private void errorManager_Instance_List_Initialized(object sender, EventArgs e)
		{
			messageGrid.EndInit();
			
			UpdateCaptionText();
		}

		private void OnCellDoubleClick(object sender, EventArgs e)
		{
			DataCell cell = (DataCell)sender;
			DataRow dataRow = (DataRow)cell.ParentRow;
			ErrorMessage errorMessage = (ErrorMessage)dataRow.SourceObject;
			// call GoTo only if the object is the unique one
			List<object> refs = new List<object>(ErrorReferenceParser.GetReferences(errorMessage));
			// With no parsed references, the view goes straight to the subject. Otherwise it opens
			// a jump list with the subject first and the references after it.
			if (refs.IsEmpty())
			{
				DisposableSingleton<ErrorManager>.Instance.GoTo(errorMessage.Subject);
			}
			else
			{
				refs.Insert(0, errorMessage.Subject);
				jumpList.DataSource = refs;
				jumpList.Show();
			}
		}
		
		private void showFirstLineOnly_Changed(Condition sender)
		{
			UpdateRowHeightMode();
		}
		
		private void gridContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			// The hovered cell is selected before the menu opens, so the selection-dependent copy
			// entry reflects the row under the pointer.
			messageGrid.SelectHoveredCell();
		}

		private void messageGrid_SelectedRowsChanged(object sender, CollectionChangeEventArgs e)
		{
			errorsSelected.Value = messageGrid.SelectedRows.Count == 0 ? false : true;
		}

		private void UpdateRowHeightMode()
		{
			messageGrid.BeginInit();
			try
			{
				// Fixed height shows only the first line of each row, while Automatic grows rows
				// to fit multi-line descriptions.
				AutoHeightMode newAutoHeightMode = showFirstLineOnly.Value ? AutoHeightMode.Fixed : AutoHeightMode.Automatic;
				messageGrid.DataRowTemplate.AutoHeightMode = newAutoHeightMode;
				// Setting the template covers rows created later; the recursive pass updates rows
				// that already exist, including rows in nested grids.
				UpdateDataRowsAutoHeightModeRecursively(messageGrid.DataRows, newAutoHeightMode);
			}
			finally
			{
				messageGrid.EndInit();
			}
		}

		private static void UpdateDataRowsAutoHeightModeRecursively(DataRowList dataRows, AutoHeightMode newAutoHeightMode)
		{
			foreach (DataRow dataRow in dataRows)
			{
				dataRow.AutoHeightMode = newAutoHeightMode;
				foreach (DetailGrid childGrid in dataRow.DetailGrids)
				{
					UpdateDataRowsAutoHeightModeRecursively(childGrid.DataRows, newAutoHeightMode);
				}
			}
		}
	}
}
