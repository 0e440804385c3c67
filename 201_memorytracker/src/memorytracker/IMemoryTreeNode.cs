/*
 * Extends IMemNode with child nodes and a leaf flag, forming a tree.
 */
using System.Collections.Generic;

namespace memorytracker
{
    public interface IMemoryTreeNode : IMemNode
    {
        IEnumerable<IMemoryTreeNode> Children { get; }
        bool IsLeaf { get; }
    }
}
