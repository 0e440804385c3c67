// Stands in for the VisualHint SmartPropertyGrid property grid (VisualHint.SmartPropertyGrid):
// a categorized list of labelled, typed values built by id, edited in place, with a comments
// pane. Built on a plain WinForms DataGridView.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
	public class PropertyValue
	{
		readonly Property owner;
		object value;

		internal PropertyValue(Property owner, Type type, object value)
		{
			this.owner = owner;
			ValueType = type;
			this.value = value;
		}

		public Type ValueType { get; private set; }

		public object GetValue()
		{
			return value;
		}

		public void SetValue(object newValue)
		{
			value = newValue;
			owner.Changed();
		}
	}

	public class Property
	{
		Font font;
		Color foreColor;

		internal Property(PropertyGrid grid, int id, string label, bool isCategory, string comment)
		{
			Grid = grid;
			Id = id;
			Label = label;
			IsCategory = isCategory;
			Comment = comment;
		}

		internal PropertyGrid Grid { get; private set; }
		internal bool IsCategory { get; private set; }
		public int Id { get; private set; }
		public string Label { get; private set; }
		public string Comment { get; set; }
		public object Tag { get; set; }
		public PropertyValue Value { get; internal set; }

		public Font Font
		{
			get { return font; }
			set { font = value; Changed(); }
		}

		public Color ForeColor
		{
			get { return foreColor; }
			set { foreColor = value; Changed(); }
		}

		internal void Changed()
		{
			Grid.RefreshProperty(this);
		}
	}

	/// <summary>
	/// Points at one row of the grid, in display order; past the last row Property is null.
	/// </summary>
	public class PropertyEnumerator
	{
		internal readonly List<Property> Items;
		internal readonly int Index;

		internal PropertyEnumerator(List<Property> items, int index)
		{
			Items = items;
			Index = index;
		}

		public Property Property
		{
			get { return (Index >= 0 && Index < Items.Count) ? Items[Index] : null; }
		}

		public PropertyEnumerator MoveNext()
		{
			return new PropertyEnumerator(Items, Index + 1);
		}
	}

	public class PropertyVisibleDeepEnumerator : PropertyEnumerator
	{
		internal PropertyVisibleDeepEnumerator(List<Property> items, int index)
			: base(items, index)
		{
		}
	}

	public class PropertyChangedEventArgs : EventArgs
	{
		public PropertyChangedEventArgs(PropertyEnumerator propertyEnum)
		{
			PropertyEnum = propertyEnum;
		}

		public PropertyEnumerator PropertyEnum { get; private set; }
	}

	public class PropertyGrid : UserControl
	{
		public enum DisplayModes { Flat, Categorized, FlatSorted, CategorizedSorted }
		public enum EllipsisModes { None, TrailingText, LeadingText }
		public enum MultiSelectModes { No, Yes }
		public enum ReadOnlyVisuals { Disabled, Border, ReadOnlyFeel }
		public enum ToolTipModes { None, ComboHint, Always }

		readonly List<Property> items = new List<Property>();
		readonly DataGridView view = new DataGridView();
		readonly Label comments = new Label();
		int updateCount;
		bool filling;

		public event EventHandler<PropertyChangedEventArgs> PropertyChangedEvent;

		public PropertyGrid()
		{
			view.Dock = DockStyle.Fill;
			view.AllowUserToAddRows = false;
			view.AllowUserToDeleteRows = false;
			view.AllowUserToResizeRows = false;
			view.RowHeadersVisible = false;
			view.ColumnHeadersVisible = false;
			view.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			view.MultiSelect = false;
			view.Columns.Add("label", "Label");
			view.Columns.Add("value", "Value");
			view.Columns[0].ReadOnly = true;
			view.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			view.CellValueChanged += view_CellValueChanged;
			view.SelectionChanged += (s, e) => comments.Text = SelectedProperty == null ? "" : SelectedProperty.Comment;
			view.MouseUp += (s, e) => OnMouseUp(new MouseEventArgs(e.Button, e.Clicks, e.X + view.Left, e.Y + view.Top, e.Delta));
			comments.Dock = DockStyle.Bottom;
			Controls.Add(view);
			Controls.Add(comments);
		}

		public Color CommentsBackColor { get { return comments.BackColor; } set { comments.BackColor = value; } }
		public Color CommentsForeColor { get { return comments.ForeColor; } set { comments.ForeColor = value; } }
		public int CommentsHeight { get { return comments.Height; } set { comments.Height = value; } }
		public bool CommentsVisibility { get { return comments.Visible; } set { comments.Visible = value; } }
		public bool CommentsLock { get; set; }
		public DisplayModes DisplayMode { get; set; }
		public EllipsisModes EllipsisMode { get; set; }
		public Color GridBackColor { get { return view.BackgroundColor; } set { view.BackgroundColor = value; } }
		public Color GridDisabledForeColor { get; set; }
		public Color GridForeColor { get { return view.DefaultCellStyle.ForeColor; } set { view.DefaultCellStyle.ForeColor = value; } }
		public Color HighlightedTextColor { get { return view.DefaultCellStyle.SelectionForeColor; } set { view.DefaultCellStyle.SelectionForeColor = value; } }
		public Color SelectedBkgColor { get { return view.DefaultCellStyle.SelectionBackColor; } set { view.DefaultCellStyle.SelectionBackColor = value; } }
		public Color SelectedNotFocusedBkgColor { get; set; }
		public int LabelColumnWidth { get { return view.Columns[0].Width; } set { view.Columns[0].Width = value; } }
		public int LeftColumnWidth { get; set; }
		public MultiSelectModes MultiSelectMode { get; set; }
		public int PropertyVerticalMargin { get; set; }
		public ReadOnlyVisuals ReadOnlyVisual { get; set; }
		public bool ToolbarVisibility { get; set; }
		public ToolTipModes ToolTipMode { get; set; }
		/// <summary>While set, changes are not shown until it is cleared and EndUpdate runs.</summary>
		public bool NoRefresh { get; set; }

		public PropertyEnumerator FirstProperty
		{
			get { return new PropertyEnumerator(items, 0); }
		}

		public PropertyVisibleDeepEnumerator SelectedPropertyEnumerator
		{
			get
			{
				if (view.CurrentRow == null)
					return null;
				return new PropertyVisibleDeepEnumerator(items, view.CurrentRow.Index);
			}
		}

		Property SelectedProperty
		{
			get { return SelectedPropertyEnumerator == null ? null : SelectedPropertyEnumerator.Property; }
		}

		public void BeginUpdate()
		{
			updateCount++;
		}

		public void EndUpdate()
		{
			if (updateCount > 0)
				updateCount--;
			RefreshRows();
		}

		public void UpdateScrollBar()
		{
			view.PerformLayout();
		}

		public void Clear()
		{
			items.Clear();
			RefreshRows();
		}

		public PropertyEnumerator AppendRootCategory(int id, string label)
		{
			items.Add(new Property(this, id, label, true, ""));
			RefreshRows();
			return new PropertyEnumerator(items, items.Count - 1);
		}

		/// <summary>
		/// Adds a value row as the last child of the given category.
		/// </summary>
		public PropertyEnumerator AppendManagedProperty(PropertyEnumerator parent, int id, string label, Type valueType, object value, string comment)
		{
			Property property = new Property(this, id, label, false, comment);
			property.Value = new PropertyValue(property, valueType, value);
			int index = parent.Index + 1;
			while (index < items.Count && !items[index].IsCategory)
				index++;
			items.Insert(index, property);
			RefreshRows();
			return new PropertyEnumerator(items, index);
		}

		public PropertyEnumerator PropertyItemFromPoint(Point point, out Rectangle itemRect)
		{
			DataGridView.HitTestInfo hit = view.HitTest(point.X - view.Left, point.Y - view.Top);
			itemRect = Rectangle.Empty;
			if (hit.RowIndex < 0 || hit.RowIndex >= items.Count)
				return null;
			itemRect = view.GetRowDisplayRectangle(hit.RowIndex, false);
			return new PropertyVisibleDeepEnumerator(items, hit.RowIndex);
		}

		public void SelectProperty(PropertyVisibleDeepEnumerator propertyEnum)
		{
			if (propertyEnum != null && propertyEnum.Index >= 0 && propertyEnum.Index < view.Rows.Count)
				view.CurrentCell = view.Rows[propertyEnum.Index].Cells[0];
		}

		bool Updating
		{
			get { return NoRefresh || updateCount > 0; }
		}

		void RefreshRows()
		{
			if (Updating)
				return;
			filling = true;
			view.Rows.Clear();
			foreach (Property property in items)
			{
				int row = view.Rows.Add();
				FillRow(view.Rows[row], property);
			}
			filling = false;
		}

		internal void RefreshProperty(Property property)
		{
			int index = items.IndexOf(property);
			if (Updating || index < 0 || index >= view.Rows.Count)
				return;
			filling = true;
			FillRow(view.Rows[index], property);
			filling = false;
		}

		void FillRow(DataGridViewRow row, Property property)
		{
			row.Cells[0].Value = property.Label;
			row.Cells[1].Value = property.Value == null ? null : property.Value.GetValue();
			row.Cells[1].ReadOnly = property.IsCategory;
			row.DefaultCellStyle.Font = property.IsCategory ? new Font(Font, FontStyle.Bold) : property.Font;
			row.DefaultCellStyle.ForeColor = property.ForeColor;
		}

		void view_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (filling || e.ColumnIndex != 1 || e.RowIndex < 0 || e.RowIndex >= items.Count)
				return;
			Property property = items[e.RowIndex];
			if (property.IsCategory || property.Value == null)
				return;

			// The cell holds text; it is converted to the row's type, and a value that does not
			// convert puts the old value back.
			object cellValue = view.Rows[e.RowIndex].Cells[1].Value;
			object newValue;
			try
			{
				TypeConverter converter = TypeDescriptor.GetConverter(property.Value.ValueType);
				newValue = (cellValue == null || property.Value.ValueType.IsInstanceOfType(cellValue))
					? cellValue : converter.ConvertFrom(cellValue);
			}
			catch (Exception)
			{
				RefreshProperty(property);
				return;
			}
			property.Value.SetValue(newValue);
			if (PropertyChangedEvent != null)
				PropertyChangedEvent(this, new PropertyChangedEventArgs(new PropertyEnumerator(items, e.RowIndex)));
		}
	}
}
