/*
 * Runs queued delegates on a fixed set of worker threads, highest priority value first. The
 * semaphore counts items no worker has claimed yet: Queue releases it once per item, and a worker
 * takes one permit before dequeuing the heap head under lock(queue). Join stops the workers, and
 * nulling the threads array makes later Queue calls and a second Join return false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace RENNOTIX.Tools.Base
{
	public class PriorityAwareWorkerThreads
	{
        /// <summary>
        /// Context is never read by the pool; StealWorkItems predicates can inspect it.
        /// </summary>
        public class WorkItem
        {
            public WorkItem(ThreadStart function, object context)
            {
                Function = function;
                Context  = context;
            }

            public WorkItem(ThreadStart function)
                :
                this(function, null)
            {
            }

            public ThreadStart Function { get; private set; }
            public object Context       { get; private set; }
        }

        public enum JoinPolicy
        {
            EmptyQueue,
            Now
        }

        private Thread[]                    threads;
        /// <summary>
        /// Max-heap, so priority 10 runs before 5 and long.MinValue runs last; it is guarded by
        /// lock(queue), which also guards threads.
        /// </summary>
        private PriorityQueue<long, WorkItem>  queue = new PriorityQueue<long, WorkItem>();
        private readonly Semaphore              semaphore = new Semaphore(0, int.MaxValue);
	    private readonly ManualResetEvent       joinEvent = new ManualResetEvent(false);

	    public PriorityAwareWorkerThreads(string name, int count, bool isBackground)
		{
            threads = new Thread[count];

            for (var i = 0; i < count; i++)
            {
                threads[i] = new Thread(Run)
                    {
                        Name               = string.Format("{0}_{1}", name, i),
                        CurrentCulture     = CultureInfo.InvariantCulture,
                        CurrentUICulture   = CultureInfo.InvariantCulture,
                        IsBackground       = isBackground
                    }; 
                threads[i].Start();
            }
        }

        public bool Queue(ThreadStart threadStart, long priority)
        {
            return Queue(new WorkItem(threadStart, null), priority);
        }

		public bool Queue(WorkItem workItem, long priority)
		{
            // Join swaps threads to null under this same lock, so Queue returns false once Join
            // has begun.
            lock(queue)
            {
                if (threads == null)
                    return false;

                queue.Enqueue(priority, workItem);
            }
            // Released only after enqueuing, so the item is in the queue before any worker can
            // claim the permit.
            semaphore.Release();

            return true;
		}

        /// <summary>
        /// The marker at long.MinValue runs once every higher-priority item queued before it has
        /// been dequeued; on several threads those items may still be running when the fence is
        /// set. Null means the pool was already joined.
        /// </summary>
        public WaitHandle AddFence()
        {
            var fence = new ManualResetEvent(false);

            return Queue(() => { fence.Set(); }, long.MinValue)
                ?
                fence
                :
                null;
        }

        public IEnumerable<WorkItem>    StealWorkItems(int count, Predicate<WorkItem> p)
        {
            lock(queue)
            {
                var takeCount = 0;

                // Claiming permits first keeps workers from dequeuing the items about to be taken.
                for (;takeCount < count; ++takeCount)
                {
                    if(!semaphore.WaitOne(0))
                        break;
                }

                if (takeCount > 0)
                {
                    var workList      = queue.TakeUnordered(takeCount, p);
                    // Permits for claimed items that did not match go back: with count 3, three
                    // items queued and 2 matches, 3 permits are taken and 1 is released.
                    var releaseAmount = takeCount - workList.Count;

                    for (var i = 0; i < releaseAmount; i++)
                        semaphore.Release();

                    return workList;
                }
            }

            return Enumerable.Empty<WorkItem>();
        }

        public int QueueCount
        {
            get { return queue.Count; }
        }

        public void SetPriority(ThreadPriority priority)
        {
            foreach (var thread in threads)
                thread.Priority = priority;
        }

        public bool Join(JoinPolicy policy)
        {
            Thread[] oldThreads;
            lock (queue)
            {
                if(threads == null)
                    return false;

                oldThreads = threads;
                threads    = null;
            }

            // Now sets the manual-reset join event at once, so every worker sees it; EmptyQueue
            // queues a long.MinValue item that sets the event only after higher-priority work has
            // been dequeued.
            if(policy == JoinPolicy.Now)
                joinEvent.Set();
            else
            {
                lock(queue)
                    queue.Enqueue(long.MinValue, new WorkItem(() => joinEvent.Set()));
                semaphore.Release();
            }

            foreach(var thread in oldThreads)
                thread.Join();

            return true;
        }

        private void Run()
        {
            // WaitAny reports the lowest signalled index, so a free permit wins over a set join
            // event.
            var allHandles = new WaitHandle[]
            {
                semaphore,
                joinEvent
            };
            while(true)
            {
                // Wait on our semaphore and join-event. If we get the join event, time to quit
                var index = WaitHandle.WaitAny(allHandles);

                // If we got the semaphore it is time to do work
                if (allHandles[index] == semaphore)
                {
                    // Get the work item to execute under the lock
                    WorkItem workItem = null;

                    // Only the dequeue is locked; the function runs outside the lock so other
                    // threads can queue, steal and dequeue meanwhile.
                    lock(queue)
                        workItem = queue.Dequeue();

                    workItem.Function();
                }
                else if (allHandles[index] == joinEvent)
                    break;
            }
        }
	}
}
