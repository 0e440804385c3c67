using System.Collections.Generic;

namespace memorytracker
{
    /**
     * A thread-safe queue for events that are waiting to be processed
     * since the MemoryTrackerGUI runs on a different thread than major parts of this library.
     * The queue is NOT a FIFO and also shouldn't be used like it.
     */
    internal sealed class ProcessorEventQueue
    {
        LinkedList<object> eventsQueue = new LinkedList<object>();
        readonly object eventsQueueLockObject = new object();

        /// <summary>
        /// Swaps in a fresh list under the lock so the caller owns the returned list exclusively
        /// and can iterate it without holding the lock; events appended afterwards go to the new
        /// list.
        /// </summary>
        public LinkedList<object> AtomicFlushEvents()
        {
            LinkedList<object> temp;
            lock (eventsQueueLockObject)
            {
                temp = eventsQueue;
                eventsQueue = new LinkedList<object>();
            }
            return temp;
        }


        /// <summary>
        /// The answer can be stale as soon as the lock is released, so treat it only as a hint.
        /// </summary>
        public bool HasEvents()
        {
            bool ret;
            lock (eventsQueueLockObject) ret = (eventsQueue.Count > 0);
            return ret;
        }

        internal void AtomicAppendEvent(object event_)
        {
            lock (eventsQueueLockObject) { eventsQueue.AddLast(event_); }
        }
    }
}
