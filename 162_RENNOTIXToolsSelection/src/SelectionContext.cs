namespace RENNOTIX.Tools.Selection
{
    using Base;
    using G2Utility;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Similar to a document type, a view type, or the entire application, each selection context has
    /// 0 or more current selections, kept per object type.
    /// </summary>
    public sealed class SelectionContext
    {
        /// <summary>
        /// Each list is a List&lt;T&gt; whose T is its key; GetSelection and AddToSelection cast
        /// back to List&lt;T&gt; on that rule.
        /// </summary>
        private readonly Dictionary<Type, IList> selection = new Dictionary<Type, IList>();

        internal SelectionContext()
        {
        }

        internal IEnumerable<Type> SelectionTypes
        {
            get { return selection.Keys; }
        }

        /// <summary>
        /// Gets the current selection for the specified object type
        /// </summary>
        public IReadOnlyCollection<T> GetSelection<T>()
        {
            IList list;
            if (!selection.TryGetValue(typeof (T), out list))
            {
                // An unknown type yields an empty array and adds no entry to the dictionary.
                return new T[0];
            }
            // The read-only wrapper reflects later changes to the stored list, since the list
            // itself is not copied.
            return ((List<T>) list).AsReadOnly();
        }

        /// <summary>
        /// Sets the current selection for the specified object type
        /// </summary>
        public void SetSelection<T>(IEnumerable<T> newSelection)
        {
            // ToList copies the input, so a lazy query or a caller's list is not stored;
            // duplicates in it are kept.
            selection[typeof (T)] = newSelection.ToList();
            RaiseSelectionChanged(new[] { typeof (T) });
        }

        /// <summary>
        /// Clears the current selection for the specified object type
        /// </summary>
        public void ClearSelection<T>()
        {
            SetSelection(new T[0]);
        }

        /// <summary>
        /// Adds items to the current selection for the specfied object type
        /// </summary>
        public void AddToSelection<T>(IEnumerable<T> itemsToBeAdded)
        {
            G2Debug.AssertNotNull(itemsToBeAdded);
            IList list;
            if (selection.TryGetValue(typeof (T), out list))
            {
                if (list.Count != 0)
                {
                    // if there are already any items selected, we will not "re-notify" the
                    // application that we're selecting any of the already selected items
                    var existing = new HashSet<T>((List<T>) list);
                    // Only items already selected are filtered out; duplicates inside
                    // itemsToBeAdded itself still get added.
                    itemsToBeAdded = itemsToBeAdded.Where(item => !existing.Contains(item));
                }

                // Listeners are notified even when nothing new was added.
                list.AddRange(itemsToBeAdded);
            }
            else
            {
                selection[typeof (T)] = itemsToBeAdded.ToList();
            }
            RaiseSelectionChanged(new[] { typeof (T) });
        }

        /// <summary>
        /// Duplicate input objects collapse into one set, so each selected match is removed once
        /// per occurrence in the list.
        /// </summary>
        public List<T> RemoveRange<T>(IEnumerable<T> objects)
        {
            var objectSet = new HashSet<T>(objects);
            return RemoveWhere<T>(objectSet.Contains);
        }

        public List<T> RemoveWhere<T>(Func<T, bool> match)
        {
            IList list;
            // A type never selected gives an empty list and raises no event.
            if (!selection.TryGetValue(typeof (T), out list))
            {
                return new List<T>();
            }
            var removed = ((List<T>) list).RemoveAndReturnWhere(match);
            // Raised even when nothing matched.
            RaiseSelectionChanged(new[] { typeof (T) });
            return removed;
        }

        /// <summary>
        /// Moves the view so the active selection is visible.
        /// </summary>
        public void GoToSelection()
        {
            RaiseGoToSelectionRequested();
        }

        public event SelectionChangedHandler SelectionChanged;
        public event GoToSelectionRequestedHandler GoToSelectionRequested;

        private void RaiseSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            var @event = SelectionChanged;
            if (@event != null) @event(changedSelectionTypes);
        }

        private void RaiseGoToSelectionRequested()
        {
            var @event = GoToSelectionRequested;
            if (@event != null) @event();
        }
    }
}
