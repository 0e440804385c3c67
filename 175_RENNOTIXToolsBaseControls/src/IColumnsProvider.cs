/*
 * Supplies column titles, names and width constraints for a whole list, then per item its column
 * strings and its style.
 */
using System.Collections.Generic;

namespace RENNOTIX.ToolsBase.Controls
{
    public interface IColumnsProvider
    {
        IEnumerable<string> GetColumnTitles();
        IEnumerable<string> GetColumnNames();
        IEnumerable<ColumnWidthConstraint> GetColumnWidthConstraints();
        IEnumerable<string> GetColumns(object item);
        /// <summary>
        /// Fills in the IItemStyle the caller passes in instead of returning a new one.
        /// </summary>
        void GetStyle(object item, IItemStyle style);
    }
}
