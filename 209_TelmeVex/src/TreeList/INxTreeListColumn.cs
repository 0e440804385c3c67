/*
 * Describes a tree list column by name, display text and value type.
 */
using System;

namespace TelmeVex.TreeList
{
    public interface INxTreeListColumn
    {
        string Name { get; }
        string DisplayName { get; }
        Type   DataType { get; }
    }
}
