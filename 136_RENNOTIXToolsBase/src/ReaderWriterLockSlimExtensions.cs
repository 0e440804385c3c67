/*
 * Scoped acquisition of ReaderWriterLockSlim read, upgradeable-read and write locks: each
 * extension enters the lock in a struct constructor and the struct's Dispose exits it, so a using
 * block pairs the two calls.
 */
using System;
using System.Threading;

namespace RENNOTIX.Tools.Base
{
    public static class ReaderWriterLockSlimExtensions
    {
        public static DisposableReadLock ReadLock(this ReaderWriterLockSlim mutex)
        {
            return new DisposableReadLock(mutex);
        }

        public static DisposableUpgradeableReadLock UpgradeableReadLock(this ReaderWriterLockSlim mutex)
        {
            return new DisposableUpgradeableReadLock(mutex);
        }

        public static DisposableWriteLock WriteLock(this ReaderWriterLockSlim mutex)
        {
            return new DisposableWriteLock(mutex);
        }

        /// <summary>
        /// A struct avoids a heap allocation per lock. Dispose must run exactly once and on the
        /// entering thread, because ReaderWriterLockSlim ties locks to threads; copying the struct
        /// and disposing both copies exits twice.
        /// </summary>
        public struct DisposableReadLock : IDisposable
        {
            private readonly ReaderWriterLockSlim mutex;

            public DisposableReadLock(ReaderWriterLockSlim mutex)
            {
                this.mutex = mutex;
                mutex.EnterReadLock();
            }

            public void Dispose()
            {
                mutex.ExitReadLock();
            }
        }

        /// <summary>
        /// Only one thread at a time may hold upgradeable mode; inside it, WriteLock on the same
        /// mutex upgrades, and that write lock must be disposed first.
        /// </summary>
        public struct DisposableUpgradeableReadLock : IDisposable
        {
            private readonly ReaderWriterLockSlim mutex;

            public DisposableUpgradeableReadLock(ReaderWriterLockSlim mutex)
            {
                this.mutex = mutex;
                this.mutex.EnterUpgradeableReadLock();
            }

            public void Dispose()
            {
                mutex.ExitUpgradeableReadLock();
            }
        }

        public struct DisposableWriteLock : IDisposable
        {
            private readonly ReaderWriterLockSlim mutex;

            public DisposableWriteLock(ReaderWriterLockSlim mutex)
            {
                this.mutex = mutex;
                this.mutex.EnterWriteLock();
            }

            public void Dispose()
            {
                mutex.ExitWriteLock();
            }
        }
    }
}
