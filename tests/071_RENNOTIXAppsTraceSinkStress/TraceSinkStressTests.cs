using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using NUnit.Framework;
using RENNOTIX.Tools.Trace;

namespace Tests.TraceSinkStress
{
    /// <summary>
    /// Runs TraceSinkStress.exe from a scratch folder (its libraries found in the test folder
    /// through MONO_PATH, a no-op TraceSink.exe beside it) and takes its connections on the trace
    /// sink's writer port.
    /// </summary>
    [TestFixture]
    public class TraceSinkStressTests
    {
        /// <summary>
        /// Several runs at once, as a build machine starts them: each run ends right after its
        /// last message, before its connection is made.
        /// </summary>
        [Test]
        public void Main_DeliversAllMessagesBeforeTheProcessEnds()
        {
            const int runs = 12;
            string testDir = TestContext.CurrentContext.TestDirectory;
            foreach (int pid in Tests.TraceViewerProgram.TraceViewerTests.SinkProcesses().Keys)
            {
                try { Process.GetProcessById(pid).Kill(); }
                catch (ArgumentException) { }
            }
            var folder = Path.Combine(Path.GetTempPath(), "tracesinkstress-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var listener = new TcpListener(IPAddress.Loopback, TraceSinkProtocol.WRITER_PORT);
            var processes = new List<Process>();
            try
            {
                File.Copy(Path.Combine(testDir, "TraceSinkStress.exe"), Path.Combine(folder, "TraceSinkStress.exe"));
                Tests.CreateSushiBuild.CreateSushiBuildTests.WriteTraceSinkStandIn(folder);
                var info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "TraceSinkStress.exe") + "\" 20")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = folder
                };
                info.EnvironmentVariables["MONO_PATH"] = testDir;
                listener.Start();
                for (int i = 0; i < runs; i++)
                {
                    var process = Process.Start(info);
                    process.OutputDataReceived += (sender, e) => { };
                    process.ErrorDataReceived += (sender, e) => { };
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    processes.Add(process);
                }

                // Each connection carries the byte-order mark, then length-prefixed frames: the
                // context message and one frame a message, until the program closes it.
                int frames = 0;
                var readers = new List<Task>();
                var stopwatch = Stopwatch.StartNew();
                while ((processes.Any(p => !p.HasExited) || listener.Pending()) && stopwatch.Elapsed < TimeSpan.FromSeconds(60))
                {
                    if (!listener.Pending())
                    {
                        Thread.Sleep(50);
                        continue;
                    }
                    var client = listener.AcceptTcpClient();
                    readers.Add(Task.Run(() =>
                    {
                        using (client)
                        using (var reader = new BinaryReader(client.GetStream()))
                        {
                            reader.ReadUInt32();
                            try
                            {
                                while (true)
                                {
                                    reader.ReadBytes(reader.ReadInt32());
                                    Interlocked.Increment(ref frames);
                                }
                            }
                            catch (EndOfStreamException) { }
                        }
                    }));
                }
                Task.WaitAll(readers.ToArray());
                CollectionAssert.AreEqual(Enumerable.Repeat(0, runs), processes.Select(p => p.HasExited ? p.ExitCode : -100));
                Assert.AreEqual(runs * 21, frames);
            }
            finally
            {
                foreach (var process in processes)
                {
                    if (!process.HasExited)
                        process.Kill();
                    process.Dispose();
                }
                listener.Stop();
                Directory.Delete(folder, true);
            }
        }
    }
}
