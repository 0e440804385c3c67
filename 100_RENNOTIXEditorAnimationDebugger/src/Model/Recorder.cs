/*
 * Keeps debugger snapshots ordered by capture end time and returns the one in effect at a given
 * time; every read and write locks on the recorder instance.
 */
using System.Collections.Generic;
namespace RENNOTIX.Editor.AnimationDebugger.Model
{
    public class Recorder
    {
        /// <summary>
        /// Keyed by CaptureWindowEnd. SortedList keeps the keys in ascending order, which the
        /// binary search relies on.
        /// </summary>
        private SortedList<uint, AnimationDebuggerData> _snapshots = new SortedList<uint, AnimationDebuggerData>();

        #region Reading

        /// <summary>
        /// Returns the latest snapshot whose key is at or before time, the first snapshot when time
        /// comes before all keys, or null when the list is empty. For example, with keys 10, 20 and
        /// 30 and time 25: mid 1 (20 ≤ 25) sets min to 1; the next mid is 1, equal to min, and 30
        /// &gt; 25, so the snapshot at 20 is returned.
        /// </summary>
        public AnimationDebuggerData this[float time]
        {
            get
            {
                lock (this)
                {
                    if (_snapshots.Count == 0) return null;

                    // binary search
                    int min = 0, max = _snapshots.Count - 1;
                    while (true)
                    {
                        int mid = (max + min) / 2;
                        if (min == mid)
                        {
                            // Once min and max are adjacent or equal, max is chosen if its key is
                            // still at or before time.
                            return (_snapshots.Keys[max] <= time) ? _snapshots.Values[max] : _snapshots.Values[min];
                        }
                        else
                        {
                            float midTime = _snapshots.Keys[mid];
                            if (midTime <= time)
                            {
                                min = mid;
                            }
                            else if (midTime > time)
                            {
                                max = mid;
                            }
                        }
                    }
                }
            }
        }

        #endregion // Reading

        #region Writing

        public void Add(AnimationDebuggerData data)
        {
            lock (this)
            {
                // A snapshot whose end time is already recorded is dropped, so the first one kept
                // for that time stays.
                if (!_snapshots.ContainsKey(data.CaptureWindowEnd))
                {
                    _snapshots.Add(data.CaptureWindowEnd, data);
                }
            }
        }

        public void Clear()
        {
            lock (this)
            {
                _snapshots.Clear();
            }
        }
        #endregion // Writing
    }
}
