/*
 * Carries the row and column ListViewEx wants a tooltip for, and returns the answer through the
 * settable ToolTipText.
 */
using System;

namespace RENNOTIX.ToolsBase.Controls
{
    public sealed class ToolTipRequestedEventArgs : EventArgs
    {
        private readonly int itemIndex;
        private readonly int columnIndex;

        public ToolTipRequestedEventArgs(int itemIndex, int columnIndex)
        {
            this.itemIndex = itemIndex;
            this.columnIndex = columnIndex;
        }
        public int ColumnIndex
        {
            get
            {
                return columnIndex;
            }
        }
        public int ItemIndex
        {
            get
            {
                return itemIndex;
            }
        }
        /// <summary>
        /// When this is null or empty, ListViewEx lets the standard tooltip handling run.
        /// </summary>
        public string ToolTipText
        {
            get;
            set;
        }
    }
}
