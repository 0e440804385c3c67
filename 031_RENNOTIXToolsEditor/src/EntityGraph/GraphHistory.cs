using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Editor.EntityGraph
{
    public class GraphHistory
    {
        /// <summary>
        /// Once the list grows past this many entries, the oldest ones are dropped from the front.
        /// </summary>
        private const int MAX_ENTRIES = 50;

        public void NewEntry(string newEntry)
        {
            // A new entry is always placed right after the current one, and every forward entry is
            // discarded. With 5 entries at index 2, the index becomes 3, entries 3 and 4 are
            // removed, and the new entry becomes entry 3.
            currentIndex++;

            // Delete all forward entries
            entries.RemoveRange(currentIndex, entries.Count - currentIndex);

            // Append new entry
            entries.Add(newEntry);

            // Remove oversized entries from beginning of list
            while (entries.Count > MAX_ENTRIES)
            {
                // Each entry dropped from the front shifts the list down by one, so the index is
                // lowered to keep pointing at the same entry.
                entries.RemoveAt(0);
                --currentIndex;
            }
        }

        /// <summary>
        /// Returns false when the history is empty. Otherwise it removes the current entry and
        /// selects the one before it, which leaves the index at -1 if index 0 was removed.
        /// </summary>
        public bool RemoveCurrentEntry()
        {
            if (currentIndex < 0)
                return false;

            entries.RemoveAt(currentIndex);
            --currentIndex;

            return true;
        }

        // Move to the previous entry in history.
        public void GoBack()
        {
            // Index 0 cannot go back. The event fires only when the index actually changes.
            if (currentIndex > 0)
            {
                currentIndex--;

                RaiseNavigationOccurred();
            }
        }

        // Move to the next entry in history.
        public void GoForward()
        {
            if (currentIndex < entries.Count - 1)
            {
                currentIndex++;

                RaiseNavigationOccurred();
            }
        }

        public void GoTo(int newIndex)
        {
            // The range is only asserted. GoTo always raises the event, even if newIndex equals
            // the current index.
            G2Debug.Assert(newIndex >= 0 && newIndex < entries.Count);

            currentIndex = newIndex;

            RaiseNavigationOccurred();
        }

        public bool CanGoBack()
        {
            return currentIndex > 0;
        }

        public bool CanGoForward()
        {
            return currentIndex < entries.Count - 1;
        }

        // Retrieve the current entry, or null if there are no entries.
        public string Current
        {
            get
            {
                if (currentIndex < 0)
                    return null;

                return entries[currentIndex];
            }
        }

        public int CurrentIndex
        {
            get { return currentIndex; }
        }

        public void Clear()
        {
            entries.Clear();
            currentIndex = -1;
        }

        public IList<string> Entries
        {
            // Returns the live list rather than a copy, so callers that change it can break the
            // index invariant.
            get { return entries; }
        }

        // Private variables for representing the history
        // -1 indicates no entries; otherwise should be less than entries.Count
        private int currentIndex = -1;
        private readonly List<string> entries = new List<string>();

        public delegate void NavigationOccurredHandler();
        public event NavigationOccurredHandler NavigationOccurred;

        private void RaiseNavigationOccurred()
        {
            if (NavigationOccurred != null)
            {
                NavigationOccurred();
            }
        }
    }
}
