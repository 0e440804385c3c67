/*
 * Merges several observable source collections into one flat read-only list and raises its change
 * notifications on the dispatcher of the thread that built it. Adding or removing a source goes
 * through the internal list of sources, whose handler copies that source's items in or strips them
 * out. Each source's own later changes are mirrored item by item, and a Reset from any source
 * rebuilds the whole flat list. Notifications are held back while BeginInit/EndInit nesting is
 * open and are then replaced by one Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace RENNOTIX.Tools.G2Utility.Collections
{
    public class AsyncReadOnlyAggregateObservableCollection<T> : ICollection, IReadOnlyList<T>, INotifyCollectionChanged, ISupportFullInitializeNotification, IDisposable
    {
        /// <summary>
        /// Captured at construction, so notifications are raised on the creating thread whichever
        /// thread changed a source.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private readonly ObservableCollection<ObservableCollection<T>> _collectionList = new ObservableCollection<ObservableCollection<T>>();
        private readonly ObservableCollection<T> _aggregatedCollection = new ObservableCollection<T>();

        /// <summary>
        /// Nesting depth of BeginInit calls; notifications are suppressed while it is above zero.
        /// </summary>
        int _initializationDepth;
        /// <summary>
        /// Set when a notification was dropped during initialization, so EndInit knows to raise a
        /// single Reset.
        /// </summary>
        bool _hasSuppressedEvents;

        public AsyncReadOnlyAggregateObservableCollection()
        {
            _collectionList.CollectionChanged += OnCollectionListChanged;
            _aggregatedCollection.CollectionChanged += OnCollectionChanged;
        }

        public bool IsDisposed { get; private set; }

        public bool IsInitialized
        {
            get { return _initializationDepth == 0; }
        }

        public int Count
        {
            get
            {
                VerifyObjectDisposed();
                return _aggregatedCollection.Count;
            }
        }

        public T this[int index]
        {
            get
            {
                VerifyObjectDisposed();
                lock (_aggregatedCollection)
                    return _aggregatedCollection[index];
            }
        }

        public bool IsSynchronized
        {
            get { return true; }
        }

        public object SyncRoot
        {
            // The same object every internal update locks on, so a caller holding SyncRoot blocks
            // all mirroring until it releases it.
            get { return _aggregatedCollection; }
        }

        /// <summary>
        /// Runs synchronously inside AddCollection and RemoveCollection while they hold the sources
        /// lock; items of removed sources are stripped before items of new sources are added.
        /// </summary>
        void OnCollectionListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!e.OldItems.IsNullOrEmpty())
            {
                lock (_aggregatedCollection)
                {
                    foreach (ObservableCollection<T> collection in e.OldItems.Cast<ObservableCollection<T>>())
                        _aggregatedCollection.RemoveRange(collection);
                }
            }

            if (!e.NewItems.IsNullOrEmpty())
            {
                lock (_aggregatedCollection)
                {
                    foreach (ObservableCollection<T> collection in e.NewItems.Cast<ObservableCollection<T>>())
                        _aggregatedCollection.AddRange(collection);
                }
            }
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_dispatcher.CheckAccess()) RaiseCollectionChanged(e);
            else
                _dispatcher.BeginInvoke((Action) (() => RaiseCollectionChanged(e)));
        }

        void OnAggregatedCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset from a source carries no item lists, so the flat list is rebuilt from every
            // source in order; the sources lock is taken before the aggregate lock, the same order
            // AddCollection uses through OnCollectionListChanged.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                lock (_collectionList)
                lock (_aggregatedCollection)
                {
                    _aggregatedCollection.Clear();
                    _aggregatedCollection.AddRange(_collectionList.SelectMany(c => c));
                }

                return;
            }

            // Other actions are mirrored by removing the old items and then adding the new ones;
            // the indexes carried in the event are not used.
            if (!e.OldItems.IsNullOrEmpty())
            {
                lock (_aggregatedCollection)
                    _aggregatedCollection.RemoveRange(e.OldItems.Cast<T>());
            }

            if (!e.NewItems.IsNullOrEmpty())
            {
                lock (_aggregatedCollection)
                    _aggregatedCollection.AddRange(e.NewItems.Cast<T>());
            }
        }

        public void Dispose()
        {
            // A second call throws ObjectDisposedException, since the disposed flag is checked
            // first.
            VerifyObjectDisposed();
            lock (_aggregatedCollection)
                _aggregatedCollection.CollectionChanged -= OnCollectionChanged;
            lock (_collectionList)
                EnumerableUtil.ForEach(_collectionList, c => c.CollectionChanged -= OnAggregatedCollectionChanged);

            IsDisposed = true;
        }

        public event EventHandler Initializing;

        public event EventHandler Initialized;

        public void BeginInit()
        {
            lock (this)
            {
                // Only the outermost call raises Initializing; e.g. two BeginInit calls and one
                // EndInit leave the depth at 1, so notifications stay suppressed.
                if (++_initializationDepth == 1)
                {
                    EventHandler h = Initializing;
                    if (h == null) return;
                    h(this, EventArgs.Empty);
                }
            }
        }

        public void EndInit()
        {
            bool raiseReset = false;
            lock (this)
            {
                if (--_initializationDepth == 0)
                {
                    if (Initialized != null)
                        Initialized(this, EventArgs.Empty);
                    if (_hasSuppressedEvents)
                    {
                        _hasSuppressedEvents = false;
                        raiseReset = true;
                    }
                }
            }
            // Raised after leaving the lock, so handlers that call back into the instance do not
            // run while it is held; this one Reset stands for every notification dropped during
            // initialization.
            if (raiseReset)
                OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Returns false for a source already present. Adding it to the source list first copies
        /// its current items through OnCollectionListChanged; only then is it subscribed to for
        /// later changes.
        /// </summary>
        public bool AddCollection(ObservableCollection<T> collection)
        {
            VerifyObjectDisposed();
            lock (_collectionList)
            {
                if (!_collectionList.Contains(collection))
                {
                    _collectionList.Add(collection);
                    collection.CollectionChanged += OnAggregatedCollectionChanged;
                    return true;
                }
                return false;
            }
        }

        public bool RemoveCollection(ObservableCollection<T> collection)
        {
            VerifyObjectDisposed();
            lock (_collectionList)
            {
                if (_collectionList.Contains(collection))
                {
                    _collectionList.Remove(collection);
                    collection.CollectionChanged -= OnAggregatedCollectionChanged;
                    return true;
                }
                return false;
            }
        }

        public int IndexOf(T item)
        {
            VerifyObjectDisposed();
            lock (_aggregatedCollection)
                return _aggregatedCollection.IndexOf(item);
        }

        public bool Contains(T item)
        {
            VerifyObjectDisposed();
            lock (_aggregatedCollection)
                return _aggregatedCollection.Contains(item);
        }

        public void CopyTo(Array array, int arrayIndex)
        {
            VerifyObjectDisposed();
            lock (_aggregatedCollection)
            {
                T[] items = _aggregatedCollection.ToArray();
                // Copies nothing, without throwing, when the array is null or the items do not
                // fit; e.g. 3 items into a 5-slot array allow arrayIndex 0 to 2.
                if (array != null && arrayIndex >= 0 && arrayIndex <= array.Length - items.Length)
                    Array.Copy(items, 0, array, arrayIndex, items.Length);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            VerifyObjectDisposed();
            return _aggregatedCollection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            VerifyObjectDisposed();
            return _aggregatedCollection.GetEnumerator();
        }

        public List<T> ToList()
        {
            lock (_aggregatedCollection)
            {
                return _aggregatedCollection.ToList();
            }
        }

        /// <summary>
        /// Handlers receive a snapshot list as sender rather than this instance; while
        /// initializing, the event is dropped and only flagged.
        /// </summary>
        void RaiseCollectionChanged(Object param)
        {
            lock (this)
            {
                if (!IsInitialized)
                {
                    _hasSuppressedEvents = true;
                    return;
                }
            }

            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null) handler(ToList(), (NotifyCollectionChangedEventArgs)param);
        }
        
        void VerifyObjectDisposed()
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
        }
    }
}
