/*
 * Internal source of the selected and focused items; both change events carry an UpdateCause that
 * tells user actions apart from data changes.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.ToolsBase.Controls
{
    interface IVirtualListViewSelectionManager
    {
        event Action<UpdateCause> SelectedItemsChanged;
        event Action<UpdateCause> FocusedItemChanged;

        IEnumerable<object> SelectedItems { get; }
        object FocusedItem { get; }
    }
}
