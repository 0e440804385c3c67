/*
 * Internal read-only indexed view of a data source, with a count and collection-change
 * notifications.
 */
using System.Collections;
using System.Collections.Specialized;

namespace RENNOTIX.ToolsBase.Controls
{
    interface IVirtualListViewDataBinding
    {
        IEnumerable DataSource { get; }
        int Count { get; }
        object this[int index] { get; }
        event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
