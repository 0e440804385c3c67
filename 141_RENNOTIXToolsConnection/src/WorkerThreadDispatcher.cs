/*
 * Runs queued actions in order on one dedicated thread. The thread is created in the constructor,
 * begins with Start, and is stopped and joined with Stop. A semaphore counts the queued items, so
 * each successful wait matches exactly one Dequeue.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace RENNOTIX.Tools.Connection
{
    public class WorkerThreadDispatcher : IDispatcher
    {
        private Thread dispatcherThread;

        private Queue<Action> queue = new Queue<Action>();
        private object lockObj = new object();

        private ManualResetEvent stopEvent = new ManualResetEvent(false);
        private Semaphore newElementEvent = new Semaphore(0, Int32.MaxValue);

        public WorkerThreadDispatcher()
        {
            dispatcherThread = new Thread(ThreadFunc);
        }

        public void Start()
        {
            dispatcherThread.Start();
        }

        public void Stop()
        {
            stopEvent.Set();
            dispatcherThread.Join();
        }

        private void ThreadFunc()
        {
            var waitHandles = new WaitHandle[] { stopEvent, newElementEvent };

            // WaitAny returns the lowest signalled index, so a stop request (index 0) ends the
            // loop even while actions are still queued. Any actions left in the queue are not run.
            while (WaitHandle.WaitAny(waitHandles) != 0)
            {
                Action action;

                lock (lockObj)
                {
                    action = queue.Dequeue();
                }

                // The action runs outside the lock, so BeginInvoke can queue more work meanwhile.
                // Exceptions are not caught and escape the thread function.
                action();
            }

            stopEvent.Reset();
        }

        public void BeginInvoke(Action action)
        {
            lock (lockObj)
            {
                queue.Enqueue(action);
                // The semaphore is released inside the lock, so the count never runs ahead of the
                // queued items.
                newElementEvent.Release();
            }
        }

        public bool InvokeRequired
        {
            // This is false only for code already running on the worker thread.
            get { return Thread.CurrentThread != dispatcherThread; }
        }
    }
}
