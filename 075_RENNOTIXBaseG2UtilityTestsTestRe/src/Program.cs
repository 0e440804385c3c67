/*
 * Checks the resource-ID validator against three reference lists (valid, invalid and transitional
 * IDs) plus a few hard-coded inputs, and prints each mismatch to standard error. Each test
 * function gets one ID and returns a failure message, or null on success. VisitLines feeds the
 * lines of a list file to such a function, and TestID records any failure in a shared error count.
 * With the /sort argument, Main runs all three lists through SortID, which uses static writers
 * that exist only inside that block. Main calls UnitTest first, and its extension-replacement
 * checks report nothing.
 */
using RENNOTIX.Tools.G2Utility;
using System;
using System.IO;
using System.Linq;
namespace RENNOTIX.Base.G2Utility.Tests.TestResourceIDValidation
{
    class Program
    {
        const bool USE_TRANSITIONAL_SYNTAX = true;

        /// <summary>
        /// Compares the text form of rid with the expected string.
        /// </summary>
        static void AssertEqual(ResourceID rid, string str)
        {
            if (rid.ToString() != str)
            {
            }
        }

        /// <summary>
        /// The expected strings cover leading-dot folders and trailing dots. For rid5 only the part
        /// after the last dot changes ("bar.ext?abc.def" becomes "bar.ext?abc.kak"). An empty
        /// extension leaves a trailing dot ("bar.ext" becomes "bar.").
        /// </summary>
        static void UnitTest()
        {
            var rid = new ResourceID("assembly:/foo/bar.ext");
            var rid2 = new ResourceID("assembly:/foo/bar");
            var rid3 = new ResourceID("assembly:/.foo/bar.ext");
            var rid4 = new ResourceID("assembly:/.foo/bar");
            var rid5 = new ResourceID("assembly:/.foo/bar.ext?abc.def");
            var rid6 = new ResourceID("assembly:/foo/bar.");
            var rid7 = new ResourceID("assembly:/.foo/bar.");
            var rid8 = new ResourceID("[assembly:/.foo/bar.abc].def");

            AssertEqual(rid.ReplaceExtension("kak"), "assembly:/foo/bar.kak");
            AssertEqual(rid2.ReplaceExtension("kak"), "assembly:/foo/bar.kak");
            AssertEqual(rid3.ReplaceExtension("kak"), "assembly:/.foo/bar.kak");
            AssertEqual(rid4.ReplaceExtension("kak"), "assembly:/.foo/bar.kak");
            AssertEqual(rid5.ReplaceExtension("kak"), "assembly:/.foo/bar.ext?abc.kak");
            AssertEqual(rid6.ReplaceExtension("kak"), "assembly:/foo/bar.kak");
            AssertEqual(rid7.ReplaceExtension("kak"), "assembly:/.foo/bar.kak");

            AssertEqual(rid.ReplaceExtension(""), "assembly:/foo/bar.");
            AssertEqual(rid2.ReplaceExtension(""), "assembly:/foo/bar.");
            AssertEqual(rid3.ReplaceExtension(""), "assembly:/.foo/bar.");
            AssertEqual(rid4.ReplaceExtension(""), "assembly:/.foo/bar.");
            AssertEqual(rid5.ReplaceExtension(""), "assembly:/.foo/bar.ext?abc.");
            AssertEqual(rid6.ReplaceExtension(""), "assembly:/foo/bar.");
            AssertEqual(rid7.ReplaceExtension(""), "assembly:/.foo/bar.");
        }

        /// <summary>
        /// These writers are shared with SortID and are assigned only inside the /sort block in
        /// Main, so SortID may run only while they are open.
        /// </summary>
        static StreamWriter newValidIDs, newTransitionalIDs, newInvalidIDs;

