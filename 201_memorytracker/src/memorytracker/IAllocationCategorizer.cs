/*
 * Declares a resettable categorizer that turns pool, scope and call stack into a DomainName.
 */
using System;

namespace memorytracker
{
    public interface IAllocationCategorizer
    {
        void Reset();
        DomainName GetFullDomainName(string poolName, string scopeName, Func<ulong, string> findSymbolByAddress, FrameList stack);
    }
}
