/*
 * Builds an equality comparer from a key selector: two items are equal when their mapped keys are
 * equal by ObjectUtil.SafeEquals, and they hash by the key's hash. The extension turns a lambda
 * into a comparer in place, such as p => p.Id, for which two records with the same Id compare
 * equal.
 */
using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
    public static class DelegateEqualityComparerUtil
    {
        public static IEqualityComparer<TSOURCE> ToEqualityComparer<TSOURCE, TCOMPARE>(this Func<TSOURCE, TCOMPARE> map)
        {
            return new DelegateEqualityComparer<TSOURCE, TCOMPARE>(map);
        }
    }


    public sealed class DelegateEqualityComparer<TSOURCE, TCOMPARE> : IEqualityComparer<TSOURCE>
    {
        private readonly Func<TSOURCE, TCOMPARE> map;


        public DelegateEqualityComparer(Func<TSOURCE, TCOMPARE> map)
        {
            this.map = map;
        }


        public bool Equals(TSOURCE x, TSOURCE y)
        {
            return ObjectUtil.SafeEquals(map(x), map(y));
        }


        public int GetHashCode(TSOURCE obj)
        {
            // A null key hashes to 0; map is called again for each hash and must give the same key
            // each time.
            TCOMPARE value = map(obj);
            return value == null ? 0 : value.GetHashCode();
        }
    }
}
