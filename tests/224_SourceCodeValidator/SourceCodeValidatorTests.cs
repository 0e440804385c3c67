/*
 * Runs SourceCodeValidator.exe in-process against a fresh copy of the sourcecodevalidator-example
 * folder and checks the text it prints. SetUp copies every file into a uniquely named temp folder
 * and TearDown deletes it, so each test works on its own copy. Run loads the executable's assembly
 * and invokes its entry point with the ini path as the only argument, returning the int result.
 * Capture swaps Console.Out for a StringWriter around any call and restores it even when the call
 * throws. The last test skips Main: it builds a Validator by reflection around a hand-made
 * SolutionInfo to check the report of dependency cycles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NUnit.Framework;
using SourceCodeValidator;
using SourceCodeValidator.Data;

namespace Tests.SourceCodeValidator
{
    /// <summary>
    /// `SourceCodeValidator <platform.validator.ini>` on the shipped example solution (bin/sourcecodevalidator-example),
    /// read through the Visual Studio stand-in, and the cycle check of the legal dependencies.
    /// </summary>
    [TestFixture]
    public class SourceCodeValidatorTests
    {
        /// <summary>
        /// Root of the current test's copy; it is set in SetUp and deleted in TearDown.
        /// </summary>
        private string dir;

        [SetUp]
        public void CopyExample()
        {
            // The validator lower-cases every path, so the copy lies under a lower-case folder.
            string source = Path.Combine(TestContext.CurrentContext.TestDirectory, "sourcecodevalidator-example");
            // Guid format "N" gives 32 lower-case hex digits with no hyphens, so the whole folder
            // name stays lower-case, as the validator's lower-cased paths need.
            dir = Path.Combine(Path.GetTempPath(), "sourcecodevalidator_" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Cutting the source prefix and its separator gives the relative path; for example
                // source/game/game.cpp becomes dir/game/game.cpp.
                string copy = Path.Combine(dir, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        [TearDown]
        public void DeleteCopy()
        {
            // Recursive, so the copied tree is removed together with any file a test wrote into
            // it.
            Directory.Delete(dir, true);
        }

        private static int Run(string ini, out string output)
        {
            var program = Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "SourceCodeValidator.exe"));
            // The argument array is wrapped in an object[] because Main takes a single string[]
            // parameter; the boxed result is cast to int, so Main must return int.
            return (int)Capture(() => program.EntryPoint.Invoke(null, new object[] { new[] { ini } }), out output);
        }

        private static object Capture(Func<object> action, out string output)
        {
            // The original writer is kept so it can be put back in the finally block.
            TextWriter console = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                return action();
            }
            finally
            {
                // Restoring in finally keeps later output out of this writer even when the call
                // throws; output is filled in on both paths.
                Console.SetOut(console);
                output = writer.ToString();
            }
        }

        [Test]
        public void Main_ReportsTheRuleViolationsOfTheReleaseBuild()
        {
            string output;
            // Exit code 1 means violations were reported.
            Assert.AreEqual(1, Run(Path.Combine(dir, "platform.validator.ini"), out output));

            // Strips the temp-folder prefix and turns backslashes into slashes, so the expected
            // lines below are relative and use one separator style.
            string lines = output.Replace(dir + Path.DirectorySeparatorChar, "").Replace('\\', '/');
            StringAssert.Contains("Switching configuration from Debug|Win32 to Release|Win32", lines);
            StringAssert.Contains("engine(0): error(MissingProjectFile) : file 'engine/engine_math.cpp' not found!", lines);
            StringAssert.Contains("game/game.cpp(4): error(AngleBrackets)", lines);
            StringAssert.Contains("game/game.cpp(7): error(MissingProjectFile) : file 'settings.h' not found!", lines);
            StringAssert.Contains("game/version.h(0): error(FileInMultipleProjects) : in game, tooleditor", lines);
            StringAssert.Contains("game/game.cpp(3): error(IncludeFromInternal) : internal file of 'engine'", lines);
            StringAssert.Contains("tools/tooleditor/editor.cpp(2): error(IllegalDependency) : illegal dependency from 'tooleditor' to 'game'", lines);
            // The illegal dependency also appears in quoted arrow form.
            StringAssert.Contains("\"tooleditor\" -> \"game\"", lines);
            // game -> engine is legal by game's project reference; sandbox is not built in Release and
            // engine's "_external" folder is not walked, so their missing includes go unreported.
            StringAssert.Contains("7 errors (3 projects, 9 project files checked).", lines);
        }

        [Test]
        public void Main_FailsWithoutTheSolutionOrItsReleaseConfiguration()
        {
            string output;
            // An ini with an empty dependencies section that points at a solution file that does
            // not exist.
            File.WriteAllText(Path.Combine(dir, "none.ini"), "[application]\nSolutionFile=none.sln\n[dependencies]\n");
            Assert.AreEqual(1, Run(Path.Combine(dir, "none.ini"), out output));
            StringAssert.Contains("none.sln(0): error(General) : File does not exist", output);

            // A minimal solution that declares only Debug|Win32, so the Release|Win32 lookup
            // fails.
            File.WriteAllText(Path.Combine(dir, "debug.sln"), "Global\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\n\t\tDebug|Win32 = Debug|Win32\n\tEndGlobalSection\nEndGlobal\n");
            File.WriteAllText(Path.Combine(dir, "debug.ini"), "[application]\nSolutionFile=debug.sln\n[dependencies]\n");
            Assert.AreEqual(1, Run(Path.Combine(dir, "debug.ini"), out output));
            StringAssert.Contains("debug.sln(0): error(General) : \"Release|Win32\" configuration not found", output);
        }

        [Test]
        public void Validate_ListsCyclesAmongTheLegalDependencies()
        {
            // CheckedErrors limits the run to the legal-dependency check. The rules form the cycle
            // a → b → c → a, and d only points into it.
            File.WriteAllText(Path.Combine(dir, "cycle.ini"), "[application]\nSolutionFile=game.sln\nCheckedErrors=ValidateLegalDependency\n\n[dependencies]\na=b\nb=c\nc=a\nd=a\n");
            var context = new Context(new FileInfo(Path.Combine(dir, "cycle.ini")));
            var solution = new SolutionInfo();
            // Each return value is discarded; the calls are made only for their effect on
            // solution.
            foreach (string name in new[] { "a", "b", "c", "d" })
                solution.GetProject(name);

            // Validator is looked up by name and built with non-public binding flags from the
            // solution and context.
            var type = typeof(Context).Assembly.GetType("SourceCodeValidator.Validator");
            var validator = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { solution, context }, null);
            string output;
            // Validate must return true here, and its printed report is captured for the check
            // below.
            Assert.IsTrue((bool)Capture(() => type.GetMethod("Validate").Invoke(validator, null), out output));
            // One cycle, as the path a -> b -> c met it again; d only leads into it.
            StringAssert.Contains("cycles found in legal dependencies:" + Environment.NewLine + "b -> c -> a ->" + Environment.NewLine + "\n", output);
        }
    }
}
