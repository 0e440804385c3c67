/*
 * Text editor that converts between the control text and a ResourceID: a new ResourceID is built
 * from the text on commit, and its AsString form is shown when editing.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using Xceed.Grid;
using Xceed.Grid.Editors;

namespace RENNOTIX.Apps.Editor.XceedGrid
{
	public class ResourceIDEditor : TextEditor
	{
		protected override object GetControlValueCore( Control control, Cell cell, Type returnDataType )
		{
			return new ResourceID( control.Text );
		}

		protected override void SetControlValueCore( Control control, Cell cell )
		{
			control.Text = (cell.Value as ResourceID).AsString();
		}
	}
}
