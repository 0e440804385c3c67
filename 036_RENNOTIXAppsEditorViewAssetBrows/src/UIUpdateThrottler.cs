/*
 * Buffers elements and adds them to a target collection a batch at a time on a DispatcherTimer.
 * Producers call EnqueueElements, possibly from other threads, and the elements wait in a
 * concurrent queue. Each timer tick, on the dispatcher of the thread that built the throttler,
 * moves at most maxElementsPerFrame of them into the collection, after an optional transform.
 * PurgeOperations drops everything that has not been added yet.
 */
using System;
using System.Windows.Threading;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    public class UIUpdateThrottler<COLLECTION, VALUE_TYPE> where COLLECTION : ICollection<VALUE_TYPE>
    {
        private readonly int                                                                       maxElementsPerFrame;
        private          DispatcherTimer                                                           updateTimer;
        private readonly Func<IEnumerable<VALUE_TYPE>, COLLECTION, IEnumerable<VALUE_TYPE>>        transform;
        private readonly COLLECTION                                                                targetCollection;
        /// <summary>
        /// Swapped for a new queue by PurgeOperations, so it is not readonly.
        /// </summary>
        private          ConcurrentQueue<VALUE_TYPE>                                               pendingElements = new ConcurrentQueue<VALUE_TYPE>();

        #region Init
        /// <summary>
        /// The optional transform gets each batch together with the target collection, and whatever
        /// it returns is what gets added.
        /// </summary>
        public UIUpdateThrottler(COLLECTION collection, int updateIntervalMilliseconds, int maxUpdatesPerFrame, Func<IEnumerable<VALUE_TYPE>, COLLECTION, IEnumerable<VALUE_TYPE>> transform = null)
        {
            targetCollection         = collection;
            this.transform           = transform;
            maxElementsPerFrame      = maxUpdatesPerFrame;
            updateTimer              = new DispatcherTimer();
            // The timer is created here and started at once, so ticks begin without a separate
            // start call.
            updateTimer.Tick        += DequeueOperations;
            updateTimer.Interval     = TimeSpan.FromMilliseconds(updateIntervalMilliseconds);
            updateTimer.Start();
        }
        #endregion

        public void EnqueueElements(IEnumerable<VALUE_TYPE> newElements)
        {
            foreach (var e in newElements) { pendingElements.Enqueue(e); }
        }

        public void PurgeOperations()
        {
            // Drops pending elements by replacing the queue; elements already added to the
            // collection stay.
            pendingElements = new ConcurrentQueue<VALUE_TYPE>();
        }
        
        private void DequeueOperations(object sender, EventArgs args)
        {
            if (pendingElements.Count == 0) { return; }
            var dequeueCount = 0;
            var elementsToAdd = new List<VALUE_TYPE>();
            // Caps the batch, e.g. 250 pending with a limit of 100 gives batches of 100, 100 and
            // 50 over three ticks; a limit of zero or less dequeues nothing.
            while (!pendingElements.IsEmpty && dequeueCount < maxElementsPerFrame)
            {
                if (pendingElements.TryDequeue(out var operation))
                {
                    elementsToAdd.Add(operation);
                }
                // Counts attempts rather than successes, so a failed TryDequeue still uses up one
                // slot of the batch.
                ++dequeueCount;
            }
            targetCollection.AddRange(transform != null ? transform(elementsToAdd, targetCollection) : elementsToAdd);
        }
    }
}
