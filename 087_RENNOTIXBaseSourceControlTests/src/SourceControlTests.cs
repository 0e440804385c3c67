/*
 * NUnit tests check that depot path lookup maps several spellings of one source directory to the
 * same depot path. SetUp builds a fresh SourceControl and the source path before each test, and
 * TearDown releases it afterwards.
 */
using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;

namespace RENNOTIX.Base.SourceControl.Tests
{
    [TestFixture]
    public sealed class SourceControlTests
    {
        [SetUp]
        public void SetUp()
        {
            sourceControl = new global::RENNOTIX.Base.SourceControl.SourceControl();
            // The source directory is reached by climbing three levels from the build output path,
            // then entering src.
            sourcePath = System.IO.Path.Combine(RENNOTIX.Tools.G2Utility.BuildPath.Path, @"..\..\..\src");
        }

        [TearDown]
        public void TearDown()
        {
            // Passing the field by reference lets the helper clear it, so no test reuses an
            // instance from an earlier one.
            RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref sourceControl);
        }

        [Test]
        public void GetDepotPathsWithNonCanonicalValidPaths()
        {
            Dictionary<string, string> dict;
            // Every entry names the same directory through redundant segments; two of them end
            // with a separator.
            var testPaths = new[]
            {
                sourcePath,
                System.IO.Path.Combine(sourcePath, @"..\src"),
                System.IO.Path.Combine(sourcePath, @"..\src\"),
                System.IO.Path.Combine(sourcePath, @"..\src\.\"),
                System.IO.Path.Combine(sourcePath, @"..\src\..\src"),
                System.IO.Path.Combine(sourcePath, @"..\src\\..\src"),
            };
            Assert.IsTrue(Base.SourceControl.SourceControlUtil.GetDepotPaths(SourceControl.Instance, testPaths, out dict));
            var firstDepotPath = dict.Values.First();
            // An input ending in a separator expects the depot path plus a trailing '/', for
            // example "..\src\" maps to the first depot path + "/".
            foreach (var p in dict)
            {
                var expected = firstDepotPath;
                if (p.Key.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    expected += '/';
                }
                Assert.That(p.Value, Is.EqualTo(expected));
            }
            // The keys must match the inputs in any order, so no spelling was dropped or
            // rewritten.
            Assert.That(dict.Keys, Is.EquivalentTo(testPaths));
        }

        private global::RENNOTIX.Base.SourceControl.SourceControl sourceControl;
        private string sourcePath;
    }
}
