using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SolutionExplorer
{
	/// <summary>
	/// Draws the items of an owner-drawn combo box, greying out those that may not be chosen.
	/// </summary>
	public class ComboBoxCustomDraw
	{
		readonly Func<int, bool> isItemSelectionProhibited;

		public ComboBoxCustomDraw(Func<int, bool> isItemSelectionProhibited)
		{
			this.isItemSelectionProhibited = isItemSelectionProhibited;
		}

		public void DrawItem(object sender, DrawItemEventArgs e)
		{
			var comboBox = (ComboBox)sender;
			e.DrawBackground();
			if (e.Index >= 0)
			{
				Color color = isItemSelectionProhibited(e.Index) ? SystemColors.GrayText : e.ForeColor;
				TextRenderer.DrawText(e.Graphics, comboBox.GetItemText(comboBox.Items[e.Index]), e.Font, e.Bounds, color,
					TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
			}
			e.DrawFocusRectangle();
		}
	}
}
