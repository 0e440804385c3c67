// Stands in for the cell viewers (Xceed.Grid.Viewers) and cell editors (Xceed.Grid.Editors) of the
// Xceed Grid for WinForms.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.Grid.Viewers
{
	/// <summary>
	/// Turns a cell value into the text and image the grid draws for it.
	/// </summary>
	public class CellViewerManager
	{
		public CellViewerManager()
		{
			ImageArea = ImageArea.Left;
			ImageSize = new Size(16, 16);
		}

		public ImageArea ImageArea { get; set; }

		public Size ImageSize { get; set; }

		public string GetText(object value, CellTextFormatInfo formatInfo, GridElement gridElement)
		{
			return GetTextCore(value, formatInfo, gridElement);
		}

		public Image GetImage(object value, CellImageFormatInfo formatInfo, GridElement gridElement)
		{
			return GetImageCore(value, formatInfo, gridElement);
		}

		protected virtual string GetTextCore(object value, CellTextFormatInfo formatInfo, GridElement gridElement)
		{
			return value == null || value is DBNull ? string.Empty : value.ToString();
		}

		protected virtual Image GetImageCore(object value, CellImageFormatInfo formatInfo, GridElement gridElement)
		{
			return null;
		}
	}
}

namespace Xceed.Grid.Editors
{
	/// <summary>
	/// Edits a cell in a control laid over it: SetControlValue fills the control from the cell and
	/// GetControlValue gives the value to store back.
	/// </summary>
	public abstract class CellEditorManager
	{
		public Control CreateControl()
		{
			return CreateControlCore();
		}

		public void SetControlValue(Control control, Cell cell)
		{
			SetControlValueCore(control, cell);
		}

		public object GetControlValue(Control control, Cell cell, Type returnDataType)
		{
			return GetControlValueCore(control, cell, returnDataType);
		}

		protected abstract Control CreateControlCore();

		protected virtual void SetControlValueCore(Control control, Cell cell)
		{
			control.Text = cell.Value == null ? string.Empty : cell.Value.ToString();
		}

		protected virtual object GetControlValueCore(Control control, Cell cell, Type returnDataType)
		{
			return Convert.ChangeType(control.Text, returnDataType);
		}
	}

	public class TextEditor : CellEditorManager
	{
		protected override Control CreateControlCore()
		{
			return new TextBox { BorderStyle = BorderStyle.None };
		}
	}

	public class ComboBoxEditor : CellEditorManager
	{
		private readonly ComboBox.ObjectCollection items = new ComboBox.ObjectCollection(new ComboBox());

		public ComboBox.ObjectCollection Items
		{
			get { return items; }
		}

		protected override Control CreateControlCore()
		{
			var comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			foreach (object item in items)
				comboBox.Items.Add(item);
			return comboBox;
		}
	}
}
