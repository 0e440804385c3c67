/*
 * Checks the validator's dependency and include rules against an ini written to a temporary folder
 * and a solution built in memory. Validate and Validator_IsLegal reach the Validator type by
 * reflection. The first builds an instance from the solution and the context and runs its Validate
 * method; the second calls the static IsLegalLibraryDependency. The test reads the ini into a
 * Context and checks which error types are enabled and which project pairs are legal. It then adds
 * files and include records to the solution and validates twice, using the same context both
 * times.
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
    /// The validator's rules on a solution's projects and includes as the parser records them,
    /// configured by a platform.validator.ini.
    /// </summary>
    [TestFixture]
    public class ValidatorTests
    {
        private static bool Validate(Context context, SolutionInfo solution)
        {
            // Validator is looked up by name in the assembly that holds Context. The NonPublic
            // flag lets a non-public constructor match, as long as it takes (solution, context) in
            // that order.
            var type = typeof(Context).Assembly.GetType("SourceCodeValidator.Validator");
            var validator = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { solution, context }, null);
            // Validate is invoked with no arguments, and the cast assumes it returns bool.
            return (bool)type.GetMethod("Validate").Invoke(validator, null);
        }

        /// <summary>
        /// The file is created with its owning project and also registered in that project's file
        /// list, so both sides know of it.
        /// </summary>
        private static ProjectFileInfo AddFile(ProjectInfo project, string path)
        {
            var file = new ProjectFileInfo(project, path);
            project.AddFile(file);
            return file;
        }

        [Test]
        public void Validate_ReportsIllegalAndInternalIncludesByIniRules()
        {
            var dir = Path.Combine(Path.GetTempPath(), "validator_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var ini = Path.Combine(dir, "platform.validator.ini");
            // The application section enables only the IllegalDependency and IncludeFromInternal
            // checks. The dependencies section lets Game use Engine and lets any project matching
            // Tool* use Engine.
            File.WriteAllText(ini, "[application]\nSolutionFile=game.sln\nCheckedErrors=IllegalDependency,IncludeFromInternal\n" +
                "SourceFileExtensions=.cpp,.h\n\n[dependencies]\nGame=Engine\nTool*=Engine\n");
            try
            {
                var context = new Context(new FileInfo(ini));
                Assert.IsTrue(context.CheckForError(ErrorType.IllegalDependency));
                Assert.IsFalse(context.CheckForError(ErrorType.AngleBrackets));
                // ToolEditor is covered by the Tool* wildcard entry. Engine has no entry that
                // allows Game, so the reverse direction is illegal.
                Assert.IsTrue(Validator_IsLegal(context, "ToolEditor", "Engine"));
                Assert.IsFalse(Validator_IsLegal(context, "Engine", "Game"));

                var solution = new SolutionInfo();
                var game = solution.GetProject("Game");
                var engine = solution.GetProject("Engine");
                var gameCpp = AddFile(game, Path.Combine(dir, "game", "game.cpp"));
                var engineH = AddFile(engine, Path.Combine(dir, "engine", "engine.h"));
                var engineCpp = AddFile(engine, Path.Combine(dir, "engine", "engine.cpp"));
                // A Game file including an Engine header follows the Game=Engine rule, so the
                // first run finds no error.
                gameCpp.Includes.Add(new KeyValuePair<ProjectFileInfo, int>(engineH, 1));
                Assert.IsTrue(Validate(context, solution));
                Assert.AreEqual(0, context.errorCount);

                var gameH = AddFile(game, Path.Combine(dir, "game", "game.h"));
                var engineInternal = AddFile(engine, Path.Combine(dir, "engine", "engine_internal.h"));
                engineCpp.Includes.Add(new KeyValuePair<ProjectFileInfo, int>(gameH, 3));
                gameCpp.Includes.Add(new KeyValuePair<ProjectFileInfo, int>(engineInternal, 2));
                // Two errors are expected: an Engine source includes a Game header, against the
                // allowed direction, and a Game source includes engine_internal.h.
                Assert.IsFalse(Validate(context, solution));
                Assert.AreEqual(2, context.errorCount);
            }
            finally
            {
                // The recursive delete removes the ini and the folder even when an assertion has
                // failed.
                Directory.Delete(dir, true);
            }
        }

        private static bool Validator_IsLegal(Context context, string project, string dependent)
        {
            var type = typeof(Context).Assembly.GetType("SourceCodeValidator.Validator");
            // The method is static, so Invoke gets a null target. The overload is picked by its
            // exact parameter types.
            return (bool)type.GetMethod("IsLegalLibraryDependency", new[] { typeof(Context), typeof(string), typeof(string) }).Invoke(null, new object[] { context, project, dependent });
        }
    }
}
