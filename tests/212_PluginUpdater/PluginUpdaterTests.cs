/*
 * Runs the plugin updater as its own process over a scratch folder laid out fresh for each test,
 * and checks what it copies, writes and deletes. SetUp copies the executable into a tool folder
 * with settings that include two plugin descriptions: App, whose base folder exists, and Missing,
 * whose folder does not. Run adds the console flag and a ProjectPath option, gathers stdout and
 * stderr, and returns the exit code. TearDown removes the whole scratch tree. One test deletes the
 * plugin source between its two calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace Tests.PluginUpdater
{
    /// <summary>
    /// PluginUpdater reads its settings beside its exe, so it runs as its own process from a copy
    /// in a scratch folder (its libraries are found in the test folder through MONO_PATH).
    /// </summary>
    [TestFixture]
    public class PluginUpdaterTests
    {
        private string root;
        private string exe;

        [SetUp]
        public void SetUp()
        {
            // A GUID-named folder per test keeps runs from seeing each other's files.
            root = Path.Combine(Path.GetTempPath(), "pluginupdater_" + Guid.NewGuid().ToString("N"));
            var tool = Path.Combine(root, "tool");
            Directory.CreateDirectory(tool);
            exe = Path.Combine(tool, "PluginUpdater.exe");
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "PluginUpdater.exe"), exe);
            WriteTraceSinkStandIn(tool);
            Directory.CreateDirectory(Path.Combine(root, "project", "plugins"));
            // Source of the copy that UpdateAll checks; the text "plugin" is what the destination
            // must hold afterwards.
            File.WriteAllText(Path.Combine(root, "project", "plugins", "my.dll"), "plugin");
            Directory.CreateDirectory(Path.Combine(root, "app"));
            // Target of the DeleteFile step in app.xml; UpdateAll asserts it is gone.
            File.WriteAllText(Path.Combine(root, "app", "old.dll"), "old");

            File.WriteAllText(Path.Combine(tool, "PluginUpdater.Settings.xml"),
                "<Settings><PluginInclude href=\"app.xml\" /><PluginInclude href=\"missing.xml\" /></Settings>");
            // AppDir resolves to root/app, so [AppDir]/plugins/my.dll is root/app/plugins/my.dll
            // and the project location is root/app/project, the paths the UpdateAll test reads
            // back.
            File.WriteAllText(Path.Combine(tool, "app.xml"),
                "<Plugin name=\"App\">" +
                "<Path ID=\"AppDir\" type=\"path\"><Base>" + root + "</Base><Path>app</Path></Path>" +
                "<ProjectLocation><Destination>[AppDir]/project</Destination></ProjectLocation>" +
                "<File><Source RelativeToProjectPath=\"true\">plugins/my.dll</Source><Destination>[AppDir]/plugins/my.dll</Destination></File>" +
                "<DeleteFile><Filename>[AppDir]/old.dll</Filename></DeleteFile>" +
                "</Plugin>");
            // Its path root/nothere is never created, so this application counts as not installed
            // and is skipped.
            File.WriteAllText(Path.Combine(tool, "missing.xml"),
                "<Plugin name=\"Missing\"><Path ID=\"M\" type=\"path\"><Base>" + root + "</Base><Path>nothere</Path></Path></Plugin>");
        }

        // Every G2Application program starts the trace viewer TraceSink.exe from its own folder;
        // the viewer is not part of this test, so a no-op executable stands in for it.
        private static void WriteTraceSinkStandIn(string folder)
        {
            var path = Path.Combine(folder, "TraceSink.exe");
            File.WriteAllText(path, "#!/bin/sh\nexit 0\n");
            // Waits for chmod so the file is executable before any updater run starts it.
            using (var chmod = Process.Start("chmod", "+x \"" + path + "\""))
            {
                chmod.WaitForExit();
            }
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(root, true);
        }

        private int Run(string args, out string output)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args + " -console -ao ProjectPath \"" + Path.Combine(root, "project") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["MONO_PATH"] = TestContext.CurrentContext.TestDirectory;
            using (var process = Process.Start(info))
            {
                // Both streams are joined into one string that serves as assertion message and as
                // text to search.
                output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                // Bounds the wait at 60 seconds; the exit code is read only after the process has
                // ended.
                Assert.IsTrue(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        [Test]
        public void UpdateAll_CopiesPluginsWritesBackLinksDeletesAndSkipsMissingApplications()
        {
            string output;
            Assert.AreEqual(0, Run("updateall", out output), output);

            Assert.AreEqual("plugin", File.ReadAllText(Path.Combine(root, "app", "plugins", "my.dll")));
            Assert.IsFalse(File.Exists(Path.Combine(root, "app", "old.dll")));
            // The link written under the project location must point back at the ProjectPath that
            // Run passes.
            StringAssert.Contains("ProjectPath=" + Path.Combine(root, "project"), File.ReadAllText(Path.Combine(root, "app", "project", "projectselect.ini")));
            Assert.IsTrue(File.Exists(Path.Combine(root, "app", "project", "buildselect.ini")));
            StringAssert.Contains("Skipped. Application not installed.", output);

            // A second run lists the applications, reporting App installed and Missing not.
            Assert.AreEqual(0, Run("print", out output), output);
            StringAssert.Contains("* App : Installed", output);
            StringAssert.Contains("* Missing : Not Installed", output);
        }

        [Test]
        public void Update_FailsForUnknownApplicationAndMissingSource()
        {
            string output;
            Assert.AreEqual(1, Run("update Nope", out output), output);
            StringAssert.Contains("Unknown application name: Nope", output);

            // With the plugin source gone, the File step for App has nothing to copy and the
            // update exits with 1.
            File.Delete(Path.Combine(root, "project", "plugins", "my.dll"));
            Assert.AreEqual(1, Run("update App", out output), output);
            StringAssert.Contains("cannot be found", output);
        }
    }
}
