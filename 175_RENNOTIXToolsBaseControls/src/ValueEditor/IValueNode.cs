/*
 * Node of a value tree that exposes its child nodes and a NodesChanged event.
 */
using System.Collections.Generic;

namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public interface IValueNode
    {
        IEnumerable<IValueNode> Nodes { get; }

        event ValueNodeChangeHandler NodesChanged;
    }
}
