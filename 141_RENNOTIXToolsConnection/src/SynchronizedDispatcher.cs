/*
 * Runs queued actions one at a time through an ISynchronizeInvoke target, such as a UI control, in
 * the order they were queued. BeginInvoke enqueues under a lock and posts InternalInvoke only when
 * the queue was empty. Each InternalInvoke takes one action and posts the next call while items
 * remain. The invokeInProgress and stalledInvoke flags, shared under lockObj, keep actions from
 * overlapping when a posted call runs while another action is still executing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;

namespace RENNOTIX.Tools.Connection
{
    public class SynchronizedDispatcher : IDispatcher
    {
        private bool invokeInProgress;
        private bool stalledInvoke;
        private ISynchronizeInvoke invoker;
        private Queue<Action> queue = new Queue<Action>();
        private object lockObj = new object();

        public SynchronizedDispatcher(ISynchronizeInvoke invoker)
        {
            this.invoker = invoker;
        }

        public void BeginInvoke(Action action)
        {
            lock (lockObj)
            {
                // Only the first item in an empty queue starts a dispatch, because later items are
                // picked up by the chain of InternalInvoke calls.
                bool wasEmpty = queue.IsNullOrEmpty();
                queue.Enqueue(action);
                
                if (wasEmpty)
                {
                    Dispatch();
                }
            }
        }

        public bool InvokeRequired
        {
            get { return invoker.InvokeRequired; }
        }

        public int QueueSize
        {
            get
            {
                lock (lockObj)
                {
                    return queue.Count;
                }
            }
        }

        private void Dispatch()
        {
            invoker.BeginInvoke(new VoidFunc(InternalInvoke), null);
        }

        private void InternalInvoke()
        {             
            Action action;

            lock (lockObj)
            {
                // A call that arrives while an action is running returns without dequeuing. It is
                // recorded so that one new dispatch is posted once the running action ends.
                if (invokeInProgress)
                {
                    stalledInvoke = true;
                    return;
                }

                invokeInProgress = true;
                action = queue.Dequeue();
                    
                // The next dispatch is posted before the action runs, so the queue keeps draining
                // even if this action takes a long time.
                if (!queue.IsNullOrEmpty())
                {
                    Dispatch();
                }
            }

            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Exceptions are reported rather than rethrown, so the finally block always clears
                // the in-progress flag.
                G2Debug.Fail(String.Format("Dispatch failed: {0}", ex.ToString()));
            }
            finally
            {
                lock (lockObj)
                {
                    invokeInProgress = false;

                    if (stalledInvoke)
                    {
                        stalledInvoke = false;
                        Dispatch();
                    }
                }
            }
        }
    }
}
