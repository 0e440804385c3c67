using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace RENNOTIX.Tools.G2Utility.Threading
{
    /**
     * A queue of calls that can be dispatched. This class is meant to provide a simple solution for the
     * common "dispatch thread" pattern, i.e., executing calls in a dispatch thread while still allowing
     * synchronous calls, preferably without any syncronization.
     */
    public sealed class CallQueue
    {
        #region Construction

        /**
         * Constructor.
         */
        public CallQueue()
        {
            // WaitAny returns the lowest signalled index, so a pending call at index 0 is
            // dispatched before a cancel at index 1 is seen.
            waitHandles[CANCEL_DISPATCH_EVENT_INDEX] = cancelDispatchEvent;
            waitHandles[CALL_ARRIVED_EVENT_INDEX] = callArrivedEvent;
        }

        #endregion

        #region Interface

        /**
         * Invoke a delegate in the dispatch thread.
         */
        public object Invoke(Delegate call, params object[] args)
        {
            // Blocks the caller until the dispatch thread has run the call. It must not be called
            // from that thread, because Dispatch could then never run it.
            PendingCall pendingCall = new PendingCall(call, args);

            lock (queueMutex)
            {
                calls.Enqueue(pendingCall);
                // The event is auto-reset, so several Sets before one wait wake Dispatch only
                // once. That is enough, because Dispatch drains the whole queue.
                callArrivedEvent.Set();
            }

            return pendingCall.WaitForCompletion();
        }

        /**
         * Begin invoking a delegate in the dispatch thread.
         */
        public void BeginInvoke(Delegate call, params object[] args)
        {
            lock (queueMutex)
            {
                calls.Enqueue(new PendingCall(call, args));
                callArrivedEvent.Set();
            }
        }

        /**
         * Dispatch calls.
         */
        public void Dispatch(out bool cancelled)
        {
            // wait for either cancel or call

            int index = WaitHandle.WaitAny(waitHandles);

            // The cancel event is manual-reset and is never reset, so every later Dispatch returns
            // cancelled unless a call arrival is also pending.
            if (index == CANCEL_DISPATCH_EVENT_INDEX)
            {
                cancelled = true;
                return;
            }

            // get outstanding calls (synchronized)

            List<PendingCall> pendingCalls;

            lock (queueMutex)
            {
                // Snapshot and clear under the lock, then run outside it, so other threads can
                // keep enqueueing. Those calls set the event again and run in the next round.
                pendingCalls = calls.ToList();
                calls.Clear();
            }

            // dispatch calls

            foreach (PendingCall call in pendingCalls)
            {
                // Calls run one at a time, in the order they were enqueued.
                call.Run();
            }

            // done

            cancelled = false;
        }

        /**
         * Cancel running dispatch.
         */
        public void CancelDispatch()
        {
            cancelDispatchEvent.Set();
        }

        #endregion

        #region Internal types

        /**
         * A pending call to the dispatch thread.
         */
        private sealed class PendingCall
        {
            #region Construction

            /**
             * Constructor.
             */
            public PendingCall(Delegate call, object[] args)
            {
                this.call = call;
                this.args = args;
            }

            #endregion

            #region Interface

            /**
             * Perform call.
             */
            public void Run()
            {
                try
                {
                    // DynamicInvoke wraps exceptions thrown by the target in
                    // TargetInvocationException. The inner exception is kept so that Invoke
                    // rethrows the original.
                    result = call.DynamicInvoke(args);
                }
                catch (TargetInvocationException ex)
                {
                    exception = ex.InnerException;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                completedEvent.Set();
            }

            /**
             * Waits until the call is dispatched and returns the result.
             */
            public object WaitForCompletion()
            {
                // Only Invoke waits here. Calls made with BeginInvoke are never waited on, and
                // their exceptions are dropped.
                completedEvent.WaitOne();

                if (exception != null)
                    throw exception;
                return result;
            }

            #endregion

            #region Member data

            private readonly Delegate call;
            private readonly object[] args;
            private readonly ManualResetEvent completedEvent = new ManualResetEvent(false);
            private Exception exception;
            private object result;

            #endregion
        }

        #endregion

        #region Member data

        /// <summary>
        /// These must match the slots filled in the constructor; the lower index gets priority in
        /// WaitAny.
        /// </summary>
        private const int CANCEL_DISPATCH_EVENT_INDEX = 1;
        private const int CALL_ARRIVED_EVENT_INDEX = 0;

        private readonly ManualResetEvent cancelDispatchEvent = new ManualResetEvent(false);
        private readonly AutoResetEvent callArrivedEvent = new AutoResetEvent(false);
        private readonly WaitHandle[] waitHandles = new WaitHandle[2];

        private readonly object queueMutex = new object();
        private readonly Queue<PendingCall> calls = new Queue<PendingCall>();

        #endregion
    }
}
