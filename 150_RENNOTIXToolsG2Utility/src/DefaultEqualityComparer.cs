/*
 * Equality comparer that defers equality to ObjectUtil.SafeEquals and hashes null to 0, otherwise
 * using the object's own GetHashCode.
 */
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
    public sealed class DefaultEqualityComparer<T> : IEqualityComparer<T>
    {
        public bool Equals(T x, T y)
        {
            return ObjectUtil.SafeEquals(x, y);
        }


        public int GetHashCode(T obj)
        {
            return obj == null ? 0 : obj.GetHashCode();
        }
    }
}
