/*
 * Keeps a sorted map of tracked list positions and a counted set of the tracked items in step with
 * one collection change notification, and returns a diff of the indices that stopped or started
 * being tracked. Add, Remove and Replace are handled in two steps: first drop the tracked
 * positions inside the removed span, then shift every later position by the net change in count.
 * Reset rebuilds the positions by scanning the data source for items still in the counted set.
 * Both caller-owned collections are changed in place.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using RENNOTIX.Tools.Base;
namespace RENNOTIX.ToolsBase.Controls
{
    public static class ListItemTracker
    {
        /// <summary>
        /// itemsChanged is true only when a tracked position falls inside a removed span or a
        /// tracked item is missing after a Reset. Move and unknown actions only raise a debug
        /// failure and return an empty diff.
        /// </summary>
        public static DiffList<int> Update(Map<int, bool> trackedIndices, CounterSet<object> trackedItems, IEnumerable dataSource, NotifyCollectionChangedEventArgs e, out bool itemsChanged)
        {
            itemsChanged = false;
            DiffList<int> diff = new DiffList<int>();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    if (e.Action == NotifyCollectionChangedAction.Replace)
                    {
                        G2Debug.Assert(e.OldStartingIndex == e.NewStartingIndex, "G2Debug.Assert(e.OldStartingIndex == e.NewStartingIndex);");
                    }

                    // -1 means no start was set yet. Every handled action sets it, which the
                    // assert further down checks.
                    int startingIndex = -1;
                    int oldItemCount = 0;
                    if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
                    {
                        startingIndex = e.OldStartingIndex;
                        oldItemCount = e.OldItems.Count;
                        // Example: removing two items from index 3 gives the inclusive span 3 to
                        // 4.
                        int oldEndingIndex = startingIndex + oldItemCount - 1;
                        Map<int, bool>.NodeRange removeIndicesRange = trackedIndices.FindRange(startingIndex, oldEndingIndex);
                        // When no tracked position lies in the removed span, nothing is dropped.
                        // The old items are then left in trackedItems.
                        if (!EnumerableUtil.IsNullOrEmpty(removeIndicesRange))
                        {
                            itemsChanged = true;
                            diff.RemoveRange(((IEnumerable<KeyValuePair<int, bool>>)removeIndicesRange).Select(item => item.Key));
                            trackedIndices.RemoveRange(removeIndicesRange);
                            // Every old item present in the counted set is removed from it, not
                            // only those at tracked positions.
                            foreach (object item in e.OldItems)
                            {
                                if (trackedItems.Keys.Contains(item))
                                {
                                    trackedItems.Remove(item);
                                }
                            }
                        }
                    }

                    int newItemCount = 0;
                    if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                    {
                        startingIndex = e.NewStartingIndex;
                        newItemCount = e.NewItems.Count;
                    }

                    G2Debug.Assert(startingIndex != -1, "G2Debug.Assert(startingIndex != -1);");
                    // Example: Replace of two by two gives 0, so nothing shifts. Remove of two
                    // gives -2, so a tracked index 7 becomes 5.
                    int offset = newItemCount - oldItemCount;
                    if (offset != 0)
                    {
                        // For Remove, the positions in the removed span are already gone, so this
                        // range holds only later ones. For Add, a position equal to the insert
                        // index is included and is pushed down.
                        Map<int, bool>.NodeRange modifyIndicesRange = trackedIndices.FindRange(startingIndex, int.MaxValue);
                        IEnumerator<KeyValuePair<int, bool>> enumerator = modifyIndicesRange.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            int index = enumerator.Current.Key;
                            int newIndex = index + offset;
                            // The diff records the old index leaving and the shifted index
                            // appearing. The map key is then rewritten through the live
                            // enumerator.
                            diff.Remove(index);
                            diff.Add(newIndex);
                            trackedIndices.SetKey(enumerator, newIndex);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Move:
                    G2Debug.Fail("Unsupported action: " + e.Action);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    {
                        Map<int, bool> newTrackedIndices = new Map<int, bool>();
                        // This is a working copy of the tracked items. Each source item found in
                        // it is consumed, so whatever is left afterwards has vanished from the
                        // source.
                        CounterSet<object> newTrackedItems = new CounterSet<object>((IEnumerable<KeyValuePair<object, int>>)trackedItems);
                        int newIndex = 0;
                        // newIndex counts every source item, matched or not, so recorded positions
                        // are true indices into the new contents.
                        foreach (object item in dataSource)
                        {
                            if (!newTrackedItems.Keys.Contains(item))
                            {
                                newIndex++;
                                continue;
                            }

                            newTrackedItems.Remove(item);
                            newTrackedIndices.Add(newIndex, true);
                            newIndex++;
                        }

                        // Leftover items are removed from the real counted set and reported
                        // through itemsChanged.
                        if (!EnumerableUtil.IsNullOrEmpty(newTrackedItems))
                        {
                            itemsChanged = true;
                            trackedItems.RemoveRange((IEnumerable<KeyValuePair<object, int>>)newTrackedItems);
                        }

                        // After a Reset every old position is reported as removed and every
                        // rebuilt one as added. No attempt is made to match unchanged positions.
                        diff.RemoveRange(from item in (IEnumerable<KeyValuePair<int, bool>>)trackedIndices
                            select item.Key);
                        diff.AddRange(from item in (IEnumerable<KeyValuePair<int, bool>>)newTrackedIndices
                            select item.Key);
                        // Swap puts the rebuilt map into the caller's instance, so the caller's
                        // reference stays valid.
                        trackedIndices.Swap(newTrackedIndices);
                        break;
                    }
                default:
                    G2Debug.Fail(string.Format("Unsupported action: {0}", e.Action));
                    break;
            }

            return diff;
        }
    }
}
