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
            // Each connection carries the byte-order mark, then length-prefixed frames: the
            // context message and one frame a message, until the program closes it.
            int frames = 0;
            var exitCodes = RunStress(runs, client => Interlocked.Add(ref frames, ReadFrames(client)));
            CollectionAssert.AreEqual(Enumerable.Repeat(0, runs), exitCodes);
            Assert.AreEqual(runs * 21, frames);
        }

        /// <summary>
        /// A sink that drops each connection as it takes it (as one does that fails right after
        /// it started listening): the programs still end normally.
        /// </summary>
        [Test]
        public void Main_EndsNormallyWhenTheSinkDropsTheConnection()
        {
            var exitCodes = RunStress(3, client => client.Client.LingerState = new LingerOption(true, 0));
            CollectionAssert.AreEqual(new[] { 0, 0, 0 }, exitCodes);
        }

        /// <summary>
        /// A sink that drops the connection right after the context message while the program
        /// keeps tracing: the later messages are not kept (each kept one is tried again at exit,
        /// failing to send).
        /// </summary>
        [Test]
        public void Main_KeepsNoMessagesAfterTheSinkDropsTheConnection()
        {
            const int messages = 200000;
            int failedSends = 0;
            var exitCodes = RunStress(1, client =>
            {
                var reader = new BinaryReader(client.GetStream());
                reader.ReadUInt32();
                reader.ReadBytes(reader.ReadInt32());
                client.Client.LingerState = new LingerOption(true, 0);
            }, messages: messages, error: line => { if (line != null && line.StartsWith("Failed sending data")) Interlocked.Increment(ref failedSends); });
            CollectionAssert.AreEqual(new[] { 0 }, exitCodes);
            Assert.Less(failedSends, messages / 2);
        }

        /// <summary>
        /// A run from a folder without the viewer TraceSink.exe, which it cannot start, still
        /// connects to the sink that listens, delivers its messages and ends normally.
        /// </summary>
        [Test]
        public void Main_DeliversAllMessagesWhenTheViewerCannotBeStarted()
        {
            int frames = 0;
            var exitCodes = RunStress(1, client => frames += ReadFrames(client), false);
            CollectionAssert.AreEqual(new[] { 0 }, exitCodes);
            Assert.AreEqual(21, frames);
        }

        /// <summary>
        /// Reads a connection to its end: the byte-order mark, then length-prefixed frames.
        /// Returns the number of frames.
        /// </summary>
        static int ReadFrames(TcpClient client)
        {
            int frames = 0;
            using (var reader = new BinaryReader(client.GetStream()))
            {
                reader.ReadUInt32();
                try
                {
                    while (true)
                    {
                        reader.ReadBytes(reader.ReadInt32());
                        frames++;
                    }
                }
                catch (EndOfStreamException) { }
            }
            return frames;
        }

        /// <summary>
        /// Starts the runs, hands each connection taken on the writer port to serve (then closes
        /// it) and returns the runs' exit codes, -100 for one still running after a minute.
        /// Without withViewer, the folder holds no TraceSink.exe. Each run traces the given number of
        /// messages and hands its error output lines to error.
        /// </summary>
        static List<int> RunStress(int runs, Action<TcpClient> serve, bool withViewer = true, int messages = 20, Action<string> error = null)
        {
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
                if (withViewer)
                    Tests.CreateSushiBuild.CreateSushiBuildTests.WriteTraceSinkStandIn(folder);
                var info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "TraceSinkStress.exe") + "\" " + messages)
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
                    process.ErrorDataReceived += (sender, e) => error?.Invoke(e.Data);
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    processes.Add(process);
                }

                // Taken as they come (a sink that drops a connection does so at once); the
                // listener stops once the runs have ended and their connections are taken.
                var readers = new List<Task>();
                var accepting = Task.Run(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var client = listener.AcceptTcpClient();
                            lock (readers)
                                readers.Add(Task.Run(() =>
                                {
                                    using (client)
                                        serve(client);
                                }));
                        }
                    }
                    catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                    {
                    }
                });
                var stopwatch = Stopwatch.StartNew();
                while ((processes.Any(p => !p.HasExited) || listener.Pending()) && stopwatch.Elapsed < TimeSpan.FromSeconds(60))
                    Thread.Sleep(50);
                listener.Stop();
                Assert.IsTrue(accepting.Wait(TimeSpan.FromSeconds(60)), "the listener did not stop taking connections");
                Assert.IsTrue(Task.WaitAll(readers.ToArray(), TimeSpan.FromSeconds(60)), "a connection was still being read after a minute");
                return processes.Select(p => p.HasExited ? p.ExitCode : -100).ToList();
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
