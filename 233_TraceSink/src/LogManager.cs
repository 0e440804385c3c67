/*
 * Fans every trace message from the receivers out to all loggers: one TCP receiver feeds a file
 * logger and a remote logger. Start builds the loggers, then subscribes to and starts the
 * receivers, and finally pushes a startup line through the same path. Stop disposes receivers
 * before loggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace TraceSink
{
    public class LogManager
    {
        private readonly List<ITraceReceiver> receivers = new List<ITraceReceiver>();
        private readonly List<ITraceLogger> loggers = new List<ITraceLogger>();

        /// <summary>
        /// Loggers are built first so that neither early receiver messages nor the startup line
        /// reach an empty logger list.
        /// </summary>
        public void Start()
        {
            SetupLoggers();
            SetupTraceReceiver();
            AppendTraceSinkStartupMessage();
        }

        public void Stop()
        {
            // Receivers are disposed before the loggers they feed, and only members that implement
            // IDisposable are disposed.
            foreach (var r in receivers.OfType<IDisposable>())
            {
                r.Dispose();
            }
            foreach (var l in loggers.OfType<IDisposable>())
            {
                l.Dispose();
            }
        }

        private void AppendTraceSinkStartupMessage()
        {
            int processId = ProcessUtilities.GetCurrentProcessID();
            var startupMessage = new TraceMessage(
                DateTime.Now,
                0,
                UInt32.MaxValue,
                string.Empty,
                processId,
                ProcessUtilities.GetProcessName(processId),
                ProcessUtilities.GetPlatformName(),
                ProcessUtilities.GetHostName(),
                string.Empty,
                -1,
                TraceMessage.TraceLevel.Information,
                "TCPTraceReceiver",
                "=== TRACE SINK STARTED ===");
            OnTraceMessageReceived(startupMessage);
        }

        private void SetupTraceReceiver()
        {
            var tcpTraceReceiver = new TCPTraceReceiver();
            receivers.Add(tcpTraceReceiver);
            // Each receiver is subscribed before it starts, so its first messages are not lost.
            foreach (ITraceReceiver t in receivers)
            {
                t.TraceMessageReceived += OnTraceMessageReceived;
                t.Start();
            }
        }

        private void SetupLoggers()
        {
            string logPath = BuildPath.Path;
            loggers.Add(new FileTraceLogger(logPath, GetMaxLogFileSizeBytes()));
            loggers.Add(new RemoteTraceLogger());
        }

        private void OnTraceMessageReceived(TraceMessage message)
        {
            foreach (var logger in loggers)
            {
                logger.LogMessage(message);
            }
        }

        private static long GetMaxLogFileSizeBytes()
        {
            // The default is 50 MiB (52,428,800 bytes), replaced by the application option when
            // one is set. long.TryParse writes 0 to its output on failure, so a non-numeric
            // setting yields 0, not the default.
            long maxFileSizeBytes = 50 * 1024 * 1024;
            string value = G2Application.Instance.GetOption("application", "MaxLogFileSizeBytes");
            if (!string.IsNullOrEmpty(value))
            {
                {
                    long.TryParse(value, out maxFileSizeBytes);
                }
            }
            return maxFileSizeBytes;
        }
    }
}
