/*
 * NUnit tests pin down how PathUtil classifies, relates and normalises paths. Inputs are written
 * with one separator and rewritten before each call, so every case runs once with
 * Path.DirectorySeparatorChar and once with Path.AltDirectorySeparatorChar. Relative-path results
 * go through CheckRelativePath, which also requires the result to be canonical already. Expected
 * failures go through CheckRelativePathFailure, which passes only on ArgumentException.
 * Canonicalisation is tested in two forms: the relative form keeps leading '..' segments, and the
 * plain form rejects them.
 */
using System.IO;
using NUnit.Framework;

namespace RENNOTIX.Tools.G2Utility
{
    [TestFixture]
    public static class PathUtilTests
    {
        /// <summary>
        /// Combinatorial runs all four paths with and without a trailing slash, eight cases in all.
        /// Paths that already end in '/' are left alone, so "C:/" and "/" are the same in both
        /// runs.
        /// </summary>
        [Test]
        [Combinatorial]
        public static void IsAbsoluteTrue(
            [Values("C:/", "/", "/foo/bar/goo", "Z:/foo")] string path,
            [Values(true, false)] bool addTrailingSlash)
        {
            // Arrange
            if (addTrailingSlash && !path.EndsWith("/"))
            {
                path = path + "/";
            }

            // Act/Assert
            foreach (var dirSepChar in new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })
            {
                // The literals use '/', so this yields each path once per separator; where both
                // separators are the same character, the two passes repeat the same input.
                string adjustedPath = path.Replace('/', dirSepChar);
                Assert.That(PathUtil.IsAbsolute(adjustedPath), Is.True, "Expected '{0}' to be counted as absolute.", adjustedPath);
            }
        }

