/*
 * Adapts IComparable<T> to IComparer<T> by calling x.CompareTo(y); a null x throws.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
    public sealed class DefaultComparer<T> : IComparer<T>
        where T : IComparable<T>
    {
        public int Compare(T x, T y)
        {
            return x.CompareTo(y);
        }
    }
}
