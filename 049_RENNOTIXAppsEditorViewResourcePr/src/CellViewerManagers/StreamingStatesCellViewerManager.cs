/*
 * Shows a sequence of EntityID values in a grid cell as one comma-separated line of text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Base.Model.EngineResourceGraph;
using Xceed.Grid;
using Xceed.Grid.Viewers;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler.CellViewerManagers
{
    /// <summary>
    ///   Text and image manager for displaying a cell containg a <see
    ///   cref="EntityID"/> enumerable value
    /// </summary>
    internal sealed class StreamingStatesCellViewerManager : CellViewerManager
    {
        protected override string GetTextCore(object value, CellTextFormatInfo formatInfo, GridElement gridElement)
        {
            // DBNull shows the view's null string, while a plain null shows an empty cell.
            if (value is System.DBNull)
                return RuntimeResourceView.NULL_STRING;
            else if (value == null)
                return string.Empty;
            else
            {
                // The value must be an IEnumerable<EntityID>; a list of two IDs comes out as the
                // two joined by ", ".
                IEnumerable<EntityID> enumerable = (IEnumerable<EntityID>)value;
                return StringUtil.Join(", ", enumerable);
            }
        }
    }
}