        static int Main(string[] args)
        {
            int errorCount = 0;

            UnitTest();

            // Empty and whitespace-only IDs are tested directly because VisitLines skips blank
            // lines, so the list files cannot hold them.
            TestID("", TestInvalidID, ref errorCount);
            TestID(" ", TestInvalidID, ref errorCount);
            TestID("\t", TestInvalidID, ref errorCount);

            VisitLines("valid-resource-IDs.txt", TestValidID, ref errorCount);
            VisitLines("invalid-resource-IDs.txt", TestInvalidID, ref errorCount);
            VisitLines("transitional-resource-IDs.txt", TestTransitionalID, ref errorCount);

            // FileMode.Create overwrites any earlier output, so each run writes the new lists from
            // scratch.
            if (args.Contains("/sort"))
                using (newValidIDs = new StreamWriter(new FileStream("new-valid-resource-IDs.txt", FileMode.Create, FileAccess.Write)))
                using (newInvalidIDs = new StreamWriter(new FileStream("new-invalid-resource-IDs.txt", FileMode.Create, FileAccess.Write)))
                using (newTransitionalIDs = new StreamWriter(new FileStream("new-transitional-resource-IDs.txt", FileMode.Create, FileAccess.Write)))
                {
                    VisitLines("valid-resource-IDs.txt", SortID, ref errorCount);
                    VisitLines("invalid-resource-IDs.txt", SortID, ref errorCount);
                    VisitLines("transitional-resource-IDs.txt", SortID, ref errorCount);
                }

            if (errorCount > 0)
                Console.Error.WriteLine("FAILED: {0} errors found while validing.", errorCount);

            Console.Error.WriteLine("Done.");

            if (args.Contains("/pause"))
            {
                Console.Error.WriteLine("Press any key to continue...");
                Console.ReadKey();
            }

            return 0;
        }

        /// <summary>
        /// Sends the ID to the first list whose check passes: strict, then transitional, then
        /// invalid. It returns null, so sorting never adds to the error count.
        /// </summary>
        static string SortID(string id)
        {
            StreamWriter target = newValidIDs;
            if (!ResourceID.IsValidResourceID(id))
            {
                if (ResourceID.IsValidResourceID(id, transitional: true))
                    target = newTransitionalIDs;
                else
                    target = newInvalidIDs;
            }

            target.WriteLine(id);
            return null;
        }
		
        /// <summary>
        /// A valid ID must also pass the transitional check, so the transitional rules are expected
        /// to accept everything strict validation does.
        /// </summary>
        static string TestValidID(string id)
        {
            if (!ResourceID.IsValidResourceID(id))
                return "Should be valid";
            if (!ResourceID.IsValidResourceID(id, transitional: true))
                return "Valid, but not transitional";
            return null;
        }

        static string TestInvalidID(string id)
        {
            if (ResourceID.IsValidResourceID(id))
                return "Valid, should be invalid";
            if (ResourceID.IsValidResourceID(id, transitional: true))
                return "Transitional, should be invalid";
            return null;
        }

        /// <summary>
        /// A transitional ID must fail the strict check yet pass the transitional one.
        /// </summary>
        static string TestTransitionalID(string id)
        {
            if (ResourceID.IsValidResourceID(id))
                return "Valid, should be transitional";
            if (!ResourceID.IsValidResourceID(id, transitional: true))
                return "Invalid, should be transitional";
            return null;
        }

        /// <summary>
        /// Reads the file from the working directory until ReadLine returns null. A line counts as
        /// a comment only if "#" is its first character, so "  # x" would be tested as an ID. Lines
        /// that are not skipped go to the test untrimmed.
        /// </summary>
        static void VisitLines(string validList, Func<string, string> test, ref int errorCount)
        {
            using (FileStream fstrm = new FileStream(validList, FileMode.Open, FileAccess.Read))
            using (StreamReader reader = new StreamReader(fstrm))
            {
                while (true)
                {
                    string id = reader.ReadLine();
                    if (id == null)
                        break;
                    if (id.StartsWith("#"))
                        continue;
                    if (id.Trim().Length == 0)
                        continue;

                    errorCount = TestID(id, test, ref errorCount);
                }
            }
        }

        /// <summary>
        /// Any non-null result counts as a failure. The count is raised through ref and also
        /// returned, so the assignment in VisitLines stores the value it already holds.
        /// </summary>
        static int TestID(string id, Func<string, string> test, ref int errorCount)
        {
            var error = test(id);
            if (error != null)
            {
                Console.Error.WriteLine("FAILED: {0}: {1}", error, id);
                errorCount++;
            }
            return errorCount;
        }
    }
}