        [Test]
        [Combinatorial]
        public static void IsAbsoluteFalse(
            [Values("", "boo", "foo/bar", "..", ".", "../foo")] string path,
            [Values(true, false)] bool addTrailingSlash)
        {
            // Arrange
            if (addTrailingSlash)
            {
                // Appending a slash to the empty path would give "/", which IsAbsoluteTrue expects
                // to be absolute, so that combination returns and passes without asserting.
                if (path == "")
                {
                    return;                    
                }

                if (!path.EndsWith("/"))
                {
                    path = path + "/";                    
                }
            }

            // Act/Assert
            foreach (var dirSepChar in new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })
            {
                string adjustedPath = path.Replace('/', dirSepChar);
                Assert.That(PathUtil.IsAbsolute(adjustedPath), Is.False, "Expected '{0}' to be counted as relative.", adjustedPath);
            }
        }

        [Test]
        public static void GetRelativePath()
        {
            // Each case runs with both separators. 'a:' and 'A:' count as the same drive, so the
            // first pair resolves to "..\..\4".
            foreach (var dirSepChar in new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })
            {
                // Succeed
                CheckRelativePath(@"a:\1\2\3", @"A:\1\4", @"..\..\4", dirSepChar);
                // When the roots differ, or the source is relative and the destination rooted, the
                // destination comes back unchanged.
                CheckRelativePath(@"a:\1\2\3", @"b:\1\4", @"b:\1\4", dirSepChar);
                CheckRelativePath(@"1\2\3", @"b:\1\4", @"b:\1\4", dirSepChar);

                // Fail
                CheckRelativePathFailure(@"a:\1\2\3", @"1\4", dirSepChar);
                // An absolute source with a relative destination, or a root without a drive
                // against one with a drive, must throw ArgumentException.
                CheckRelativePathFailure(@"\1\2\3", @"a:\1\4", dirSepChar);
                CheckRelativePathFailure(@"a:\1\2\3", @"\1\4", dirSepChar);

                // Scenarios where a path begins with a device name and path separator match. 
                CheckRelativePath(@"devkit:\1\2\3", @"devkit:\1\4", @"..\..\4", dirSepChar);
                // A prefix of several letters before ':' is handled like a drive letter, with the
                // same success and failure outcomes.
                CheckRelativePath(@"devkit:\1\2\3", @"devfoo:\1\4", @"devfoo:\1\4", dirSepChar);
                CheckRelativePath(@"1\2\3", @"devfoo:\1\4", @"devfoo:\1\4", dirSepChar);
                CheckRelativePathFailure(@"devkit:\1\2\3", @"1\4", dirSepChar);

                // Identical paths give the empty string. Empty and '.' act as the current
                // directory: from "1" to "" is "..", and from "" to "1" is "1".
                CheckRelativePath(@"1", @"1", @"", dirSepChar);
                CheckRelativePath(@"1", @"", @"..", dirSepChar);
                CheckRelativePath(@"", @"1", @"1", dirSepChar);
                CheckRelativePath(@"1", @".", @"..", dirSepChar);
                CheckRelativePath(@".", @"1", @"1", dirSepChar);
                CheckRelativePath(@"1", @"1\2", @"2", dirSepChar);
                CheckRelativePath(@"1", @"1\2\3", @"2\3", dirSepChar);
                CheckRelativePath(@"1", @"2", @"..\2", dirSepChar);
                CheckRelativePath(@"1\2", @"2", @"..\..\2", dirSepChar);
                CheckRelativePath(@"1", @"2\3", @"..\2\3", dirSepChar);
                CheckRelativePath(@"1\2\3", @"1\4", @"..\..\4", dirSepChar);
                // '..' segments in either input are resolved before comparing, e.g. "1\..\1\2"
                // reduces to "1\2", so reaching "2" means climbing two levels: "..\..\2".
                CheckRelativePath(@"1", @"1\..\2", @"..\2", dirSepChar);
                CheckRelativePath(@"1\..\1\2", @"2", @"..\..\2", dirSepChar);
                CheckRelativePath(@"1", @"2\..\2\3", @"..\2\3", dirSepChar);
                CheckRelativePath(@"1\2\..\3", @"1\4", @"..\4", dirSepChar);
            }
        }

        /// <summary>
        /// EquivalentTo ignores order, so only the set of ancestors is fixed: every enclosing
        /// directory keeps the device or root prefix, and a single segment has none.
        /// </summary>
        [Test]
        public static void GetParentDirectories()
        {
            // Succeed
            Assert.That(PathUtil.GetParentDirectories(@"devkit:\1\2\3"), 
                Is.EquivalentTo(new[] { @"devkit:\1\2", @"devkit:\1" }));
            Assert.That(PathUtil.GetParentDirectories(@"\1\2"),
                Is.EquivalentTo(new[] { @"\1" }));
            Assert.That(PathUtil.GetParentDirectories(@"1\2"),
                Is.EquivalentTo(new[] { @"1" }));
            Assert.That(PathUtil.GetParentDirectories(@"1"),
                Is.EquivalentTo(new string[] { }));
        }

        /// <summary>
        /// The pair is wrapped in an object array because a lone string[] would be taken as the
        /// params array of Values and split into two separate string values.
        /// </summary>
        [Test]
        [Sequential]
        public static void GetCanonicalRelativePathSuccessOnRelativePaths(
            [Values(new object[] {
                new[] { @"1\..\..\2", @"..\2" } })] 
            string[] input)
        {
            // Leading '..' segments that climb above the start of the path are kept, so
            // "1\..\..\2" becomes "..\2".
            Assert.That(PathUtil.GetCanonicalRelativePath(input[0]), Is.EqualTo(input[1]));
        }

        /// <summary>
        /// Trailing separators, '.' segments, doubled separators and 'x\..' pairs are all dropped.
        /// </summary>
        [Test]
        [Sequential]
        public static void GetCanonicalRelativePathSuccessOnNonRelativePaths(
            [Values(
                new[] { @"1", @"1" },
                new[] { @"1\", @"1" },
                new[] { @"1\.", @"1" },
                new[] { @"1\\", @"1" },
                new[] { @"1\\2", @"1\2" },
                new[] { @"1\.\2", @"1\2" },
                new[] { @"1\2\..\3", @"1\3" })]
            string[] input)
        {
            Assert.That(PathUtil.GetCanonicalRelativePath(input[0]), Is.EqualTo(input[1]));
        }

        [Test]
        [Sequential]
        public static void GetCanonicalAbsolutePathSuccess(
            [Values(
                new[] { @"1", @"1" },
                new[] { @"1\", @"1" },
                new[] { @"1\.", @"1" },
                new[] { @"1\\", @"1" },
                new[] { @"1\\2", @"1\2" },
                new[] { @"1\.\2", @"1\2" },
                new[] { @"1\2\..\3", @"1\3" })]
            string[] input)
        {
            Assert.That(PathUtil.GetCanonicalPath(input[0]), Is.EqualTo(input[1]));
        }

        [Test]
        [Sequential]
        public static void GetCanonicalAbsolutePathFailure(
            [Values(new object[] {
                new[] { @"1\..\..\2", @"..\2" } })] 
            string[] input)
        {
            // The same input that GetCanonicalRelativePath turns into "..\2" must be rejected here
            // with ArgumentException.
            Assert.Throws<System.ArgumentException>(() => PathUtil.GetCanonicalPath(input[0]));
        }

        /// <summary>
        /// Only the inputs are converted to the chosen separator. The expected string stays in
        /// backslash form and is compared ignoring case.
        /// </summary>
        private static void CheckRelativePath(string sourceDirectory, string destinationPath, 
            string expectedRelativePath, char directorySeparatorChar)
        {
            // Arrange
            sourceDirectory = sourceDirectory.Replace(Path.DirectorySeparatorChar, directorySeparatorChar);
            destinationPath = destinationPath.Replace(Path.DirectorySeparatorChar, directorySeparatorChar);

            // Act
            string resultPath = PathUtil.GetRelativePath(sourceDirectory, destinationPath);

            // Assert
            Assert.That(resultPath, Is.EqualTo(expectedRelativePath).IgnoreCase);
            // A canonical result must come back unchanged from GetCanonicalRelativePath.
            Assert.That(resultPath, Is.EqualTo(PathUtil.GetCanonicalRelativePath(resultPath)), "Result path is not canonical.");
        }

        private static void CheckRelativePathFailure(string sourceDirectory, string destinationPath,
            char directorySeparatorChar)
        {
            // Arrange
            sourceDirectory = sourceDirectory.Replace(Path.DirectorySeparatorChar, directorySeparatorChar);
            destinationPath = destinationPath.Replace(Path.DirectorySeparatorChar, directorySeparatorChar);

            // Assert.Fail throws NUnit's AssertionException, which is not an ArgumentException, so
            // it escapes the catch and fails the test; any other exception from GetRelativePath
            // fails it as well.
            try
            {
                // Act
                PathUtil.GetRelativePath(sourceDirectory, destinationPath);

                // Assert
                Assert.Fail("Should fail, input arguments are invalid: \"{0}\", \"{1}\"", sourceDirectory, destinationPath);
            }
            catch (System.ArgumentException)
            {
            }
        }
    }
}
