using System;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace Tests.CreateSushiBuild
{
    /// <summary>
    /// CreateSushiBuild takes the engine build from two folders above its exe and the tools from
    /// its own folder, so it runs as its own process from a copy in a scratch build layout (its
    /// libraries are found in the test folder through MONO_PATH).
    /// </summary>
    [TestFixture]
    public class CreateSushiBuildTests
    {
        private static readonly string[] RuntimeFiles =
        {
            "engine.exe", "engine.pdb", "g2base.dll", "g2base.pdb", "physx3common.dll", "nvToolsExt64_1.dll",
            "game.core.dll", "game.core.pdb", "runtime.core.dll", "runtime.core.pdb", "system.core.dll", "system.core.pdb",
            "hitman5.dll", "hitman5.pdb", "steam_api64.dll", "sf_license.txt", "sf_video_license.txt", "d3dcompiler_46.dll"
        };

        // The game's own tool files; the others come from the build (the test folder).
        private static readonly string[] ToolFiles = { "engine-with-log.bat", "gameLauncher.exe", "gamelauncher.exe.config", "tracesink.ini" };

        private static readonly string[] BuiltToolFiles =
        {
            "CreateSushiBuild.exe", "GameInfo.dll", "RENNOTIX.Tools.ActionSystem.dll", "RENNOTIX.Tools.Base.dll", "RENNOTIX.Tools.G2Utility.dll",
            "RENNOTIX.Tools.Trace.dll", "RENNOTIX.Tools.TraceViewer.dll", "RENNOTIX.ToolsBase.Controls.dll", "traceviewer.exe", "IniFileScrambler.exe"
        };

        // Every G2Application program starts the trace viewer TraceSink.exe from its own folder;
        // the viewer is not part of this test, so a no-op executable stands in for it.
        internal static void WriteTraceSinkStandIn(string folder)
        {
            var path = Path.Combine(folder, "TraceSink.exe");
            File.WriteAllText(path, "#!/bin/sh\nexit 0\n");
            using (var chmod = Process.Start("chmod", "+x \"" + path + "\""))
            {
                chmod.WaitForExit();
            }
        }

        [Test]
        public void Main_AssemblesPcBuildFolder()
        {
            var root = Path.Combine(Path.GetTempPath(), "sushi_" + Guid.NewGuid().ToString("N"));
            var exeDir = Path.Combine(root, "tools", "bin");
            var engineDir = Path.Combine(root, "x64", "GameRelease");
            var packages = Path.Combine(root, "packages");
            var dest = Path.Combine(root, "out");
            Directory.CreateDirectory(exeDir);
            Directory.CreateDirectory(engineDir);
            Directory.CreateDirectory(packages);
            try
            {
                var testDir = TestContext.CurrentContext.TestDirectory;
                foreach (var file in BuiltToolFiles)
                    File.Copy(Path.Combine(testDir, file), Path.Combine(exeDir, file));
                foreach (var file in ToolFiles)
                    File.WriteAllText(Path.Combine(exeDir, file), file);
                WriteTraceSinkStandIn(exeDir);
                foreach (var file in RuntimeFiles)
                    File.WriteAllText(Path.Combine(engineDir, file), file);
                File.WriteAllText(Path.Combine(exeDir, "engine.ini"), "[application]\r\nLOG=1\r\n[other]\r\nX=1");
                File.WriteAllText(Path.Combine(exeDir, "win32_template_user.ini"), "[application]\r\nSCENE=<bootscene>\r\n<extra_application_lines>");
                File.WriteAllText(Path.Combine(packages, "chunk0.rpkg"), "package");

                var info = new ProcessStartInfo("mono", string.Format("\"{0}\" /platform=pc /builds=gamerelease \"/destpath={1}\" /bootscene=assembly:/boot.entity /locales=en,de \"/versionstring=v1, cl: 42\" {2} -ao ProjectPath \"{3}\" -ao NonInteractiveMode 1",
                    Path.Combine(exeDir, "CreateSushiBuild.exe"), dest, Path.Combine("..", "..", "packages"), root))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    WorkingDirectory = exeDir
                };
                info.EnvironmentVariables["MONO_PATH"] = testDir;
                // An argument starting with '/' is an option, so the package folder is given
                // relative to the working folder.
                string output;
                using (var process = Process.Start(info))
                {
                    output = process.StandardOutput.ReadToEnd();
                    Assert.IsTrue(process.WaitForExit(60000));
                    Assert.AreEqual(0, process.ExitCode, output);
                }

                var build = Path.Combine(dest, "GameRelease");
                Assert.IsTrue(File.Exists(Path.Combine(build, "engine.exe")));
                Assert.IsTrue(File.Exists(Path.Combine(build, "TraceSink.exe")));
                Assert.IsTrue(File.Exists(Path.Combine(dest, "Runtime", "chunk0.rpkg")));
                Assert.IsFalse(Directory.Exists(packages), "the packages are moved");
                var engineIni = File.ReadAllText(Path.Combine(build, "engine.ini"));
                StringAssert.Contains("SCENE=assembly:/boot.entity", engineIni);
                StringAssert.Contains("AvailableLocales=en,de", engineIni);
                StringAssert.Contains("v1, cl: 42", File.ReadAllText(Path.Combine(build, "version.txt")));
                var gameInfo = File.ReadAllText(Path.Combine(build, "gameinfo.txt"));
                StringAssert.Contains("Platform=pc", gameInfo);
                StringAssert.Contains("Type=Sushi", gameInfo);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
