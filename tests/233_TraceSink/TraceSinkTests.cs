/*
 * Integration tests for the trace sink process. The fixture starts a sink or reuses one that
 * already runs, feeds it messages through TraceSinkStress and through raw TCP packets, then polls
 * the sink's log files until those messages show up. StartSink loops until the writer port listens
 * and restarts its own sink whenever that one exits; StopSink kills that sink after a grace
 * period. A raw session sends the byte order mark first, then length-prefixed packets assembled in
 * one buffer whose first four bytes hold the length. The tray test kills every sink, picks Exit
 * from the tray menu through X, and calls StartSink again so later tests still have a sink.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.Trace;
using Tests.Editor;
using Tests.TraceViewerProgram;

namespace Tests.TraceSinkProgram
{
    /// <summary>
    /// Starts bin/TraceSink.exe (the test runs under xvfb-run), sends messages to it with
    /// bin/TraceSinkStress.exe and over its own connection, and reads them back from the sink's
    /// log file (bin/logs/today.log).
    /// </summary>
    [TestFixture]
    public class TraceSinkTests
    {
        private static string BinFolder
        {
            get { return TestContext.CurrentContext.TestDirectory; }
        }

        /// <summary>
        /// Starts the executable from the test folder under mono, with that folder as working
        /// directory. The sink is started without redirection because nothing reads its streams.
        /// </summary>
        private static Process StartMono(string exe, string arguments, bool redirectOutput = true)
        {
            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(BinFolder, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = redirectOutput,
                RedirectStandardError = redirectOutput,
                WorkingDirectory = BinFolder
            };
            return Process.Start(startInfo);
        }

        /// <summary>
        /// Runs TraceSinkStress and returns its exit code and standard output, waiting at most a minute.
        /// </summary>
        private static int RunStress(string arguments, out string output, out int processId)
        {
            var text = new System.Text.StringBuilder();
            using (var stress = StartMono("TraceSinkStress.exe", arguments))
            {
                // Output lines arrive on another thread, hence the lock. Standard error is read
                // and discarded so neither pipe can block the process.
                stress.OutputDataReceived += (sender, e) => { lock (text) text.AppendLine(e.Data); };
                stress.ErrorDataReceived += (sender, e) => { };
                stress.BeginOutputReadLine();
                stress.BeginErrorReadLine();
                Assert.IsTrue(stress.WaitForExit(60000), "TraceSinkStress did not end");
                // The pause leaves the asynchronous readers time to deliver the last lines after
                // the exit.
                Thread.Sleep(500);
                lock (text) output = text.ToString();
                // The id is read before the process is disposed, so log messages can be filtered
                // to this run.
                processId = stress.Id;
                return stress.ExitCode;
            }
        }

        /// <summary>
        /// A completed TCP connect counts as listening, and a refused one raises SocketException.
        /// </summary>
        private static bool IsListening(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Polls every 200 ms until the condition holds or the timeout passes. It never fails on
        /// its own, so callers assert afterwards.
        /// </summary>
        private static void WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition() && stopwatch.Elapsed < timeout)
            {
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// The fixture's own sink, or null when another sink already held the ports at setup. The
        /// tray test replaces it.
        /// </summary>
        private Process sink;

        /// <summary>
        /// Every G2Application program (TraceSinkStress too) starts bin/TraceSink.exe when it finds
        /// none running, and under Mono it never finds one (named mutexes are per process), so a
        /// sink started that way by another test may already hold the ports; then that one is used.
        /// The copies started while a sink holds the ports end at once.
        /// </summary>
        [OneTimeSetUp]
        public void StartSink()
        {
            // A sink that lost the ports to another one ends; if that one ends too, start again.
            var stopwatch = Stopwatch.StartNew();
            // For up to 60 seconds: start a sink whenever none of ours is running, then sleep 200
            // ms.
            while (!IsListening(TraceSinkProtocol.WRITER_PORT) && stopwatch.Elapsed < TimeSpan.FromSeconds(60))
            {
                if (sink == null || sink.HasExited)
                {
                    if (sink != null)
                    {
                        sink.Dispose();
                    }

                    // The exited sink is disposed first, then a new one starts.
                    sink = StartMono("TraceSink.exe", "", false);
                }

                Thread.Sleep(200);
            }
        }

        [OneTimeTearDown]
        public void StopSink()
        {
            // When a sink started elsewhere is in use, there is nothing of ours to stop.
            if (sink == null)
            {
                return;
            }

            // Gives the sinks started by TraceSinkStress time to find the ports taken and end.
            Thread.Sleep(3000);
            if (!sink.HasExited)
            {
                sink.Kill();
                sink.WaitForExit(10000);
            }

            sink.Dispose();
        }

        [Test]
        public void StressMessages_AreWrittenToTheSinksLog()
        {
            Assert.IsTrue(IsListening(TraceSinkProtocol.WRITER_PORT), "No trace sink listens on port {0}", TraceSinkProtocol.WRITER_PORT);
            Assert.IsTrue(IsListening(TraceSinkProtocol.READER_PORT), "No trace sink serves readers on port {0}", TraceSinkProtocol.READER_PORT);

            string output;
            int processId;
            // Sends 50 messages and expects exit code 0 and the success line.
            Assert.AreEqual(0, RunStress("50", out output, out processId));
            StringAssert.StartsWith("Stress testing TraceSink succeeded. Sent 50 messages in ", output);

            // Matches bodies such as "Stress test message 7" and takes the number.
            var pattern = new Regex(@"^Stress test message (\d+)$");
            int[] received = new int[0];
            WaitUntil(() =>
            {
                received = FileTraceLogger.LoadLogFiles(BinFolder)
                    .Where(m => m.ProcessID == processId && pattern.IsMatch(m.Body))
                    .Select(m => int.Parse(pattern.Match(m.Body).Groups[1].Value))
                    .Distinct().ToArray();
                // Stops once 50 distinct numbers are seen or 30 seconds pass. Distinct drops
                // duplicates, and AreEquivalent then requires exactly 0 through 49.
                return received.Length >= 50;
            }, TimeSpan.FromSeconds(30));

            CollectionAssert.AreEquivalent(Enumerable.Range(0, 50), received);
        }

        /// <summary>
        /// Writes the length in machine byte order into the first four bytes, then sends length + 4
        /// bytes, so the payload must already sit at offset 4. For example, a 100-byte payload
        /// sends 104 bytes.
        /// </summary>
        private static void SendFramed(NetworkStream stream, byte[] buffer, int length)
        {
            Array.Copy(BitConverter.GetBytes(length), buffer, 4);
            stream.Write(buffer, 0, length + 4);
        }

        [Test]
        public void RuntimeResourceIds_AreReplacedFromTheMapsSentOnTheConnection()
        {
            Assert.IsTrue(IsListening(TraceSinkProtocol.WRITER_PORT), "No trace sink listens on port {0}", TraceSinkProtocol.WRITER_PORT);
            // Supplies this process's context message, used for the identity fields and for
            // serialisation.
            var context = RENNOTIX.Tools.Trace.TraceSink.GetContext();
            var info = context.ContextMessage;
            // A new channel name on each run keeps log entries from earlier runs out of the count.
            string channel = "ResourceIdTest" + Guid.NewGuid().ToString("N");
            Func<string, string, TraceMessage> message = (command, body) => new TraceMessage(
                DateTime.UtcNow, 1, uint.MaxValue, command, info.ProcessID, info.ProcessName, info.PlatformName, info.HostName,
                "test", 0, TraceMessage.TraceLevel.Information, channel, body);

            // One buffer is reused for every packet; each serialisation overwrites the previous
            // one.
            var buffer = new byte[TraceSinkProtocol.MAXIMUM_PACKET_SIZE];
            using (var client = new TcpClient("127.0.0.1", TraceSinkProtocol.WRITER_PORT))
            {
                var stream = client.GetStream();
                // The byte order mark goes out unframed, before any packet.
                stream.Write(BitConverter.GetBytes(TraceSinkProtocol.BYTE_ORDER_MARK), 0, 4);
                // The context message has to come first in the session.
                SendFramed(stream, buffer, info.SerializeToBytes(buffer, 4));
                // Map m1 has one entry, from id 00000000000000AB to a texture resource.
                SendFramed(stream, buffer, message("resourceidmap", "m1\n00000000000000AB=[assembly:/a/b.texture].pc_tex\n").SerializeToBytes(buffer, 4, context));
                // Per the expected body, AB is replaced from the map, the all-F id shows as
                // |INVALID| and CD stays unchanged.
                SendFramed(stream, buffer, message("", "load |00000000000000AB| |FFFFFFFFFFFFFFFF| |00000000000000CD|").SerializeToBytes(buffer, 4, context));
                // Clearing m1 means AB is no longer replaced in the next message.
                SendFramed(stream, buffer, message("clearresourceidmap", "m1").SerializeToBytes(buffer, 4, context));
                SendFramed(stream, buffer, message("", "again |00000000000000AB|").SerializeToBytes(buffer, 4, context));
            }

            string[] bodies = new string[0];
            WaitUntil(() =>
            {
                bodies = FileTraceLogger.LoadLogFiles(BinFolder).Where(m => m.Channel == channel).Select(m => m.Body).ToArray();
                return bodies.Length >= 2;
            }, TimeSpan.FromSeconds(30));

            // The map commands are not logged; an unknown id stays as it is (no resolver service here).
            Assert.AreEqual(new[]
            {
                "load [assembly:/a/b.texture].pc_tex |INVALID| |00000000000000CD|",
                "again |00000000000000AB|"
            }, bodies);
        }

        [Test]
        public void BrokenPackets_AreLoggedAndTheSessionGoesOn()
        {
            Assert.IsTrue(IsListening(TraceSinkProtocol.WRITER_PORT), "No trace sink listens on port {0}", TraceSinkProtocol.WRITER_PORT);
            var context = RENNOTIX.Tools.Trace.TraceSink.GetContext();
            var info = context.ContextMessage;
            string channel = "BrokenContextTest" + Guid.NewGuid().ToString("N");

            var buffer = new byte[TraceSinkProtocol.MAXIMUM_PACKET_SIZE];
            using (var client = new TcpClient("127.0.0.1", TraceSinkProtocol.WRITER_PORT))
            {
                var stream = client.GetStream();
                stream.Write(BitConverter.GetBytes(TraceSinkProtocol.BYTE_ORDER_MARK), 0, 4);
                string broken = "[CONTEXT_MESSAGE]\n" + channel + "\n[END]";
                // ASCII GetBytes writes at offset 4 and returns the byte count, which becomes the
                // frame length. The packet is a context header with no valid content.
                SendFramed(stream, buffer, System.Text.Encoding.ASCII.GetBytes(broken, 0, broken.Length, buffer, 4));
                // A valid context follows so the session can still log messages.
                SendFramed(stream, buffer, info.SerializeToBytes(buffer, 4));
                broken = "[MESSAGE]\n" + channel + "\n[END]";
                SendFramed(stream, buffer, System.Text.Encoding.ASCII.GetBytes(broken, 0, broken.Length, buffer, 4));
                SendFramed(stream, buffer, new TraceMessage(DateTime.UtcNow, 1, uint.MaxValue, "", info.ProcessID, info.ProcessName, info.PlatformName, info.HostName,
                    "test", 0, TraceMessage.TraceLevel.Information, channel, "after the broken packet").SerializeToBytes(buffer, 4, context));
            }

            TraceMessage[] messages = new TraceMessage[0];
            WaitUntil(() =>
            {
                // Collects this channel's messages and also the sink's own reports whose body
                // mentions the channel.
                messages = FileTraceLogger.LoadLogFiles(BinFolder).Where(m => m.Channel == channel || (m.Body ?? "").Contains(channel)).ToArray();
                return messages.Any(m => m.Channel == channel);
            }, TimeSpan.FromSeconds(30));

            Assert.AreEqual(new[] { "after the broken packet" }, messages.Where(m => m.Channel == channel).Select(m => m.Body).ToArray());
            // Each of the two broken packets yields one TCPTraceReceiver report, counted only
            // among the bodies that contain this run's channel.
            Assert.AreEqual(2, messages.Count(m => m.Channel == "TCPTraceReceiver" && m.Body.StartsWith("Broken packet received in session ")));
        }

        /// <summary>
        /// The tray menu's Exit (a right-click on the icon in a system tray, trayer's, then Up and
        /// Return for the menu's last item) ends the sink with exit code 0 and frees its ports, the
        /// messages received before it in the log. The context, never disposed, left the receivers'
        /// threads running, and its NotifyIcon's finalizer failed the exit.
        /// </summary>
        [Test]
        public void TrayMenuExit_EndsTheSinkAndFreesItsPorts()
        {
            // Kills every sink so that the one started below owns both the ports and the tray
            // icon. ArgumentException covers a process that is already gone.
            foreach (int pid in TraceViewerTests.SinkProcesses().Keys)
            {
                try { Process.GetProcessById(pid).Kill(); }
                catch (ArgumentException) { }
            }
            WaitUntil(() => !IsListening(TraceSinkProtocol.WRITER_PORT) && !IsListening(TraceSinkProtocol.READER_PORT), TimeSpan.FromSeconds(10));
            // trayer puts a 100 by 30 pixel system tray at the top left, where the sink's icon
            // appears.
            using (Process tray = Process.Start("trayer", "--edge top --align left --widthtype pixel --width 100 --heighttype pixel --height 30"))
            {
                try
                {
                    Thread.Sleep(1000);
                    sink = StartMono("TraceSink.exe", "", false);
                    WaitUntil(() => IsListening(TraceSinkProtocol.READER_PORT), TimeSpan.FromSeconds(30));
                    string output;
                    int processId;
                    Assert.AreEqual(0, RunStress("5", out output, out processId), output);
                    // The sinks that TraceSinkStress started find the ports taken and end.
                    Thread.Sleep(3000);

                    IntPtr display = EditorTests.XOpenDisplay(null);
                    // Button 3 (a right-click) at (12, 15) lands inside the tray area over the
                    // icon.
                    EditorTests.ClickAt(display, 12, 15, 3);
                    Thread.Sleep(1500);
                    EditorTests.PressKeys(display, new[] { "Up", "Return" });
                    EditorTests.XCloseDisplay(display);

                    Assert.IsTrue(sink.WaitForExit(10000), "The sink did not end after Exit");
                    Assert.AreEqual(0, sink.ExitCode);
                    Assert.IsFalse(IsListening(TraceSinkProtocol.WRITER_PORT) || IsListening(TraceSinkProtocol.READER_PORT), "A port is still open");
                    // Exactly five stress messages from this run must have reached the log before
                    // the exit.
                    Assert.AreEqual(5, FileTraceLogger.LoadLogFiles(BinFolder).Count(m => m.ProcessID == processId && m.Body.StartsWith("Stress test message ")));
                }
                finally
                {
                    tray.Kill();
                    // Restarts a sink for later tests; StartSink disposes the exited one first.
                    StartSink();
                }
            }
        }

        /// <summary>
        /// Two failure cases: no argument, and an argument that is not a number.
        /// </summary>
        [TestCase(new string[0], -1, "Stress testing TraceSink FAILED: Usage: TraceSinkStress.exe <numMessagesToSend>")]
        [TestCase(new[] { "many" }, -2, "Stress testing TraceSink FAILED: The first argument must be convertible to an integral number")]
        public void StressWithoutACount_FailsWithItsExitCode(string[] args, int exitCode, string message)
        {
            string output;
            int processId;
            // Only the low byte is compared because a Unix exit status keeps 8 bits, so -1 arrives
            // as 255 and -2 as 254.
            Assert.AreEqual(exitCode & 0xFF, RunStress(string.Join(" ", args), out output, out processId) & 0xFF);
            StringAssert.StartsWith(message, output);
        }
    }
}
