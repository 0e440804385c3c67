/*
 * Tests that ListUtil.Merge adds every element of a source list into a destination list, using the
 * given comparer. Each case compares the destination afterwards with the expected elements through
 * Is.EquivalentTo, which ignores order. These tests therefore fix the resulting contents,
 * duplicates included, but not their order.
 */
using System.Collections.Generic;
using NUnit.Framework;

namespace RENNOTIX.Tools.G2Utility.Tests
{
    [TestFixture]
    public class ListUtilMergeTests
    {
        [Test]
        public void MergeEmpty()
        {
            TestMerge(new int[0], new int[0], new int[0]);
        }

        [Test]
        public void MergeEmptySrc()
        {
            TestMerge(new[] { 1 }, new int[0], new[] { 1 });
            TestMerge(new[] { 1, 2 }, new int[0], new[] { 1, 2 });
            TestMerge(new[] { 1, 1 }, new int[0], new[] { 1, 1 });
            TestMerge(new[] { 1, 2, 3 }, new int[0], new[] { 1, 2, 3 });
            TestMerge(new[] { 1, 1, 1 }, new int[0], new[] { 1, 1, 1 });
        }

        [Test]
        public void MergeEmptyDst()
        {
            TestMerge(new int[0], new[] { 1 }, new[] { 1 });
            TestMerge(new int[0], new[] { 1, 2 }, new[] { 1, 2 });
            TestMerge(new int[0], new[] { 1, 1 }, new[] { 1, 1 });
            TestMerge(new int[0], new[] { 1, 2, 3 }, new[] { 1, 2, 3 });
            TestMerge(new int[0], new[] { 1, 1, 1 }, new[] { 1, 1, 1 });
        }

        [Test]
        public void MergeRandom()
        {
            // A fixed seed makes the ten random list pairs the same on every run.
            var rnd = new System.Random(42);

            for (int i = 0; i < 10; i++)
            {
                IList<int> srcList = CreateRandomList(rnd);
                IList<int> dstList = CreateRandomList(rnd);

                var comparer = new DefaultComparer<int>();
                // The expected contents are both lists together, so duplicates across and within
                // the lists must all survive the merge.
                var expectedMergedList = new List<int>(srcList.Count + dstList.Count);
                expectedMergedList.AddRange(srcList);
                expectedMergedList.AddRange(dstList);
                expectedMergedList.Sort(comparer);

                ListUtil.Merge(dstList, srcList, comparer);

                Assert.That(dstList, Is.EquivalentTo(expectedMergedList));
            }
        }

        private static IList<int> CreateRandomList(System.Random rnd)
        {
            // Lengths range from 0 to 999 and values from 0 to 999, and the lists are not sorted.
            int count = rnd.Next(1000);
            var result = new List<int>(count);

            for (int i = 0; i < count; i++)
            {
                result.Add(rnd.Next(1000));
            }

            return result;
        }

        private static void TestMerge<T>(IList<T> source, IList<T> destination, IList<T> expected) where T : System.IComparable<T>
        {
            // The destination is copied into a List<T> so Merge can grow it. An array passed as
            // IList<T> has a fixed size and would reject additions, and the copy leaves the
            // caller's array untouched.
            var fullList = new List<T>(destination);
            ListUtil.Merge(fullList, source, new DefaultComparer<T>());
            Assert.That(fullList, Is.EquivalentTo(expected));
        }
    }
}
