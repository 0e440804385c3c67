/*
 * Compares ListUtil.RemoveRangeFast with List<T>.RemoveRange on the list 0..9 for every valid
 * start and count, and requires identical contents afterwards.
 */
using System.Collections.Generic;
using System.Linq;

using NUnit.Framework;

namespace RENNOTIX.Tools.G2Utility.Collections
{
  [TestFixture]
  public static class ListUtilTests
  {
    [Test]
    public static void RemoveRangeFast()
    {
      for (int j = 0; j < 10; j++)
      {
        // The bound k < 10 - j keeps j + k inside the list, so RemoveRange never throws; for
        // example, j = 7 allows k = 0, 1 or 2, and k = 0 removes nothing.
        for (int k = 0; k < 10 - j; k++)
        {
          List<int> list = new List<int>();
          for (int i = 0; i < 10; i++)
          {
            list.Add(i);
          }
          List<int> listCopy = list.ToList();
          ListUtil.RemoveRangeFast(list, j, k);
          listCopy.RemoveRange(j, k);

          Assert.That(list, Is.EqualTo(listCopy));
        }
      }
    }
  }
}
