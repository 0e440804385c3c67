/*
 * Combo box editor that lists every name of enum T. It converts between the control text and the
 * cell value through an EnumConverter using invariant strings.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Xceed.Grid;
using Xceed.Grid.Editors;

namespace RENNOTIX.Apps.Editor.XceedGrid
{
	public class EnumDropdownEditor<T> : ComboBoxEditor
	{
		private EnumConverter converter = new EnumConverter(typeof(T));
		
		public EnumDropdownEditor()
		{
			foreach (string name in Enum.GetNames(typeof(T)))
			{
				Items.Add(name);
			}
		}
		
		protected override object GetControlValueCore( Control control, Cell cell, Type returnDataType )
		{
			// The text must parse as a name of T; the conversion happens here when the edit is
			// committed.
			return converter.ConvertFromInvariantString(control.Text);
		}

		protected override void SetControlValueCore( Control control, Cell cell )
		{
			control.Text = converter.ConvertToInvariantString(cell.Value);
		}
	}
}
