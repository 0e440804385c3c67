/*
 * Runs queued functions on a fixed set of dedicated threads that the constructor starts.
 * EnqueueTask wraps a function in an unstarted task and adds it to a blocking collection. Each
 * worker blocks on that collection, takes tasks in queue or stack order, and runs them on its own
 * thread. Disposing completes adding, which ends the workers' loops.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    public class AssetTaskScheduler : ManagedStrictDisposable
    {
        public enum SchedulerPolicy
        {
            FIFO,
            LIFO
        }

        public AssetTaskScheduler(int numThreads = -1, SchedulerPolicy policy = SchedulerPolicy.FIFO)
        {
            // -1 means one worker per logical processor, e.g. 8 threads on an 8-core machine.
            int threadCount = numThreads == -1 ? Environment.ProcessorCount : numThreads;
            threadPool = new Thread[threadCount];

            switch (policy)
            {
                case SchedulerPolicy.FIFO:
                default:
                    pendingItems = new BlockingCollection<Task>(new ConcurrentQueue<Task>());
                    break;
                case SchedulerPolicy.LIFO:
                    // A stack backing takes the newest task first, so recent requests run ahead of
                    // older ones.
                    pendingItems = new BlockingCollection<Task>(new ConcurrentStack<Task>());
                    break;
            }

            InitThreads();
        }

        public Task<TResult> EnqueueTask<TResult>(Func<TResult> taskFunction, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The task is created unstarted and a worker starts it. Add throws if the token is
            // already cancelled or adding has been completed.
            var result = new Task<TResult>(taskFunction, cancellationToken);
            pendingItems.Add(result, cancellationToken);
            return result;
        }

        protected override void DisposeManagedResources()
        {
            if (pendingItems != null)
            {
                // Wakes workers blocked in TryTake so they can see that adding is completed.
                pendingItems.CompleteAdding();
            }
        }

        private void InitThreads()
        {
            int threadCount = threadPool.Count();
            for (int i = 0; i < threadCount; ++i)
            {
                threadPool[i] = new Thread(ThreadFunc)
                {
                    Name = string.Format("AssetTaskScheduler Worker Thread {0}", i),
                    Priority = ThreadPriority.BelowNormal
                };

                threadPool[i].Start();
            }
        }

        private void ThreadFunc()
        {
            while (!pendingItems.IsAddingCompleted) //as long as adding has not been completed
            {
                Task task;
                // A timeout of -1 waits indefinitely. It returns false once adding is completed
                // and the collection is empty.
                if (!pendingItems.TryTake(out task, -1))
                {
                    continue;
                }

                //Skip cancelled tasks
                if (task.IsCanceled)
                {
                    continue;
                }

                try
                {
                    // Throws InvalidOperationException if the task was cancelled after the check
                    // above or already started; that exception is swallowed.
                    task.RunSynchronously();
                }
                catch (System.InvalidOperationException) { } //Task has been started or completed.
            }
        }

        private readonly Thread[] threadPool;
        private readonly BlockingCollection<Task> pendingItems;
    }
}
