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
		/// <summary>
		/// Look is only stored: FillRow never reads it, so a PropertyCheckboxLook changes nothing
		/// on screen in this stub. In SmartPropertyGrid, a look decides how the value is drawn.
		/// Here a checkbox shows only for a row whose feel is "checkbox".
		/// </summary>
		public PropertyLook Look { get; set; }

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
		PropertyFeel feel;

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
		internal Property Parent { get; set; }
		internal Attribute[] Attributes { get; set; }
		public PropertyGrid ParentGrid { get { return Grid; } }
		public PropertyFeel Feel
		{
			get { return feel; }
			set { feel = value; Changed(); }
		}
		public int Id { get; private set; }
		public string Label { get; private set; }
		public string Comment { get; set; }
		public object Tag { get; set; }
		public PropertyValue Value { get; internal set; }

		public Font Font
		{
			get { return font ?? Grid.Font; }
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

	/// <summary>How a value is edited in place, picked by name with PropertyGrid.GetRegisteredFeel.</summary>
	public class PropertyFeel
	{
		internal PropertyFeel(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>How a value is drawn.</summary>
	public class PropertyLook
	{
	}

	public class PropertyCheckboxLook : PropertyLook
	{
	}

	/// <summary>Names the control shown as a value's drop-down editor.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public class PropertyDropDownContentAttribute : Attribute
	{
		public PropertyDropDownContentAttribute(Type type)
		{
			Type = type;
		}

		public Type Type { get; private set; }
	}

	/// <summary>An in-place editor control; with RealtimeChange set, edits apply as they are made.</summary>
	public interface IInPlaceControl
	{
		bool RealtimeChange { get; set; }
	}

	public class InPlaceCtrlVisibleEventArgs : EventArgs
	{
		public InPlaceCtrlVisibleEventArgs(PropertyEnumerator propertyEnum, Control inPlaceCtrl)
		{
			PropertyEnum = propertyEnum;
			InPlaceCtrl = inPlaceCtrl;
		}

		public PropertyEnumerator PropertyEnum { get; private set; }
		public Control InPlaceCtrl { get; private set; }
	}

	/// <summary>Asks for the choices a "list" row offers; DisplayedValues stays null for the default ones.</summary>
	public class DisplayedValuesNeededEventArgs : EventArgs
	{
		public DisplayedValuesNeededEventArgs(PropertyEnumerator propertyEnum)
		{
			PropertyEnum = propertyEnum;
		}

		public PropertyEnumerator PropertyEnum { get; private set; }
		public object[] DisplayedValues { get; set; }
	}

	/// <summary>The button of an "editbutton" row was clicked; set PropertyChanged when the value changed.</summary>
	public class PropertyButtonClickedEventArgs : EventArgs
	{
		public PropertyButtonClickedEventArgs(PropertyEnumerator propertyEnum)
		{
			PropertyEnum = propertyEnum;
		}

		public PropertyEnumerator PropertyEnum { get; private set; }
		public bool PropertyChanged { get; set; }
	}

	public class PropertyGrid : UserControl
	{
		public enum DisplayModes { Flat, Categorized, FlatSorted, CategorizedSorted }
		public enum EllipsisModes { None, TrailingText, LeadingText, InsideEntryHighlighted }
		public enum MultiSelectModes { No, Yes, Single }
		public enum ReadOnlyVisuals { Disabled, Border, ReadOnlyFeel, FullGrey }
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
			view.CurrentCellDirtyStateChanged += (s, e) => { if (view.CurrentCell is DataGridViewCheckBoxCell) view.CommitEdit(DataGridViewDataErrorContexts.Commit); };
			view.EditingControlShowing += (s, e) => OnInPlaceCtrlVisible(new InPlaceCtrlVisibleEventArgs(SelectedPropertyEnumerator, e.Control));
			view.CellDoubleClick += view_CellDoubleClick;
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
		/// <summary>
		/// DisplayMode is only stored, and nothing here reads it. The same holds for EllipsisMode,
		/// MultiSelectMode, ReadOnlyVisual, ToolbarVisibility and ToolTipMode. Rows always appear
		/// in the order the Append methods build, with each category as a bold row. In
		/// SmartPropertyGrid, these settings change the layout and behaviour of the grid.
		/// </summary>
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
		public PropertyEnumerator AppendManagedProperty(PropertyEnumerator parent, int id, string label, Type valueType, object value, string comment, params Attribute[] attributes)
		{
			Property property = new Property(this, id, label, false, comment);
			property.Value = new PropertyValue(property, valueType, value);
			property.Attributes = attributes;
			return AppendChild(parent, property);
		}

		public PropertyEnumerator AppendSubCategory(PropertyEnumerator parent, int id, string label)
		{
			return AppendChild(parent, new Property(this, id, label, true, ""));
		}

		PropertyEnumerator AppendChild(PropertyEnumerator parent, Property property)
		{
			property.Parent = parent.Property;
			int index = parent.Index + 1;
			while (index < items.Count && IsBelow(items[index], parent.Property))
				index++;
			items.Insert(index, property);
			RefreshRows();
			return new PropertyEnumerator(items, index);
		}

		static bool IsBelow(Property property, Property ancestor)
		{
			for (Property p = property.Parent; p != null; p = p.Parent)
				if (p == ancestor)
					return true;
			return false;
		}

		/// <summary>Feels by name: "list" (drop-down of choices), "checkbox", "editbutton" (double-click clicks the button).</summary>
		public PropertyFeel GetRegisteredFeel(string name)
		{
			return new PropertyFeel(name);
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChangedEvent != null)
				PropertyChangedEvent(this, e);
		}

		protected virtual void OnInPlaceCtrlVisible(InPlaceCtrlVisibleEventArgs e)
		{
		}

		protected virtual void OnDisplayedValuesNeeded(DisplayedValuesNeededEventArgs e)
		{
		}

		protected virtual void OnPropertyButtonClicked(PropertyButtonClickedEventArgs e)
		{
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
			string feel = property.Feel == null ? null : property.Feel.Name;
			object[] choices = null;
			if (feel == "list")
			{
				// Choices come from OnDisplayedValuesNeeded, else from the enum type; a list
				// without choices is edited as text.
				DisplayedValuesNeededEventArgs e = new DisplayedValuesNeededEventArgs(new PropertyEnumerator(items, items.IndexOf(property)));
				OnDisplayedValuesNeeded(e);
				choices = e.DisplayedValues ?? (property.Value.ValueType.IsEnum ? Enum.GetNames(property.Value.ValueType) : null);
				if (choices == null)
					feel = null;
			}
			if (feel == "checkbox" && !(row.Cells[1] is DataGridViewCheckBoxCell))
				row.Cells[1] = new DataGridViewCheckBoxCell();
			else if (feel == "list")
			{
				// The current value is always one of the choices.
				DataGridViewComboBoxCell combo = row.Cells[1] as DataGridViewComboBoxCell ?? new DataGridViewComboBoxCell();
				combo.Items.Clear();
				combo.Items.AddRange(choices);
				object current = property.Value.GetValue();
				if (current != null && !combo.Items.Contains(current.ToString()))
					combo.Items.Add(current.ToString());
				row.Cells[1] = combo;
				row.Cells[1].Value = current == null ? null : current.ToString();
			}
			if (feel != "list")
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
			OnPropertyChanged(new PropertyChangedEventArgs(new PropertyEnumerator(items, e.RowIndex)));
		}

		void view_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex != 1 || e.RowIndex < 0 || e.RowIndex >= items.Count)
				return;
			Property property = items[e.RowIndex];
			if (property.Feel == null || property.Feel.Name != "editbutton")
				return;
			PropertyButtonClickedEventArgs args = new PropertyButtonClickedEventArgs(new PropertyEnumerator(items, e.RowIndex));
			OnPropertyButtonClicked(args);
			if (args.PropertyChanged)
				OnPropertyChanged(new PropertyChangedEventArgs(args.PropertyEnum));
		}
	}
}
