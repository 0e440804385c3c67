using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TraceViewer;

namespace RENNOTIX.G2.G2Tester
{
    /// <summary>
    /// Reads the trace messages of the TraceSink running on this machine for the tests.
    /// </summary>
    public class TraceSinkReader
    {
        private readonly TraceSinkListener listener = new TraceSinkListener(IPAddress.Loopback);
        private readonly List<TraceMessage> received = new List<TraceMessage>();
        private int processRead;

        private void Fetch()
        {
            received.AddRange(listener.RetrieveMessages().Where(m => m != null));
        }

        /// <summary>
        /// Bodies of the messages of the named process that came in since the last call.
        /// </summary>
        public IEnumerable<string> getProcessMessages(string processName)
        {
            Fetch();
            var lines = received.Skip(processRead)
                .Where(m => string.Equals(m.ProcessName, processName, StringComparison.OrdinalIgnoreCase))
                .Select(m => m.Body).ToList();
            processRead = received.Count;
            return lines;
        }

        public bool messageReceivedContains(string channel, string text)
        {
            Fetch();
            return received.Any(m => m.Channel == channel && m.Body != null && m.Body.Contains(text));
        }

        public void clearTraceSink()
        {
            Fetch();
            received.Clear();
            processRead = 0;
        }

        public void dispose()
        {
            listener.Dispose();
        }
    }
}
