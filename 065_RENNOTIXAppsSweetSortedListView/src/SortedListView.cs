using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Linq;
using RENNOTIX.Tools.Base;
using SortableListView.Properties;

namespace RENNOTIX.Apps.Sweet.SortedListView
{
	// A Sortable ListView is a normal WinForms ListView with the added ability to sort items by
	// column when the column header is clicked, and also some helper functions for inserting
	// data into the ListView easily. The sorting functionality relies on using an AlphaNumericComparer
	// object as the tag of each ColumnHeader that needs to be sortable - this object is directly
	// assigned to the ListViewItemSorter when a column is clicked. By using this method, the columns
	// themselves can also sort the items.
	public class SortedListView : ListView
	{
		//
		// Wndproc stuff to get notifications on column resizes/moves
		//
		const int HDN_FIRST = -300;                 //          First Header 
		const int HDN_ENDTRACKA = (HDN_FIRST - 7);  // -307     End divider tracking 
		const int HDN_ENDTRACKW = (HDN_FIRST - 27); // -327     
		const int HDN_ENDDRAG = (HDN_FIRST - 11);   // -311     Drag End
		const int WM_NOTIFY = 0x004e;               // Windows Message Notify

		// Scroll info constants
		const int SBS_HORZ = 0;
		const int SIF_RANGE = 1;
		const int SIF_PAGE = 2;
		const int SIF_POS = 4;

		#region Public Structures

		public struct NMHDR
		{
			// http://msdn.com/library/en-us/shellcc/platform/commctls/common/structures/nmhdr.asp
			public IntPtr hwndFrom;
			public int idFrom;
			public int code;                         // NM_ code
		}
		#endregion
		#region Private Structures

		private struct ScrollInfoStruct
		{
			public int cbSize;
			public int fMask;
			public int nMin;
			public int nMax;
			public int nPage;
			public int nPos;
			public int nTrackPos;
		}
		#endregion
		#region Public Types

		public delegate void SubitemChangedHandler(ListViewItem item, string columnName);
		public delegate void ColumnResizedHandler();
		public delegate void ColumnMovedHandler();

		public enum EditorType
		{
			Number, Text, TextReadOnly, List, Rtf, Checkbox
		}
		#endregion
		#region Designer

		private IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			View = View.Details;
			GridLines = true;
			MultiSelect = true;
			HeaderStyle = ColumnHeaderStyle.Clickable;
			FullRowSelect = true;
			AllowColumnReorder = true;
			Font = new Font("Arial Unicode MS", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
		}
		#endregion
		#region Constructors

		public SortedListView()
		{
			InitializeComponent();
			DoubleBuffered = true;
			ColumnClick += new ColumnClickEventHandler(SortableListView_ColumnClick);
			DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(SortableListView_DrawColumnHeader);
			MouseDoubleClick += new MouseEventHandler(SortableListView_MouseDoubleClick);
			SelectedIndexChanged += new EventHandler(SortableListView_SelectedIndexChanged);

			m_MagnifyGlassButton.FlatAppearance.BorderSize = 0;
			m_MagnifyGlassButton.BackColor = Color.Transparent;
			m_MagnifyGlassButton.FlatStyle = FlatStyle.Flat;
			var image = Resources.Magnify;
			image.MakeTransparent(Resources.Magnify.GetPixel(1, 1));
			m_MagnifyGlassButton.Image = image;
			m_MagnifyGlassButton.Size = new Size(14, 14);
			MouseMove += new MouseEventHandler(SortableListView_MouseMove);
			m_MagnifyGlassButton.Click += new EventHandler(m_MagnifyGlassButton_Click);

			m_MultiLineEditor = new MultiLineEditor(this);
		}
		public void SetItemText(string text)
		{
			ApplyValuesToSubitems(text, false);
			m_currentlyEditedColumn = null;
			m_currentlyEditedItems.Clear();
		}
		public void SetItemRichText(string text)
		{
			ApplyValuesToSubitems(text, true);
			m_currentlyEditedColumn = null;
			m_currentlyEditedItems.Clear();
		}
		public void CancelMultiLineEdit()
		{
			m_currentlyEditedColumn = null;
			m_currentlyEditedItems.Clear();
		}
		#endregion
		#region Event Handlers

