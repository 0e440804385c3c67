using System.Collections.Generic;
using System.Runtime;

using Aga.Controls;
using Aga.Controls.Tree;

namespace memorytracker
{
    /// <summary>
    /// Overview tree entry - abstracts a node in the memory allocation tree
    /// </summary>
    public sealed class OverviewEntry : EntryBase
    {
        public OverviewEntry(string name, IMemNode parent, IProcessor processor)
            : base(name, parent, processor)
        {
        }

        /// <summary>
        /// Each node on the path is charged the size, then the call recurses one frame deeper, so a
        /// parent's total covers all of its children.
        /// </summary>
        public void Add(ulong size, ulong[] stack, int stackDepth, uint nextDeltaUpdateNumber)
        {
            AddAllocation(size, nextDeltaUpdateNumber);
            int nextDepth = GetNextStackDepth(stackDepth, stack.Length);

            if (nextDepth != -1)
                GetOrAddNewChild(stack[nextDepth]).Add(size, stack, nextDepth, nextDeltaUpdateNumber);
        }

        /// <summary>
        /// Must receive the same stack and starting depth as the matching Add, otherwise the totals
        /// drift out of step. Missing children are created rather than skipped.
        /// </summary>
        public void Remove(ulong size, ulong[] stack, int stackDepth)
        {
            RemoveAllocation(size);
            int nextDepth = GetNextStackDepth(stackDepth, stack.Length);

            if (nextDepth != -1)
                GetOrAddNewChild(stack[nextDepth]).Remove(size, stack, nextDepth);
        }

        /// <summary>
        /// Returns -1 once the stack is used up; that ends the recursion. Leaves-first counts
        /// upward to stackSize - 1, the other order counts downward to 0.
        /// </summary>
        static int GetNextStackDepth(int stackDepth, int stackSize)
        {
            if (STACK_LEAVES_FIRST)
            {
                if (stackDepth + 1 < stackSize)
                    return stackDepth + 1;
            }
            else if (stackDepth >= 0)
            {
                // With stackDepth 0 this returns -1 and stops, so frame 0 is the last one visited.
                return stackDepth - 1;
            }

            return -1;
        }

        // Toggle order of meaningful stack frames
        // 1 - send in meaningful stack frames last, starting at the top
        // 2 - send in meaningful stack frames first, starting at the bottom
        public static readonly bool STACK_LEAVES_FIRST = true;
    }
}
