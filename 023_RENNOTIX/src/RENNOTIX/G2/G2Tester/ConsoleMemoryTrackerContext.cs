/*
 * Gives the memory tracker server a context with no user interface. Every status, stats, loading
 * and title callback is ignored, and the reset and data-processing switches both report true. The
 * remote address is empty. G2EngineTestBase passes an instance to the Server it starts, so memory
 * tracking can run from a console test with no window to update.
 */
using System.Threading;

namespace RENNOTIX.G2.G2Tester
{
    internal sealed class ConsoleMemoryTrackerContext : memorytracker.IMemoryTrackerContext
    {
        #region IMemoryTrackerContext Members

        public void SetStats(uint total, uint currentCount, uint deltaBytes, uint deltaCount, uint totalCount)
        {
        }

        public void SetLoading(string text)
        {
        }

        public void SetReceived(int count, ulong bytes)
        {
        }

        public void SetAvailableMemory(ulong[] available)
        {
        }

        public void SetProcessed(int count)
        {
        }

        public void OnDataChange()
        {
        }

        public void Reset()
        {
        }

        public void SuspendTree(AutoResetEvent evt)
        {
            // The event is signalled at once, so anything waiting on it after asking for a suspend
            // goes on without delay.
            evt.Set();
        }

        public void ResumeTree(AutoResetEvent evt)
        {
            // Signals at once for the same reason as SuspendTree.
            evt.Set();
        }

        public void SetProcessing(bool processing)
        {
        }

        public bool AllowReset
        {
            get { return true; }
        }

        public bool ProcessData
        {
            get { return true; }
        }

        public void SetStatusMessage(string text)
        {
        }

        public void SetTitle(string text)
        {
        }

        public string RemoteAddress
        {
            get { return ""; }
        }

        #endregion
    }
}
