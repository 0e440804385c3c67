using Xceed.Grid;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    /// <summary>
    /// A cell of a TotalsRow: shows the row's total for the field of its column.
    /// </summary>
    internal sealed class TotalsCell : Cell
    {
        private readonly TotalsRow row;

        public TotalsCell(Column parentColumn, TotalsRow row)
            : base(parentColumn)
        {
            this.row = row;
        }

        public override object Value
        {
            get { return this.row.GetValue(this.ParentColumn.FieldName); }
            set { }
        }
    }
}
