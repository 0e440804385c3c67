/*
 * Declares what a tracker reports to its host (title, status, received, processed and
 * available-memory figures, data changes) and the flags and remote address it reads back.
 */
using System.Threading;

namespace memorytracker
{
    public interface IMemoryTrackerContext
    {
        void SetTitle(string text);
        void SetStatusMessage(string text);
        void SetReceived(int count, ulong bytes);
        void SetAvailableMemory(ulong[] available);
        void SetProcessed(int count);
        void OnDataChange();
        void Reset();
        void SuspendTree(AutoResetEvent evt);
        void ResumeTree(AutoResetEvent evt);
        bool AllowReset { get; }
        bool ProcessData { get; }
        string RemoteAddress { get; }
        void SetProcessing(bool p);
    }
}
