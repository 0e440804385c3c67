using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.Threading
{
    /**
     * This class implements ISynchronizeInvoke and performs the invocations on another ISynchronizeInvoke
     * when the inner synchronizer becomes available.
     */
    public class DeferringControlSynchronizer : DisposableUtil.ManagedStrictDisposable, ISynchronizeInvoke
    {
        #region Construction

        /**
         * Contructor.
         */
        public DeferringControlSynchronizer()
        {
            // The constructing thread counts as the main thread for InvokeRequired, so the object
            // must be created on the UI thread.
            mainThread = Thread.CurrentThread;
        }

        #endregion

        #region ISynchronizeInvoke

        /**
         * Begins executing a call on the main thread.
         *
         * If the inner synchronizer isn't available, the call is placed on a deferred queue.
         */
        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            // The handle can be destroyed between the check and the BeginInvoke. TryBeginInvoke
            // then returns false, and the next pass queues the call if the handle is still
            // missing.
            while (true)
            {
                // try to marshal to the inner sync

                // Checked under the lock, so a flush on handle creation cannot run between the
                // check and the enqueue and miss the call.
                lock (queueMutex)
                {
                    if (innerSynchronizer == null || !innerSynchronizer.IsHandleCreated)
                    {
                        // The deferred Call is itself the IAsyncResult. It completes only when
                        // FlushQueue runs it.
                        Call deferredCall = new Call(method, args);

                        queue.Add(deferredCall);

                        return deferredCall;
                    }
                }

                // retry if the handle went away in the meantime

                if (TryBeginInvoke(method, args, out IAsyncResult result))
                    return result;
            }
        }

        /**
         * Wait for the callto complete and return the result.
         */
        public object EndInvoke(IAsyncResult asyncResult)
        {
            // if it's a deferred call, get the result

            if (asyncResult is Call call)
            {
                // Waits until the call has run, as EndInvoke does for any IAsyncResult; the Call's
                // wait handle is released only after the result is read.
                call.AsyncWaitHandle.WaitOne();
                object result = call.Result;
                call.Dispose();
                return result;
            }

            // let the inner synchronizer handle it

            G2Debug.Assert(innerSynchronizer != null, "InnerSynchronizer removed before EndInvoke call.");
            // Results from Control.BeginInvoke must be ended on the same control, so the control
            // has to still be set.
            return innerSynchronizer.EndInvoke(asyncResult);
        }

        /**
         * Executes a call on the main thread.
         */
        public object Invoke(Delegate method, object[] args)
        {
            // On the main thread the call runs at once, as Control.Invoke does on its own thread;
            // waiting there for a flush or a posted message that needs this thread never ends.
            if (!InvokeRequired)
                return method.DynamicInvoke(args);

            IAsyncResult result = BeginInvoke(method, args);
            result.AsyncWaitHandle.WaitOne();
            return EndInvoke(result);
        }

        /**
         * Indicates whether or not the current thread is not the main thread (aka the thread that created this
         * synchronizer).
         */
        public bool InvokeRequired
        {
            get
            {
                // Compares against the constructing thread, not against the control's thread.
                return Thread.CurrentThread != mainThread;
            }
        }

        #endregion

        #region Interface

        /**
         * The inner synchronizer.
         */
        public Control InnerSynchronizer
        {
            // The old control is unsubscribed so its handle creation no longer flushes this queue.
            get { return innerSynchronizer; }
            set
            {
                if (innerSynchronizer != null)
                    innerSynchronizer.HandleCreated -= innerSynchronizer_HandleCreated;

                innerSynchronizer = value;

                if (innerSynchronizer != null)
                {
                    innerSynchronizer.HandleCreated += innerSynchronizer_HandleCreated;

                    // HandleCreated will not fire again for a control that already has a handle,
                    // so queued calls are flushed now.
                    if (innerSynchronizer.IsHandleCreated)
                        FlushQueue();
                }
            }
        }

        #endregion

        #region DisposableUtil.ManagedStrictDisposable overrides

        /**
         * Overrides DisposableUtil.ManagedStrictDisposable.
         */
        protected override void DisposeManagedResources()
        {
            // Detaches from the control first, so no further handle creation flushes during
            // teardown.
            InnerSynchronizer = null;

            // clear queue, but complain if it wasn't empty

            lock (queueMutex)
            {
                // Pending calls are listed in the warning and then still run, on the disposing
                // thread, so anything waiting on them completes.
                if (queue.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Marshalled calls still pending after main window close:");

                    foreach (Call call in queue)
                    {
                        // Static delegates have a null Target.
                        string target = "(static)";
                        if (call.Method.Target != null)
                            target = call.Method.Target.GetType().FullName;

                        sb.AppendFormat("  {0}: {1}\n", target, call.Method.Method);
                    }

                    TraceSink.TraceWarning(GetType().Name, sb.ToString());

                    FlushQueue();
                }
            }
        }

        #endregion

        #region Event handling

        private void innerSynchronizer_HandleCreated(object sender, EventArgs e)
        {
            FlushQueue();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Runs each deferred call on the calling thread, in the order it was queued. queueMutex is
        /// held throughout, so a BeginInvoke that defers from another thread waits until the flush
        /// ends.
        /// </summary>
        private void FlushQueue()
        {
            lock (queueMutex)
            {
                Exception exception = null;

                foreach (Call call in queue)
                {
                    object result = null;
                    try
                    {
                        result = call.Method.DynamicInvoke(call.Args);
                    }
                    catch (Exception e)
                    {
                        // The first failure is rethrown once every call has run and completed.
                        if (exception == null)
                            exception = e;
                    }
                    call.SetResult(result);
                }

                queue.Clear();

                if (exception != null)
                    throw exception;
            }
        }

        /// <summary>
        /// Only an InvalidOperationException with exactly the handle-missing message counts as
        /// retryable. Any other one is rethrown.
        /// </summary>
        private bool TryBeginInvoke(Delegate method, object[] args, out IAsyncResult asyncResult)
        {
            try
            {
                asyncResult = innerSynchronizer.BeginInvoke(method, args);
                return true;
            }
            catch (InvalidOperationException e)
            {
                if (e.Message != HANDLE_MISSING_EXCEPTION_MESSAGE)
                    throw;
                asyncResult = null;
                return false;
            }
        }

        #endregion

        #region Call class

        /**
         * Represents a call to Invoke/BeginInvoke.
         */
        private sealed class Call : DisposableUtil.Disposable, IAsyncResult
        {
            #region Construction

            public Call(Delegate method, object[] args)
            {
                this.method = method;
                this.args = args;
            }

            #endregion

            #region IAsyncResult implementation

            /// <summary>
            /// Completion state for a call deferred until the control has a handle.
            /// </summary>
            public bool IsCompleted
            {
                get { return completed; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return completedEvent; }
            }

            public object AsyncState
            {
                // Returns the last argument. An empty args array makes this throw.
                get { return args[args.Length - 1]; }
            }

            public bool CompletedSynchronously
            {
                // Always false: deferred calls run later, from FlushQueue.
                get { return false; }
            }

            #endregion

            #region Interface

            public void SetResult(object newResult)
            {
                // completed is set before the event, so a woken waiter sees it as true.
                completed = true;

                result = newResult;
                completedEvent.Set();
            }

            public object[] Args
            {
                get { return args; }
            }

            public Delegate Method
            {
                get { return method; }
            }

            public object Result
            {
                get { return result; }
            }

            #endregion

            #region DisposableUtil.Disposable overrides

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    DisposableUtil.DisposeAndNull(ref completedEvent);
            }

            #endregion

            #region Member data

            private object result;

            private bool completed;
            private readonly Delegate method;
            private readonly object[] args;
            private ManualResetEvent completedEvent = new ManualResetEvent(false);

            #endregion
        }

        #endregion

        #region Member data

        private Control innerSynchronizer;

        private readonly Thread mainThread;

        /// <summary>
        /// Must match the framework message text exactly, or a missing handle is rethrown instead
        /// of retried.
        /// </summary>
        private const string HANDLE_MISSING_EXCEPTION_MESSAGE = "Invoke or BeginInvoke cannot be called on a control until the window handle has been created.";

        private readonly object queueMutex = new object();
        private readonly List<Call> queue = new List<Call>();

        #endregion
    }
}
