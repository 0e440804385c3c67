/*
 * Keeps a live, filtered view over an observable source collection: reads answer from a private
 * list of the elements that pass the filter, while every write goes straight to the source. The
 * source's CollectionChanged events update that list incrementally. Each element's PropertyChanged
 * event re-tests just that element when one of the watched property names changes. Each change is
 * reported to listeners as its own Add, Remove or Reset event plus a "Count" property change, and
 * the source's own property changes are forwarded as they come. The element subscriptions are
 * tracked separately so that a Reset from the source can detach and re-attach them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility.Collections
{
    /// <summary>
    /// Filters a collection so that changes to the filtered members are dynamically reflected in this collection.
    /// </summary>
    public class LiveFilteringObservableCollectionWrapper<T_ELEMENT> : ICollection<T_ELEMENT>, INotifyPropertyChanged,
        INotifyCollectionChanged, IAddRange<T_ELEMENT>, IRemoveRange<T_ELEMENT> where T_ELEMENT : class, INotifyPropertyChanged
    {
        /// <summary>
        /// All mutations are sent here, and its change events are what update filteredCollection.
        /// </summary>
        protected ObservableCollectionWrapper<T_ELEMENT> unfilteredCollection;

        protected Func<T_ELEMENT, bool> filter;

        /// <summary>
        /// Only element changes to these property names re-run the filter; a change to any other
        /// property leaves membership as it was, even if the filter would now answer differently.
        /// </summary>
        protected HashSet<string> filterPropertyNames;

        public LiveFilteringObservableCollectionWrapper(Func<T_ELEMENT, bool> filter,
            IEnumerable<string> filterProperties)
            : this(new ObservableCollectionViewList<T_ELEMENT>(), filter, filterProperties)
        {
        }

        /// <summary>
        /// Elements that passed the filter, in the order they became visible: Reset copies source
        /// order, but elements admitted later are appended at the end, so this order can differ
        /// from the source's.
        /// </summary>
        private readonly List<T_ELEMENT> filteredCollection = new List<T_ELEMENT>();

        /// <summary>
        /// Elements carrying OnElementPropertyChanged; kept apart from the source because a Reset
        /// notification lists no old items, and this list is the only way to detach from the
        /// previous members.
        /// </summary>
        private readonly List<T_ELEMENT> subscribedElements = new List<T_ELEMENT>();

        public LiveFilteringObservableCollectionWrapper(ObservableCollectionWrapper<T_ELEMENT> collection,
            Func<T_ELEMENT, bool> filter, IEnumerable<string> filterPropertyNames)
        {
            unfilteredCollection = collection;
            unfilteredCollection.CollectionChanged += OnCollectionChanged;

            unfilteredCollection.PropertyChanged += OnCollectionPropertyChanged;

            // Members already present raise no Add event, so they are subscribed here by hand.
            foreach (var element in unfilteredCollection)
            {
                element.PropertyChanged += OnElementPropertyChanged;
                subscribedElements.Add(element);
            }

            this.filter = filter;
            this.filterPropertyNames = new HashSet<string>(filterPropertyNames);

            // The filter must be assigned before this call, because Reset evaluates it for every
            // source element.
            Reset();
        }

        #region Public

        /// <summary>
        /// Change object filter
        /// </summary>
        /// <param name="newFilter">new object filter</param>
        /// <param name="newFilterPropertyNames">properties to watch for changes</param>
        public void ChangeFilter(Func<T_ELEMENT, bool> newFilter, IEnumerable<string> newFilterPropertyNames)
        {
            filter = newFilter;

            filterPropertyNames = new HashSet<string>(newFilterPropertyNames);
            // Membership is rebuilt from scratch instead of diffed, so listeners get one Reset
            // event rather than separate adds and removes.
            Reset();
        }

        /// <summary>
        /// Rebuilds from source order, discarding any order drift; element subscriptions are left
        /// alone and are managed by the Reset branch of OnCollectionChanged.
        /// </summary>
        public void Reset()
        {
            filteredCollection.Clear();
            filteredCollection.AddRange(unfilteredCollection.Where(x => filter(x)));

            RaiseCollectionChangedReset();
            RaiseCollectionPropertiesChanged();

        }

        #endregion Public

        #region IReadOnlyCollection<T_ELEMENT>

        public int Count
        {
            get { return filteredCollection.Count; }
        }

        public IEnumerator<T_ELEMENT> GetEnumerator()
        {
            return filteredCollection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ICollection<T_ELEMENT>

        /// <summary>
        /// The item shows up here only later, via the source's Add event, and only if it passes the
        /// filter.
        /// </summary>
        public void Add(T_ELEMENT item)
        {
            unfilteredCollection.Add(item);
        }

        /// <summary>
        /// Handlers are detached before clearing because the source's Reset notification carries no
        /// old items.
        /// </summary>
        public void Clear()
        {
            foreach (var element in unfilteredCollection)
            {
                element.PropertyChanged -= OnElementPropertyChanged;
            }
            // Any Reset notification from the source then reaches OnCollectionChanged, which
            // re-subscribes from the now-empty source.
            unfilteredCollection.Clear();
        }

        public bool Contains(T_ELEMENT item)
        {
            // Checks visible elements only: a source item that fails the filter gives false here,
            // yet Remove below works on the source and can still return true for it.
            return filteredCollection.Contains(item);
        }

        public void CopyTo(T_ELEMENT[] array, int arrayIndex)
        {
            filteredCollection.CopyTo(array, arrayIndex);
        }

        public bool Remove(T_ELEMENT item)
        {
            return unfilteredCollection.Remove(item);
        }

        public bool IsReadOnly
        {
            get { return unfilteredCollection.IsReadOnly; }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void AddRange(IEnumerable<T_ELEMENT> items)
        {
            unfilteredCollection.AddRange(items);
        }

        public void RemoveRange(IEnumerable<T_ELEMENT> items)
        {
            unfilteredCollection.RemoveRange(items);
        }

        protected void RaiseCollectionPropertiesChanged()
        {
            RaisePropertyChanged("Count");
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            // The delegate is copied first so that an unsubscription between the null check and
            // the call cannot leave a null to invoke.
            var handlerCopy = PropertyChanged;
            if (handlerCopy != null)
            {
                handlerCopy(this, args);
            }
        }

        #endregion

        #region INotifyCollectionChanged

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected void RaiseCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            var handlerCopy = CollectionChanged;
            if (handlerCopy != null)
            {
                handlerCopy(this, args);
            }
        }

        /// <summary>
        /// This NotifyCollectionChangedEventArgs constructor sets no index, so listeners see
        /// NewStartingIndex as -1.
        /// </summary>
        protected void RaiseCollectionChangedAdd(T_ELEMENT element)
        {
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, element));
        }

        protected void RaiseCollectionChangedAdd(List<T_ELEMENT> elements)
        {
            // An empty batch raises no event, so a source add in which nothing passes gives no Add
            // event; the caller still raises "Count".
            if (elements.Count == 0)
            {
                return;
            }
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, elements));
        }

        protected void RaiseCollectionChangedRemove(T_ELEMENT element, int startingIndex)
        {
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, element, startingIndex));
        }

        protected void RaiseCollectionChangedRemove(List<T_ELEMENT> elements, int startingIndex)
        {
            if (elements.Count == 0)
            {
                return;
            }
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, elements, startingIndex));
        }

        protected void RaiseCollectionChangedReset()
        {
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Example: source [a, b, c], filtered [a, c]. A watched property of b changes so it
        /// passes: b is appended, giving [a, c, b], and an Add for b is raised. Then a fails: its
        /// index 0 is removed and a Remove at index 0 is raised.
        /// </summary>
        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!filterPropertyNames.Contains(e.PropertyName))
            {
                return;
            }

            var element = (T_ELEMENT)sender;
            var newPassesFilter = filter(element);
            if (newPassesFilter)
            {
                // The guard stops duplicates when a watched property changes but the element still
                // passes.
                if (!filteredCollection.Contains(element))
                {
                    filteredCollection.Add(element);
                    RaiseCollectionChangedAdd(element);
                    RaiseCollectionPropertiesChanged();
                }
            }
            else
            {
                // The index must be read before RemoveAt, because the Remove event needs the
                // position the element had.
                var idx = filteredCollection.IndexOf(element);
                if (idx >= 0)
                {
                    filteredCollection.RemoveAt(idx);

                    RaiseCollectionChangedRemove(element, idx);
                    RaiseCollectionPropertiesChanged();
                }
            }
        }

        private void OnCollectionChangedAdd(IEnumerable<T_ELEMENT> elementsToAdd)
        {
            // Copied once because the sequence is a lazy OfType over the event's list and is
            // walked twice below.
            var elementsToAddValues = elementsToAdd.ToList();
            foreach (var element in elementsToAddValues)
            {
                element.PropertyChanged += OnElementPropertyChanged;
                subscribedElements.Add(element);
            }

            // The filter runs once per element, and passing elements are appended in the order the
            // source reported them.
            var addedFilteredElements = elementsToAddValues.Where(x => filter(x)).ToList();
            filteredCollection.AddRange(addedFilteredElements);

            RaiseCollectionChangedAdd(addedFilteredElements);
            RaiseCollectionPropertiesChanged();
        }

        private void OnCollectionChangedRemove(IEnumerable<T_ELEMENT> elementsToRemove)
        {
            var elementsToRemoveValues = elementsToRemove.ToList();
            foreach (var element in elementsToRemoveValues)
            {
                element.PropertyChanged -= OnElementPropertyChanged;
                subscribedElements.Remove(element);
            }

            // Elements that fail the filter now are not looked up in the filtered list at all.
            var removableFilteredElements = elementsToRemoveValues.Where(x => filter(x));
            var notificationsToRaise = filteredCollection.RemoveRangeAndGenerateNotifications(removableFilteredElements);

            // Count is raised after each notification, so removals split into several groups
            // produce several Count events.
            foreach (var notificationArgs in notificationsToRaise)
            {
                RaiseCollectionChanged(notificationArgs);

                RaiseCollectionPropertiesChanged();
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {

                case NotifyCollectionChangedAction.Add:
                    // OfType skips null entries and items that are not T_ELEMENT.
                    OnCollectionChangedAdd(e.NewItems.OfType<T_ELEMENT>());
                    break;

                case NotifyCollectionChangedAction.Remove:
                    OnCollectionChangedRemove(e.OldItems.OfType<T_ELEMENT>());
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // All old handlers are detached and then re-attached from the current source
                    // contents before Reset rebuilds the list.
                    foreach (var element in subscribedElements)
                    {
                        element.PropertyChanged -= OnElementPropertyChanged;
                    }
                    subscribedElements.Clear();
                    foreach (var element in unfilteredCollection)
                    {
                        element.PropertyChanged += OnElementPropertyChanged;
                        subscribedElements.Add(element);
                    }
                    Reset();
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // Treated as remove plus add, so a replacement that passes the filter lands at
                    // the end of the filtered list, not in the replaced item's place.
                    OnCollectionChangedRemove(e.OldItems.OfType<T_ELEMENT>());
                    OnCollectionChangedAdd(e.NewItems.OfType<T_ELEMENT>());
                    break;

                // Move is ignored.
                case NotifyCollectionChangedAction.Move:
                default:
                    break;
            }

        }

        private void OnCollectionPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The same args are passed on, so listeners get the source's property names mixed with
            // this wrapper's own "Count" raises.
            RaisePropertyChanged(propertyChangedEventArgs);
        }

        #endregion
    }
}
