/*
 * Holds a Mutex for the lifetime of a using block. The constructor waits to acquire it, and
 * Dispose releases it only while it is still held, so an earlier explicit Unlock is not repeated.
 */
using System;
using System.Threading;

using RENNOTIX.Tools.Base;


namespace RENNOTIX.Tools.G2Utility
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
      if (locked)
      {
        Unlock();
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

    #region Fields

    private Mutex mutex;
    private bool locked;

    #endregion
  }
}
