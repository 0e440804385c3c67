/*
 * Times a code region and reports the result as Print-level trace lines on a chosen channel. The
 * stopwatch starts in the constructor. Lap reports the time since start or the last Restart
 * without resetting it, and Dispose, for example at the end of a using block, reports the total.
 * The context defaults to the calling member's name, and an explicit null becomes "<unknown>".
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace RENNOTIX.Tools.Trace
{
    public class TraceTimer : IDisposable
    {
        private readonly string channel;
        private readonly string context;
        private readonly Stopwatch stopwatch;

        public TraceTimer(string channel_, [CallerMemberName] string context_ = null)
        {
            this.channel = channel_;
            this.context = context_ ?? "<unknown>";

            this.stopwatch = new Stopwatch();
            this.stopwatch.Start();
        }

        public void Restart()
        {
            this.stopwatch.Restart();
        }

        public void Lap()
        {
            long lapTime = stopwatch.ElapsedMilliseconds;
            TraceSink.TracePrint(channel, "Lap time for {0}: {1} ms", context, lapTime);
            return;
        }

        public void Dispose()
        {
            long overallTime = stopwatch.ElapsedMilliseconds;
            TraceSink.TracePrint(channel, "Overall time for {0}: {1} ms", context, overallTime);
        }
    }
}
