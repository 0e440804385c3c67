/*
 * Combines the progress of several weighted sub-tasks into one weighted-average figure and raises
 * ProgressChanged with that value after every AddItem or UpdateProgress call. AddItem registers a
 * sub-task at 0 and returns its index. Callers then pass that index to UpdateProgress with a
 * fraction from 0 to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    public class ProgressMarshaller
    {
        public bool Verbose { get; set; }
        private float prevProgress;

        public class ProgressChangedEventArgs : EventArgs
        {
            public float Progress { get; set; }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        private void OnProgressChanged()
        {
            float progress = GetGlobalProgress();
            prevProgress = progress;
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs() { Progress = progress });
            }
        }

        class WeightedProgress
        {
            public float weight;
            public float progressPct;
            public WeightedProgress() { }
        }
        private readonly List<WeightedProgress> weightedItems = new List<WeightedProgress>();

        public int AddItem(float weight)
        {
            // Clamping keeps every weight positive, so the total weight in GetGlobalProgress is
            // never zero.
            if (weight < 1e-5f)
            {
                TraceSink.TraceWarning("sweet", "ProgressMarshaller item weight {0} should be >0, setting to {1}", weight, 1e-5f);
                weight = 1e-5f;
            }

            weightedItems.Add(new WeightedProgress() { weight = weight, progressPct = 0.0f });
            // A new item starts at 0, so adding one can lower the reported global progress.
            OnProgressChanged();
            // The returned index is the item's handle for UpdateProgress, since items are never
            // removed.
            return weightedItems.Count() - 1;
        }

        public void UpdateProgress(int itemId, float progressPct)
        {
            G2Debug.Assert(progressPct >= 0.0f && progressPct <= 1.0f, "Progress out of range (0..1)");
            // An id not returned by AddItem throws ArgumentOutOfRangeException here.
            weightedItems[itemId].progressPct = progressPct;
            OnProgressChanged();
        }

        /// <summary>
        /// Example: weights 1 and 3 at progress 1.0 and 0.5 give (1·1.0 + 3·0.5) / 4 = 0.625.
        /// </summary>
        private float GetGlobalProgress()
        {
            // Weighted average
            float acc = 0.0f;
            float accWeight = 0.0f;
            foreach (var p in weightedItems)
            {
                accWeight += p.weight;
                acc += (p.weight * p.progressPct);
            }

            return acc / accWeight;
        }
    }
}
