using System;
using System.Reflection;
using System.Threading;

namespace RENNOTIX.Tools.G2Utility.Threading
{
    /**
     * This class implements a simple dispatch thread. 
     */
    public class DispatchThread : DisposableUtil.ManagedStrictDisposable
    {
        #region Construction

        /**
         * Constructor.
         */
        public DispatchThread()
        {
            // Created but not started; Start may be called only once, as Thread.Start allows.
            thread = new Thread(Dispatch);
            thread.Name = "Dispatch thread";
        }

        #endregion

        #region Events

        /**
         * Raised in the dispatch thread before it starts.
         */
        public event StartingHandler Starting;

        /**
         * Raised in the dispatch thread after it has finished.
         */
        public event EndedHandler Ended;

        #endregion

        #region Interface

        /**
         * Starts the thread.
         */
        public void Start()
        {
            thread.Start();
        }

        /**
         * Stops the thread and waits until it's finished.
         */
        public void Stop()
        {
            // A Join on a thread that was never started throws ThreadStateException. Nulling the
            // thread makes a second Stop, such as the one in Dispose, do nothing. Stop must not
            // run on the dispatch thread, because it would join itself.
            if (thread != null)
            {
                callQueue.CancelDispatch();
                if ((thread.ThreadState & ThreadState.Unstarted) == 0)
                    thread.Join();
                thread = null;
            }
        }

        /**
         * Wait for all pending calls to finish.
         */
        public void Sync()
        {
            // The empty call queues behind all earlier calls, and calls run in order, so Sync
            // returns once those have run.
            Invoke(new GenericDelegates.VoidFunc(() => { /* void */ }));
        }

        /**
         * Returns true if and only if invoking triggered operations must be marshalled over to this
         * dispatch thread to be synchronized.
         */
        public bool InvokeRequired
        {
            get
            {
                // Becomes true on every thread once Stop has cleared the thread.
                return Thread.CurrentThread != thread;
            }
        }

        /**
         * Invoke a delegate that will be executed by the dispatch thread.
         */
        public object Invoke(Delegate call, params object[] args)
        {
            // On the dispatch thread the call runs inline, because queueing and then waiting would
            // block forever.
            if (!InvokeRequired)
            {
                return InvokeDirectly(call, args);
            }

            return callQueue.Invoke(call, args);
        }

        /**
         * Begin an invoke.
         */
        public void BeginInvoke(Delegate call, params object[] args)
        {
            // Always queues, even from the dispatch thread; the call then runs in a later Dispatch
            // round.
            callQueue.BeginInvoke(call, args);
        }

        #endregion

        #region DisposableUtil.ManagedStrictDisposable overrides

        /**
         * Overrides DisposableUtil.ManagedStrictDisposable.
         */
        protected override void DisposeManagedResources()
        {
            Stop();
        }

        #endregion

        #region Overridables

        /**
         * Called by the dispatch thread before starting to dispatch. Subclasses may perform initialization here.
         */
        protected virtual void WhenStarting()
        {
            /* void */
        }

        /**
         * Called by the dispatch thread when it's about to be exited.
         */
        protected virtual void WhenEnded()
        {
            /* void */
        }

        #endregion

        #region Internals

        private void Dispatch()
        {
            RaiseStarting();

            bool cancelled;

            // Each round drains all queued calls. The loop ends only when a round reports a
            // cancel.
            do
            {
                callQueue.Dispatch(out cancelled);
            }
            while (!cancelled);

            RaiseEnded();
        }

        private static object InvokeDirectly(Delegate call, object[] args)
        {
            try
            {
                return call.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the exception so callers see the same type as on the queued path.
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Starting runs before the override and Ended after it, so setup and teardown nest.
        /// </summary>
        private void RaiseStarting()
        {
            if (Starting != null)
                Starting();

            WhenStarting();
        }

        private void RaiseEnded()
        {
            WhenEnded();

            if (Ended != null)
                Ended();
        }

        #endregion

        #region Member data

        private Thread thread;

        private readonly CallQueue callQueue = new CallQueue();

        #endregion
    }
}
