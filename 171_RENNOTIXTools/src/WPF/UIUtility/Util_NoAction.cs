/*
 * Handlers that cut a DataGrid row's copied clipboard content down to the current cell.
 */
using System.Windows.Controls;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.WPF.UIUtility
{
	public static partial class Util
	{
        public static void Grid_LeaveOnlyCurrentCellCopyPasteData(object sender, DataGridRowClipboardEventArgs e)
        {
            // Matches the event handler signature, so it can be attached directly to a grid's row
            // clipboard event; the sender must be a DataGrid.
            LeaveOnlyCurrentCellCopyPasteData((DataGrid)sender, e);
        }

        public static void LeaveOnlyCurrentCellCopyPasteData(this DataGrid dataGrid, DataGridRowClipboardEventArgs e)
        {
            G2Debug.AssertNotNull(dataGrid);
            G2Debug.AssertNotNull(e);

            // The row content is indexed by the current column's DisplayIndex. Example: with three
            // columns and the current cell in display position 1, only that cell's content is left
            // for the row.
            DataGridClipboardCellContent cell = e.ClipboardRowContent[dataGrid.CurrentCell.Column.DisplayIndex];
            e.ClipboardRowContent.Clear();
            e.ClipboardRowContent.Add(cell);
        }
    }
}
