using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.G2Utility.Net
{
    /**
     * This class encapsulates a collection of pending ping requests.
     */
    public sealed class PingCollection<K> : DisposableUtil.ManagedStrictDisposable
    {
        #region Construction

        /**
         * Constructor.
         */
        public PingCollection()
        {
        }

        #endregion

        #region Events

        /**
         * Raised when a ping has completed.
         */
        public event PingCompletedHandler<K> PingCompleted;

        #endregion
        #region Interface

        /**
         * Add pending ping.
         */
        public void Add(K key, string address)
        {
            // Keys are deduplicated: a second Add for a key still in flight is ignored, even with
            // a different address.
            lock (outstandingPingsMutex)
            {
                // exclude outstanding pings

                if (outstandingPings.Contains(key))
                    return;

                // remember

                outstandingPings.Add(key);
            }

            // send request in a separate thread because it potentially blocks

            ThreadPoolHelper.QueueUserWorkItem((() =>
            {
                // Runs on a pool thread, because Ping.Send blocks until a reply or a timeout.
                PerformPing(key, address);
            }));
        }

        #endregion

        #region DisposableUtil.ManagedStrictDisposable overrides

        /**
         * Overrides DisposableUtil.ManagedStrictDisposable.
         */
        protected override void DisposeManagedResources()
        {
            // wait for all pending pings to be closed

            while (true)
            {
                // Re-checks under the lock after each wake. A completion between the check and
                // WaitOne leaves the auto-reset event signalled, so no wake is lost.
                lock (outstandingPingsMutex)
                {
                    if (outstandingPings.IsEmpty)
                        break;
                }

                pingCompletedEvent.WaitOne();
            }

            // free resources

            DisposableUtil.DisposeAndNull(ref pingCompletedEvent);
        }

        #endregion

        #region Events handling

        private void RaisePingCompleted(K key, PingReply reply, Exception exception)
        {
            // Completions marshalled after Dispose are dropped.
            if (IsDisposed)
                return;

            if (PingCompleted != null)
            {
                PingCompleted(key, reply, exception);
            }
        }

        #endregion

        #region Helpers

        private void PerformPing(K key, string address)
        {
            Exception exception = null;
            PingReply reply = null;

            // Send failures are captured and handed to the handler with a null reply, instead of
            // being thrown on the pool thread.
            using (Ping ping = new Ping())
            {
                try
                {
                    // try ping

                    reply = ping.Send(address);
                }
                catch (Exception e)
                {
                    exception = e;
                }
            }

            // marshal back on main thread

            SafeAsyncOperationManager.Synchronizer.BeginInvoke(
                    new Action<K, PingReply, Exception>(RaisePingCompleted),
                    new object[] { key, reply, exception });

            // mark call as done

            lock (outstandingPingsMutex)
            {
                // The key can be added again from here on, possibly before its handler has run on
                // the main thread.
                outstandingPings.Remove(key);

                // Set after the removal, so the re-check in Dispose sees the key gone, and under
                // the lock, so Dispose cannot free the event before it is set.
                pingCompletedEvent.Set();
            }
        }

        #endregion

        #region Member data

        private AutoResetEvent pingCompletedEvent = new AutoResetEvent(false);

        private readonly object outstandingPingsMutex = new object();
        private readonly Set<K> outstandingPings = new Set<K>();

        #endregion
    }
}