		void m_MagnifyGlassButton_Click(object sender, EventArgs e)
		{
			// Uses the subitem that MouseMove last showed the button for, which it does only for
			// selected rows with a text or rich-text editor.
			int columnIndex = (currentSubItem.Tag as SubItemInfo).ColumnIndex;
			m_currentlyEditedColumn = Columns[columnIndex];
			foreach (ListViewItem item in SelectedItems)
			{
				// The edited items stay listed until SetItemText, SetItemRichText or
				// CancelMultiLineEdit clears them after the dialog.
				m_currentlyEditedItems.Add(item);
			}

			SubItemInfo info = (SubItemInfo)currentSubItem.Tag;
			if (info.RichText != null)
			{
				m_MultiLineEditor.SetRichText(info.RichText);
			}
			else
			{
				m_MultiLineEditor.SetText(currentSubItem.Text);
			}
			m_MultiLineEditor.ShowDialog();
		}
		void SortableListView_MouseMove(object sender, MouseEventArgs e)
		{
			if (m_displayedEditor != null)
			{
				m_MagnifyGlassButton.Hide();
				return;
			}

			var hitTestInfo = HitTest(e.X, e.Y);
			ListViewItem item = hitTestInfo.Item;
			if (item == null || !item.Selected)
			{
				m_MagnifyGlassButton.Hide();
				return;
			}
			ListViewItem.ListViewSubItem subItem = hitTestInfo.SubItem;
			if (subItem == null)
			{
				m_MagnifyGlassButton.Hide();
				return;
			}

			// each subitem stores a tag
			if (subItem.Tag == null)
			{
				// The button stays where it was when the hovered subitem has no SubItemInfo tag.
				return;
			}

			// use the tag to determine the column name
			int columnIndex = (subItem.Tag as SubItemInfo).ColumnIndex;
			string columnName = Columns[columnIndex].Text;
			if (!m_controlByColumnName.ContainsKey(columnName))
			{
				return;
			}

			Control control = m_controlByColumnName[columnName];
			CheckBox cb = control as CheckBox;
			ComboBox combo = control as ComboBox;
			// Checkbox and list editors get no pop-up multi-line editor.
			if (cb != null
				|| combo != null)
			{
				return;
			}

			// The button is placed on the parent so it can float over the list's cells.
			currentSubItem = subItem;
			m_MagnifyGlassButton.Parent = Parent;
			m_MagnifyGlassButton.Show();
			m_MagnifyGlassButton.Top = subItem.Bounds.Top + 2;
			m_MagnifyGlassButton.Left = GetLeftForColumn(columnIndex) + Columns[columnIndex].Width - m_MagnifyGlassButton.Width + 2;
			m_MagnifyGlassButton.BringToFront();
		}
		// Redirect focus from the embedded editor to the main listview
		void SortableListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			ForceUnfocusEditor();
		}
		// Show the editor for double-clicked sub items
		void SortableListView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			var hitTestInfo = HitTest(e.X, e.Y);
			ListViewItem item = hitTestInfo.Item;
			if (item == null)
			{
				return;
			}
			ListViewItem.ListViewSubItem subItem = hitTestInfo.SubItem;
			// A subitem without a SubItemInfo tag (a row its owner filled itself) has no editor.
			if (subItem == null || subItem.Tag == null)
			{
				return;
			}
			ShowEditor(subItem);
		}
		// Draw the sort arrow for the specified column. This paints over the column name
		// which is a bit cheeky - but is the only way I could get it to work as a column header
		// renderer didn't change per-column, and using an OwnerDraw ColumnHeader seemed overkill.
		void SortableListView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
		{
			// Get the text alignment correct for centered and right-aligned
			using (var sf = new StringFormat())
			{
				switch (e.Header.TextAlign)
				{
					case HorizontalAlignment.Center:
						sf.Alignment = StringAlignment.Center;
						break;
					case HorizontalAlignment.Right:
						sf.Alignment = StringAlignment.Far;
						break;
				}

				// Make sure each redraw doesn't render text darker and darker
				e.DrawBackground();
				using (var font = new Font(Font, FontStyle.Regular))
				{
					e.Graphics.DrawString(e.Header.Text, font, Brushes.Black, e.Bounds, sf);
				}
			}

			// If we are drawing the header for the column by which we are currently sorted,
			// draw in an ascending/descending symbol.
			var comparer = ((ListView)sender).Columns[e.ColumnIndex].Tag as AlphaNumericComparer;
			if (comparer == null)
			{
				return;
			}

			if (comparer.Ascending)
			{
				// The symbol goes 20 pixels left of the header's right edge and can overlap
				// right-aligned header text.
				e.Graphics.DrawString("^", new Font(Font, FontStyle.Bold), Brushes.DarkGray, e.Bounds.Right - 20, e.Bounds.Top);
			}
			else
			{
				e.Graphics.DrawString("V", new Font(Font, FontStyle.Bold), Brushes.DarkGray, e.Bounds.Right - 20, e.Bounds.Top);
			}
		}
		// Flip the sort direction of the column and sort the items by it
		public void SortColumn(int columnIndex)
		{
			var listView = this;
			var oldCursor = Cursor;
			Cursor = Cursors.WaitCursor;

			// No comparer? This column isnt sortable!
			var comparer = (AlphaNumericComparer)listView.Columns[columnIndex].Tag;
			if (comparer == null)
			{
				Cursor = oldCursor;
				return;
			}

			// The direction flips before sorting, so the first click on a column whose comparer
			// starts descending sorts it ascending.
			comparer.Ascending = !comparer.Ascending;
			// Assigning the same sorter again does not re-sort, so Sort is called explicitly when
			// this column is already the active sorter.
			if (listView.ListViewItemSorter == comparer)
			{
				// Forces a resort of the control
				listView.Sort();
			}
			else
			{
				// Setting a new ListViewItemSorter makes the control sort at once.
				listView.ListViewItemSorter = (IComparer)listView.Columns[columnIndex].Tag;
			}

			Cursor = oldCursor;
		}
		void SortableListView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			var listView = (ListView)sender;
			SortColumn(e.Column);
		}
		#endregion
		#region SafeNativeMethods
		// http://pinvoke.net/default.aspx/user32.GetScrollInfo
		[DllImport("user32.dll", SetLastError = true)]
		static extern int GetScrollInfo(IntPtr hWnd, int n, ref ScrollInfoStruct lpScrollInfo);
		#endregion
		#region Public Methods

		public void SetListComparers()
		{
			foreach (ColumnHeader hdr in Columns)
			{
				// Each column gets its own comparer keyed by its index, so sort direction is
				// tracked per column.
				hdr.Tag = new AlphaNumericComparer(hdr.Index);
			}
		}
		// Insert the subitem into the passed parent item at the specified index. The subitem's tag is
		// replaced by a SubItemInfo holding the original tag, the column index, the rich text and the
		// validation function.
		public ListViewItem.ListViewSubItem InsertSubItem(
			ListViewItem parentItem,
			ListViewItem.ListViewSubItem subItem,
			int index,
			string richText = null,
			Func<string, IEnumerable<string>, string> validationFunc = null)
		{
			var info = new SubItemInfo
			{
				Tag = subItem.Tag,
				ColumnIndex = index,
				RichText = richText,
				Validator = validationFunc,
			};
			// The caller's tag is kept inside SubItemInfo; code that reads subItem.Tag afterwards
			// gets the SubItemInfo.
			subItem.Tag = info;
			parentItem.SubItems.Insert(index, subItem);

			return subItem;
		}
		public ListViewItem.ListViewSubItem AddSubItem(ListViewItem parentItem, string name, string subItemText, Func<string, IEnumerable<string>, string> validationFunc = null)
		{
			ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem(parentItem, subItemText);
			subItem.Name = name;
			return AddSubItem(parentItem, subItem, validationFunc);
		}
		public ListViewItem.ListViewSubItem AddSubItem(ListViewItem parentItem, ListViewItem.ListViewSubItem subItem, Func<string, IEnumerable<string>, string> validationFunc = null)
		{
			// Appending at Count makes the subitem index equal the column index only when the item
			// already holds one subitem per earlier column.
			int index = parentItem.SubItems.Count;
			return InsertSubItem(parentItem, subItem, index, validationFunc: validationFunc);
		}
		// The passed array is a parallel array to the columns list, and contains the index of the column that should
		// appear in the relevant position. So { 3, 0, 1, 2 } means column 3 should be index 0, column 0 index 1, etc.
		public void SetColumnOrder(int[] columnOrder)
		{
			// sort columns by column order
			SortedDictionary<int, ColumnHeader> orderedColumns = new SortedDictionary<int, ColumnHeader>();

			int index = 0;
			foreach (ColumnHeader ch in Columns)
			{
				int order = 0;
				for (order = 0; order < Columns.Count; ++order)
				{
					// For column number index, order becomes the position in columnOrder holding
					// that index. If index is absent, order runs to columnOrder.Length (or
					// Columns.Count), so several missing columns share that key and only the last
					// one is kept in orderedColumns.
					if (order >= columnOrder.Length || columnOrder[order] == index)
					{
						break;
					}
				}

				// Duplicate values in columnOrder leave later positions unmatched, so their
				// columns fall into the same overflow key as missing ones.
				orderedColumns[order] = ch;
				++index;
			}

			// set display orders
			foreach (var pair in orderedColumns)
			{
				// A key equal to Columns.Count comes from a column missing in columnOrder; such
				// columns keep their current DisplayIndex.
				if (pair.Key >= 0 && pair.Key < Columns.Count)
				{
					pair.Value.DisplayIndex = pair.Key;
				}
			}
		}
		public int[] GetColumnOrder()
		{
			var order = new int[Columns.Count];
			int index = 0;
			foreach (ColumnHeader ch in Columns)
			{
				// Entry i holds the display position of column i, which is the inverse of the
				// array SetColumnOrder takes. For {3, 0, 1, 2} passed in, this returns {1, 2, 3,
				// 0}.
				order[index] = ch.DisplayIndex;
				++index;
			}
			return order;
		}
		#endregion
		#region Overrides

		// Use normal notifcation to fire notification to resize columns
		protected override void WndProc(ref Message m)
		{
			// The base handler runs first so the header control has finished the resize or drag
			// before ColumnResized or ColumnMoved listeners read column widths or display indices.
			base.WndProc(ref m);
			if (m.Msg == WM_NOTIFY)
			{
				// WM_NOTIFY carries an NMHDR pointer in lParam; only the code field is read, so
				// notifications from any child, not just the header, are matched by code alone.
				var hdr = (NMHDR)m.GetLParam(typeof(NMHDR));
				if (hdr.code == HDN_ENDTRACKA ||
					hdr.code == HDN_ENDTRACKW)
				{
					OnColumnResized();
				}
				else if (hdr.code == HDN_ENDDRAG)
				{
					OnColumnMoved();
				}
			}
		}
		#endregion
		#region Column Editors

		// Specifies whether a column has an EditorControl
		public bool IsColumnEditable(string columnName)
		{
			return m_controlByColumnName.ContainsKey(columnName);
		}
		// Specifies whether the listview has the specified control as part of the editing process
		public bool HasEditorControl(Control control)
		{
			return m_controlByColumnName.ContainsValue(control);
		}
		// Use the specified type of control to load values into a column when it is edited.
		public void SetEditorForColumn(string columnName, EditorType editorType)
		{
			// remove existing control
			if (m_controlByColumnName.ContainsKey(columnName))
			{
				// The old editor is hidden and dropped from the map but stays a child of this
				// control.
				m_controlByColumnName[columnName].Hide();
				m_controlByColumnName.Remove(columnName);
			}

			Control editor = null;
			switch (editorType)
			{
				case EditorType.List:
					var list = new ComboBox();
					list.DropDownStyle = ComboBoxStyle.DropDownList;
					editor = list;
					break;

				case EditorType.Number:
				case EditorType.Text:
					var txt = new TextBox();
					txt.Multiline = true;
					txt.KeyDown += new KeyEventHandler(EditorTextBox_KeyDown);
					editor = txt;
					break;

				case EditorType.Rtf:
					var rtbox = new RichTextBox();
					rtbox.Multiline = true;
					rtbox.KeyDown += new KeyEventHandler(EditorTextBox_KeyDown);
					editor = rtbox;
					break;

				case EditorType.Checkbox:
					var cb = new CheckBox();
					cb.CheckedChanged += new EventHandler(EditorCheckBox_CheckedChanged);
					editor = cb;
					break;

				// Without a control, IsColumnEditable reports false and double-clicks do nothing
				// for this column.
				case EditorType.TextReadOnly:	// we don't assign a control for this
					break;

				default:
					G2Debug.Assert(false, "Missing case in switch");
					break;
			}

			if (editor != null)
			{
				editor.LostFocus += new EventHandler(Editor_LostFocus);
				m_controlByColumnName.Add(columnName, editor);
				// Editors are children of the list so their bounds are in the list's client
				// coordinates.
				editor.Parent = this;
				editor.Visible = false;
				editor.CausesValidation = true;
				editor.Validating += new CancelEventHandler(Editor_Validating);
				editor.Validated += new EventHandler(Editor_Validated);
			}
		}

		// to unfocus the editor we give the listview focus
		void ForceUnfocusEditor()
		{
			if (m_displayedEditor != null
				&& m_displayedEditor.Focused)
			{
				Focus();
			}
		}
		void Editor_Validating(object sender, EventArgs e)
		{
		}
		void Editor_Validated(object sender, EventArgs e)
		{
			// Validation fires when focus leaves the editor, which is how Enter, Escape and row
			// selection changes end an edit; all of them apply the value, Escape included.
			// Closing the form validates the hidden editors too; only the shown one is applied.
			if (sender != m_displayedEditor)
			{
				return;
			}
			ApplyEditor();
			CloseEditor();
		}
		void Editor_LostFocus(object sender, EventArgs e)
		{
		}

		void EditorTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.Return || e.KeyData == Keys.Return)
			{
				// SuppressKeyPress keeps Enter from inserting a newline into the multiline box.
				e.SuppressKeyPress = true;
				ForceUnfocusEditor();
			}
			else if (e.KeyData == Keys.Escape)
			{
				ForceUnfocusEditor();
			}
		}
		void EditorCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Checkbox edits apply at once on every toggle of the shown editor; ShowEditor sets
			// Checked from the subitem text before it records the editor as shown.
			if (sender != m_displayedEditor)
			{
				return;
			}
			ApplyEditor();
		}
		public void RegisterEditorValues<T>(string columnName, ICollection<T> values)
		{
			// no editor for the specified column name?
			if (!m_controlByColumnName.ContainsKey(columnName))
			{
				return;
			}

			Control ctl = m_controlByColumnName[columnName];
			if (!(ctl is ComboBox))
			{
				return;
			}

			ComboBox combo = (ComboBox)ctl;
			combo.Items.Clear();
			foreach (T obj in values)
			{
				combo.Items.Add(obj);
			}
		}
		// Display the editor for a given subitem. This is done automatically on double click.
		void ShowEditor(ListViewItem.ListViewSubItem subItem)
		{
			if (m_displayedEditor != null)
			{
				// Closing without applying drops any pending edit of the previous editor.
				CloseEditor();
			}
			m_MagnifyGlassButton.Hide();

			// each subitem stores a tag
			// use the tag to determine the column name
			var info = subItem.Tag as SubItemInfo;
			G2Debug.AssertNotNull(info, "subItem's Tag is wrong");

			int columnIndex = info.ColumnIndex;
			string columnName = Columns[columnIndex].Text;

			// there's no editor for this column
			if (!m_controlByColumnName.ContainsKey(columnName))
			{
				return;
			}

			Control control = m_controlByColumnName[columnName];
			control.Bounds = subItem.Bounds;

			// The subitem bounds give the row position; left and width come from the column so the
			// editor lines up with the header even after reordering and scrolling.
			control.Left = GetLeftForColumn(columnIndex);
			control.Top -= 2;
			control.Width = Columns[columnIndex].Width;
			control.Height += 4;

			string richText = info.RichText;
			if (richText != null)
			{
				(control as RichTextBox).Rtf = richText;
				control.Height += 4;
			}
			else
			{
				var checkBox = control as CheckBox;
				if (checkBox != null)
				{
					bool ischecked = false;
					// Text that doesn't parse as a boolean leaves the checkbox in its previous
					// state.
					if (bool.TryParse(subItem.Text, out ischecked))
					{
						checkBox.Checked = ischecked;
					}
				}
				else
				{
					control.Text = subItem.Text;
				}
			}

			control.Show();
			control.BringToFront();
			// Mono's BringToFront stacks a list's child under the list's own item area; the layout
			// that EndUpdate makes stacks the shown children over it.
			BeginUpdate();
			EndUpdate();
			control.Focus();

			// Drop down a listbox
			if (control is ComboBox)
			{
				((ComboBox)control).DroppedDown = true;
			}

			// Editing targets every selected row, not just the one under the cursor, so one edit
			// writes the same value to the same column of all selected items.
			m_displayedEditor = control;
			m_currentlyEditedColumn = Columns[columnIndex];
			foreach (ListViewItem item in SelectedItems)
			{
				m_currentlyEditedItems.Add(item);
			}
		}

		public int GetLeftForColumn(int index)
		{
			// Calculate editor left to match header left
			int left = 0;
			// GetColumnOrder maps column index to display position; the columns shown left of
			// this one add up to its left edge.
			int[] order = GetColumnOrder();
			int i;
			for (i = 0; i < Columns.Count; ++i)
			{
				if (order[i] < order[index])
				{
					left += Columns[i].Width;
				}
			}

			var lParam = new ScrollInfoStruct();
			// 1 | 2 | 4 is SIF_RANGE | SIF_PAGE | SIF_POS; only nPos is used below.
			lParam.fMask = 1 | 2 | 4;
			// cbSize must be set before the call so the native side knows the struct layout it may
			// fill.
			lParam.cbSize = Marshal.SizeOf(lParam);
			// The horizontal scroll position is in pixels for a details-view list, so it is
			// subtracted straight from the summed widths.
			try
			{
				GetScrollInfo(Handle, SBS_HORZ, ref lParam);
			}
			catch (EntryPointNotFoundException)
			{
				// No user32 on this platform (Mono on X11): the rows' bounds start left of the list by
				// the scroll position.
				lParam.nPos = Items.Count > 0 ? -Items[0].Bounds.Left : 0;
			}

			// Take scrollbar positition into account - but only if we are scrolled away from the
			// top left
			if (left - lParam.nPos >= 0)
			{
				left -= lParam.nPos;
			}
			else
			{
				left = 0;
			}

			return left;
		}

		// Applies the value of the editor to the underlying subitem, triggering SubitemChanged
		// if the value changes.
		void ApplyEditor()
		{
			G2Debug.AssertNotNull(m_displayedEditor, "No editor active");
			RichTextBox richEditor = m_displayedEditor as RichTextBox;
			if (richEditor != null)
			{
				ApplyValuesToSubitems(((m_displayedEditor as RichTextBox).Rtf).Trim(), true);
				return;
			}
			CheckBox boolEditor = m_displayedEditor as CheckBox;
			if (boolEditor != null)
			{
				ApplyValuesToSubitems((((CheckBox)m_displayedEditor).Checked).ToString(), false);
				return;
			}
			ApplyValuesToSubitems(m_displayedEditor.Text.Trim(), false);
		}
		void CloseEditor()
		{
			if (m_displayedEditor == null)
			{
				return;
			}
			m_displayedEditor.Hide();
			m_displayedEditor = null;
			m_currentlyEditedItems.Clear();
		}
		#endregion
		#region Events

		public event SubitemChangedHandler SubitemChanged;
		protected void OnSubitemChanged(ListViewItem item, string columnName)
		{
			if (SubitemChanged != null)
			{
				SubitemChanged(item, columnName);
			}
		}
		public event ColumnResizedHandler ColumnResized;
		protected void OnColumnResized()
		{
			if (ColumnResized != null)
			{
				ColumnResized();
			}
		}
		public event ColumnMovedHandler ColumnMoved;
		protected void OnColumnMoved()
		{
			if (ColumnMoved != null)
			{
				ColumnMoved();
			}
		}
		#endregion
		#region Code-maintained stuff

		// Attaches a custom editor for editing subitems
		private Dictionary<string, Control> m_controlByColumnName = new Dictionary<string, Control>();
		// Editor attached to each listview.
		private Control m_displayedEditor;
		// Column we are currently editing
		private ColumnHeader m_currentlyEditedColumn;
		// The 'selected' items that we are  editing subitems for
		// Specific for multiselect editing, where all editors for the same row get the same value applied
		List<ListViewItem> m_currentlyEditedItems = new List<ListViewItem>();
		// Much display - very button
		Button m_MagnifyGlassButton = new Button();
		MultiLineEditor m_MultiLineEditor;
		// Most recently clicked sub item
		ListViewItem.ListViewSubItem currentSubItem;
		#endregion
		#region Helper Functions

		void ApplyValuesToSubitems(string value, bool richText)
		{
			try
			{
				// Iterates over a copy so handlers of SubitemChanged can change
				// m_currentlyEditedItems without breaking the loop.
				var currentItems = m_currentlyEditedItems.ToList();

				// Now apply the new values to the selected ones
				foreach (ListViewItem selectedItem in currentItems)
				{
					var curCol = m_currentlyEditedColumn;
					if (richText)
					{
						// A hidden RichTextBox turns the RTF into plain text; only plain text is
						// compared and stored in the subitem, and the RichText in SubItemInfo is
						// not updated.
						var temp = new RichTextBox();
						temp.Rtf = value;
						var richValue = temp;

						// Fire events for any changed items
						if (selectedItem.SubItems[curCol.Name].Text != richValue.Text)
						{
							selectedItem.SubItems[curCol.Name].Text = richValue.Text;
							OnSubitemChanged(selectedItem, curCol.Name);
						}
					}
					else
					{
						// Fire events for any changed items
						if (selectedItem.SubItems[curCol.Name].Text != value)
						{
							selectedItem.SubItems[curCol.Name].Text = value;
							OnSubitemChanged(selectedItem, curCol.Name);
						}
					}
				}
			}
			catch (InvalidOperationException)
			{
				// You can get this exception if the underlying collection changes - SecsItemEditForm has always
				// punched through to the main listview, but it's been corrected now, I believe. Catch this exception
				// anyway in case it crops up again.
			}
		}

		#endregion
		public class SubItemInfo
		{
			public object Tag { get; set; }
			public int ColumnIndex { get; set; }
			public string RichText { get; set; }
			public Func<string, IEnumerable<string>, string> Validator { get; set; }
		}
	}

	internal static class SafeNativeMethods
	{
		// http://pinvoke.net/default.aspx/user32/SendMessage.html
		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = false)]
		[return: MarshalAs(UnmanagedType.I4)]
		internal static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
	}
}
