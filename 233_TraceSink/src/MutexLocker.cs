/*
 * Holds a mutex for a using block: the constructor waits for it and Dispose releases it unless
 * Unlock already did. A mutex belongs to the thread that acquired it, so calls must come from that
 * thread.
 */
using System;
using System.Threading;
using RENNOTIX.Tools.Base;
namespace TraceSink
{
    public class MutexLocker : IDisposable
    {
        private readonly Mutex mutex;
        private bool locked;
        public MutexLocker(Mutex mutex)
        {
            this.mutex = mutex;
            Lock();
        }

        public void Dispose()
        {
            if (locked)
            {
                mutex.ReleaseMutex();
            }
        }

        public void Lock()
        {
            G2Debug.Assert(!locked);
            locked = true;
            mutex.WaitOne();
        }

        public void Unlock()
        {
            G2Debug.Assert(locked);
            mutex.ReleaseMutex();
            locked = false;
        }
    }
}
