using Xceed.Grid;
using Xceed.Grid.Viewers;
using RENNOTIX.Base.Model.Budgets;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler.CellViewerManagers
{
    /// <summary>
    ///   Text and image manager for displaying a cell containing a <see
    ///   cref="StorageSize"/> value
    /// </summary>
    internal sealed class StorageSizeCellViewerManager : CellViewerManager
    {
        private readonly bool plusSign;
        private readonly StorageUnit forceUnit;

        /// <summary>
        ///   Gets the preferred unit this cell viewer manager will attempt
        ///   to use when displaying cell texts
        /// </summary>
        public StorageUnit StorageUnit { get { return forceUnit; } }

        /// <summary>
        ///   Initializes a new instance of the <see
        ///   cref="StorageSizeCellViewerManager"/> class.
        /// </summary>
        /// <param name="forceUnit">
        ///   If specified all <see cref="StorageSize"/> values are
        ///   converted to this unit. Specify <c>null</c> if you
        ///   <i>don't</i> want to force a certain unit and instead deside
        ///   intelligently at runtime.
        /// </param>
        /// <param name="plusSign">
        ///   Determines whether non-negative values are prefixed with a
        ///   plus sign (specify <c>true</c>) or not (specify <c>false</c>).
        /// </param>
        public StorageSizeCellViewerManager(StorageUnit forceUnit, bool plusSign)
        {
            this.forceUnit = forceUnit;
            this.plusSign = plusSign;
        }

        protected override string GetTextCore(object value, CellTextFormatInfo formatInfo, GridElement gridElement)
        {
            // DBNull is tested before null, so an unset value shows the null marker, while a null
            // value shows an empty cell.
            if (value is System.DBNull)
                return RuntimeResourceView.NULL_STRING;
            else if (value == null)
                return string.Empty;
            else if (value is StorageSize)
            {
                StorageSize size = (StorageSize)value;

                // Zero counts as non-negative, so it shows as "+0" when the sign is on. A negative
                // value keeps its own sign from ToString.
                string plus = (plusSign && size.Bytes >= 0) ? "+" : "";
                bool binary = false;
                // Sizes are formatted with 2 decimals in forceUnit, and binary is passed as false.
                return plus + size.ToString(2, forceUnit, binary);
            }

            // Any value that is not a StorageSize is shown with its own ToString.
            return value.ToString();
        }
    }
}
