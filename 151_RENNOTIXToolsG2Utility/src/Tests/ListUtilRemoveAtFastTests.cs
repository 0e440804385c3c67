/*
 * Tests ListUtil.RemoveAtFast on a six-element list with sets of ascending indices. The expected
 * result comes from removing the same indices one at a time with List.RemoveAt. Because the check
 * uses Is.EquivalentTo, the remaining elements may end up in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;

namespace RENNOTIX.Tools.G2Utility.Tests
{
    [TestFixture]
    public sealed class ListUtilRemoveAtFastTests
    {
        [Test]
        public static void Do(
            [Values(
                new int[] {},
                new int[] { 0 },
                new int[] { 1 },
                new int[] { 4 },
                new int[] { 5 },
                new int[] { 0, 1 },
                new int[] { 0, 5 },
                new int[] { 1, 4 },
                new int[] { 1, 5 },
                new int[] { 0, 1, 2, 3, 4, 5 },
                new int[] { 0, 1, 2, 3, 4, 5, 6 })]
            int[] indices)
        {
            // Arrange
            var numbers = new List<int>() {0, 1, 2, 3, 4, 5};
            var expectedNumbers = numbers.ToList();

            // Removing from the highest index down keeps each remaining index pointing at its
            // original element; for {1, 4}, removing 4 and then 1 leaves 0, 2, 3, 5.
            foreach (var index in indices.Reverse())
            {
                // Indices outside the list, such as 6 in the last case, are skipped here, so
                // RemoveAtFast must give the same result it would without them; an empty index set
                // leaves the list unchanged.
                if (index >= 0 && index < expectedNumbers.Count)
                {
                    expectedNumbers.RemoveAt(index);                        
                }
            }


            // Act
            ListUtil.RemoveAtFast(numbers, indices);

            // Assert
            Assert.That(numbers, 
                Is.EquivalentTo(expectedNumbers), "Removing indices [{0}] failed.", StringUtil.Join(", ", indices));            
        }
    }
}
