/*
 * Checks CollectionUtil.AreCollectionsEqual on lists of int lists. An empty outer list must count
 * as unequal, and two lists with the same values in the same order as equal. A changed value, a
 * missing value or a different order must count as unequal.
 */
using System.Collections.Generic;

using NUnit.Framework;

namespace RENNOTIX.Tools.G2Utility.Collections
{
  [TestFixture]
  public static class CollectionUtilTests
  {
    [Test]
    public static void AreCollectionsEqual()
    {
      List<int> l1 = new List<int>() { 1, 2, 3, 4 };
      List<int> l2 = new List<int>() { 1, 2, 3, 4 };
      List<int> l3 = new List<int>() { 1, 2, 5, 4 };
      List<int> l4 = new List<int>() { 1, 2, 4 };
      List<int> l5 = new List<int>() { 1, 4, 2 };

      List<List<int>> c = new List<List<int>>();

      // With nothing to compare, the expected result is false rather than a vacuous true.
      Assert.IsFalse(CollectionUtil.AreCollectionsEqual(c));

      c = new List<List<int>>() { l1, l2 };
      Assert.IsTrue(CollectionUtil.AreCollectionsEqual(c));

      c = new List<List<int>>() { l1, l3 };
      Assert.IsFalse(CollectionUtil.AreCollectionsEqual(c));

      c = new List<List<int>>() { l1, l4 };
      Assert.IsFalse(CollectionUtil.AreCollectionsEqual(c));

      // l4 {1, 2, 4} and l5 {1, 4, 2} hold the same values in a different order, so the comparison
      // is expected to depend on order.
      c = new List<List<int>>() { l4, l5 };
      Assert.IsFalse(CollectionUtil.AreCollectionsEqual(c));
    }
  }
}
