/*
 * Generic contracts for adding or removing a whole sequence of items in one call.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace RENNOTIX.Tools.G2Utility.Collections
{
    public interface IAddRange<T>
    {
        void AddRange(IEnumerable<T> items);
    }





    interface IRemoveRange<T>
    {
        void RemoveRange(IEnumerable<T> items);
    }
}
