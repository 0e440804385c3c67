using System;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace Tests.MetricsGenerator
{
    /// <summary>
    /// The generator runs the T4 host TextTransform.exe in the folder its setting names (".", the
    /// folder it is started in); the test starts a copy of it in a scratch folder holding the
    /// template and the host.
    /// </summary>
    [TestFixture]
    public class MetricsGeneratorTests
    {
        // Every G2Application program starts the trace viewer TraceSink.exe from its own folder;
        // the viewer is not part of this test, so a no-op executable stands in for it.
        private static void WriteTraceSinkStandIn(string folder)
        {
            var path = Path.Combine(folder, "TraceSink.exe");
            File.WriteAllText(path, "#!/bin/sh\nexit 0\n");
            using (var chmod = Process.Start("chmod", "+x \"" + path + "\""))
            {
                chmod.WaitForExit();
            }
        }

        [Test]
        public void Main_RunsTemplateInConfiguredFolder()
        {
            var root = Path.Combine(Path.GetTempPath(), "metrics_" + Guid.NewGuid().ToString("N"));
            var folder = Path.Combine(root, "MetricsGenerator");
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "GenerateMetrics.tt"),
                    "<#@ template language=\"C#\" #>\n<#@ output extension=\".cs\" #>\n" +
                    "<# foreach (var name in new[] { \"Kills\", \"Deaths\" }) { #>public class <#= name #>Metric { }\n<# } #>");
                var testDir = TestContext.CurrentContext.TestDirectory;
                var exeDir = Path.Combine(root, "bin");
                Directory.CreateDirectory(exeDir);
                File.Copy(Path.Combine(testDir, "MetricsGenerator.exe"), Path.Combine(exeDir, "MetricsGenerator.exe"));
                File.Copy(Path.Combine(testDir, "MetricsGenerator.exe.config"), Path.Combine(exeDir, "MetricsGenerator.exe.config"));
                WriteTraceSinkStandIn(exeDir);
                File.Copy(Path.Combine(testDir, "TextTransform.exe"), Path.Combine(folder, "TextTransform.exe"));
                File.Copy(Path.Combine(testDir, "Mono.TextTemplating.dll"), Path.Combine(folder, "Mono.TextTemplating.dll"));
                var info = new ProcessStartInfo("mono", "\"" + Path.Combine(exeDir, "MetricsGenerator.exe") + "\" -ao NonInteractiveMode 1")
                {
                    UseShellExecute = false,
                    WorkingDirectory = folder
                };
                info.EnvironmentVariables["MONO_PATH"] = testDir;
                using (var process = Process.Start(info))
                {
                    Assert.IsTrue(process.WaitForExit(120000));
                    Assert.AreEqual(0, process.ExitCode);
                }

                var generated = File.ReadAllText(Path.Combine(folder, "GenerateMetrics.cs"));
                StringAssert.Contains("public class KillsMetric { }", generated);
                StringAssert.Contains("public class DeathsMetric { }", generated);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
