/*
 * Holds a Mutex for a using block: the constructor waits for it, and Dispose releases it only if
 * Unlock has not already done so; calls must stay on the owning thread.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace RENNOTIX.Tools.Base
{
	public class MutexLocker : IDisposable
	{
		public MutexLocker(Mutex mutex)
		{
			this.mutex = mutex;
            Lock();
		}

		public void Dispose()
		{
		    if(locked)
                Unlock();
		}

		public void Lock()
		{
            Debug.Assert(!locked);

            locked = true;
            mutex.WaitOne();
		}

		public void Unlock()
		{
            Debug.Assert(locked);

            mutex.ReleaseMutex();
		    locked = false;
		}

        private Mutex mutex;
        private bool  locked;
	}
}
