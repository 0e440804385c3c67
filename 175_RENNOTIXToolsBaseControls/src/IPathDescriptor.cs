/*
 * Describes a list of PathItem entries for a settable Context object, raising events when the
 * context or the items change, and offers each item's children and a way to select an item.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.ToolsBase.Controls
{
    public interface IPathDescriptor
    {
        object Context { get; set; }

        event EventHandler ContextChanged;
        event EventHandler ItemsChanged;
        IEnumerable<PathItem> Items { get; }
        
        IEnumerable<PathItem> GetChildren(PathItem item);
        void Select(PathItem item);
    }
}
