using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using NUnit.Framework;
using RENNOTIX.Tools.Base;

namespace Tests.TextListEnumGenerator
{
    /// <summary>
    /// TextListEnumGenerator runs as its own process from a copy in a scratch folder (its libraries
    /// are found in the test folder through MONO_PATH).
    /// </summary>
    [TestFixture]
    public class TextListEnumGeneratorTests
    {
        private string folder;

        [SetUp]
        public void SetUp()
        {
            folder = Path.Combine(Path.GetTempPath(), "textlistenum_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "TextListEnumGenerator.exe"), Path.Combine(folder, "TextListEnumGenerator.exe"));
            // Every G2Application program starts the trace viewer TraceSink.exe from its own
            // folder; the viewer is not part of this test, so a no-op executable stands in for it.
            var traceSink = Path.Combine(folder, "TraceSink.exe");
            File.WriteAllText(traceSink, "#!/bin/sh\nexit 0\n");
            using (var chmod = Process.Start("chmod", "+x \"" + traceSink + "\""))
            {
                chmod.WaitForExit();
            }
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(folder, true);
        }

        private string Run(string file)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "TextListEnumGenerator.exe") + "\" \"" + file + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["MONO_PATH"] = TestContext.CurrentContext.TestDirectory;
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd();
                Assert.IsTrue(process.WaitForExit(60000));
                return output;
            }
        }

        [Test]
        public void Main_PrintsOneEnumLinePerEntryKeyedByItsHash()
        {
            var file = Path.Combine(folder, "textlist.xml");
            File.WriteAllText(file, "<TextList><Entry name=\"Hello\">Hello there</Entry><Entry name=\"Bye\">Bye</Entry></TextList>");
            var lines = Run(file).Split(new[] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            CollectionAssert.Contains(lines, string.Format("\tHello = 0x{0:X8},", CRC32.Compute(Encoding.ASCII.GetBytes("Hello"))));
            CollectionAssert.Contains(lines, string.Format("\tBye = 0x{0:X8},", CRC32.Compute(Encoding.ASCII.GetBytes("Bye"))));
        }

        [Test]
        public void Main_ReportsMissingFile()
        {
            StringAssert.Contains("File not found: /no/such/list.xml", Run("/no/such/list.xml"));
        }
    }
}
