/*
 * Extension methods that add a dictionary entry's key or its value to a set. They return the set's
 * Add result, which is false when the element was already present.
 */
using System.Collections.Generic;

using RENNOTIX.Tools.Base;


namespace RENNOTIX.Tools.G2Utility
{
  public static class SetUtil
  {
    public static bool AddKey<K,V>(this ISet<K> set, KeyValuePair<K,V> pair)
    {
      G2Debug.AssertNotNull(set);
      G2Debug.AssertNotNull(pair);

      return set.Add(pair.Key);
    }

    public static bool AddValue<K,V>(this ISet<V> set, KeyValuePair<K,V> pair)
    {
      G2Debug.AssertNotNull(set);
      G2Debug.AssertNotNull(pair);

      return set.Add(pair.Value);
    }
  }
}
