/*
 * Base for read-only lists that bind to data grids. Subclasses supply lookup, indexing, counting,
 * copying and enumeration, while the base answers the IList, IBindingList and initialization
 * contracts and throws NotSupportedException for every mutation, search and sort. Subclasses
 * report changes through RaiseListChanged, which holds them back while a BeginInit/EndInit batch
 * is open and replaces them with a single Reset when the outermost EndInit runs. Event
 * subscription uses lock-free compare-and-swap loops, and a constructor flag switches IsReadOnly
 * and AllowRemove.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Tools.Trace;
using System.Threading;

namespace RENNOTIX.Tools.G2Utility.Collections
{
    public abstract class AbstractReadOnlyBindingList<T> : IList<T>, IBindingList, IRaiseItemChangedEvents, ISupportFullInitializeNotification
    {
        /// <summary>
        /// When true, IsReadOnly reports false and AllowRemove reports true, while the mutating
        /// members shown still throw.
        /// </summary>
        readonly bool enableXceedGridWorkaround;
        /// <summary>
        /// Number of ListChanged notifications held back during the current initialization batch;
        /// only whether it is above zero matters.
        /// </summary>
        int supressedEvents;
        /// <summary>
        /// Nesting depth of BeginInit calls; zero means not initializing.
        /// </summary>
        int initializationDepth;

        protected AbstractReadOnlyBindingList(bool enableXceedGridWorkaround)
        {
            this.enableXceedGridWorkaround = enableXceedGridWorkaround;
        }

        #region IList<T> Members

        /// <summary>
        /// Must return -1 when the item is absent, because Contains and the non-generic IndexOf
        /// rely on that value.
        /// </summary>
        public abstract int IndexOf(T item);

        /// <summary>
        /// Every mutator in these interfaces throws, so the contents can change only through the
        /// subclass.
        /// </summary>
        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public abstract T this[int index] { get; set; }

        #endregion


        #region ICollection<T> Members

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(T item)
        {
            return IndexOf(item) != -1;
        }

        public abstract void CopyTo(T[] array, int arrayIndex);

        public abstract int Count { get; }

        public bool IsReadOnly
        {
            get
            {
                // test workaround for Xceed Grid EmbeddedObjectList
                return !this.enableXceedGridWorkaround;
            }
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IList Members

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public bool Contains(object value)
        {
            return IndexOf(value) != -1;
        }

        /// <summary>
        /// Values of another type cannot be in the list, so they give -1 without reaching the
        /// subclass; for example, with T as string, IndexOf(5) is -1.
        /// </summary>
        public int IndexOf(object value)
        {
            return value is T || value == null ? IndexOf((T)value) : -1;
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Non-generic reads go to the abstract typed indexer, but writes throw even if the
        /// subclass setter accepts them.
        /// </summary>
        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        #endregion

        #region ICollection Members

        public abstract void CopyTo(Array array, int index);

        public bool IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// Throws instead of returning a lock object, so code that reads SyncRoot in order to lock
        /// on the list fails.
        /// </summary>
        public object SyncRoot
        {
            get { throw new NotSupportedException(); }
        }

        #endregion

        #region IEnumerable<T> Members

        public abstract IEnumerator<T> GetEnumerator();

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IBindingList Members

        /// <summary>
        /// AllowEdit, AllowNew, searching and sorting are all reported as unsupported, matching the
        /// members below that throw.
        /// </summary>
        public bool AllowEdit
        {
            get { return false; }
        }

        public bool AllowNew
        {
            get { return false; }
        }

        public object AddNew()
        {
            throw new NotSupportedException();
        }

        public bool AllowRemove
        {
            get
            {
                // test workaround for Xceed Grid EmbeddedObjectList
                return this.enableXceedGridWorkaround;
            }
        }

        public bool SupportsChangeNotification
        {
            get { return true; }
        }

        /// <summary>
        /// Subscriber list for ListChanged, changed only through the compare-and-swap loops below.
        /// </summary>
        ListChangedEventHandler listChangedEventHandler;

        public event ListChangedEventHandler ListChanged
        {
            // Retries until the field is swapped from the value this thread combined against. If
            // another thread subscribed between the read and CompareExchange, the returned value
            // differs, becomes the new base, and the combine is redone, so no subscription is
            // lost.
            add
            {
                ListChangedEventHandler subscriber = listChangedEventHandler;
                ListChangedEventHandler combinedSubscriber;
                do
                {
                    combinedSubscriber = subscriber;
                    ListChangedEventHandler newSubscriber = (ListChangedEventHandler)Delegate.Combine(combinedSubscriber, value);
                    // swap out the delegate if we're still dealing with the same one
                    subscriber = Interlocked.CompareExchange(ref listChangedEventHandler, newSubscriber, combinedSubscriber);
                }
                while (subscriber != combinedSubscriber);
            }
            // Same retry loop as add but with Delegate.Remove; removing a handler that is not
            // subscribed leaves the list unchanged.
            remove
            {
                ListChangedEventHandler subscriber = listChangedEventHandler;
                ListChangedEventHandler combinedSubscriber;
                do
                {
                    combinedSubscriber = subscriber;
                    ListChangedEventHandler newSubscriber = (ListChangedEventHandler)Delegate.Remove(combinedSubscriber, value);
                    // swap out the delegate if we're still dealing with the same one
                    subscriber = Interlocked.CompareExchange(ref listChangedEventHandler, newSubscriber, combinedSubscriber);
                }
                while (subscriber != combinedSubscriber);
            }
        }

        public bool SupportsSearching
        {
            get { return false; }
        }

        public void AddIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        public void RemoveIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        public int Find(PropertyDescriptor property, object key)
        {
            throw new NotSupportedException();
        }

        public bool SupportsSorting
        {
            get { return false; }
        }

        public ListSortDirection SortDirection
        {
            get { throw new NotSupportedException(); }
        }

        public PropertyDescriptor SortProperty
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsSorted
        {
            get { return false; }
        }

        public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            throw new NotSupportedException();
        }

        public void RemoveSort()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IRaiseItemChangedEvents Members

        /// <summary>
        /// Item-level changes arrive only through RaiseListChanged.
        /// </summary>
        public bool RaisesItemChangedEvents
        {
            get { return true; }
        }

        #endregion

        #region ISupportFullInitializationNotification Members

        /// <summary>
        /// Raised only when the depth goes from zero to one, not on nested BeginInit calls.
        /// </summary>
        EventHandler initializingEventHandler;

        public event EventHandler Initializing
        {
            add
            {
                EventHandler subscriber = this.initializingEventHandler;
                EventHandler combinedSubscriber;
                do
                {
                    combinedSubscriber = subscriber;
                    EventHandler newSubscriber = (EventHandler)Delegate.Combine(combinedSubscriber, value);
                    // swap out the delegate if we're still dealing with the same one
                    subscriber = Interlocked.CompareExchange(ref this.initializingEventHandler, newSubscriber, combinedSubscriber);
                }
                while (subscriber != combinedSubscriber);
            }
            remove
            {
                EventHandler subscriber = this.initializingEventHandler;
                EventHandler combinedSubscriber;
                do
                {
                    combinedSubscriber = subscriber;
                    EventHandler newSubscriber = (EventHandler)Delegate.Remove(combinedSubscriber, value);
                    // swap out the delegate if we're still dealing with the same one
                    subscriber = Interlocked.CompareExchange(ref this.initializingEventHandler, newSubscriber, combinedSubscriber);
                }
                while (subscriber != combinedSubscriber);
            }
        }

        /// <summary>
        /// Raised only when the outermost EndInit brings the depth back to zero.
        /// </summary>
        EventHandler initializedEventHandler;

        public event EventHandler Initialized
        {
            add
            {
                EventHandler subscriber = this.initializedEventHandler;
                EventHandler combinedSubscriber;
                do
                {
                    combinedSubscriber = subscriber;
                    EventHandler newSubscriber = (EventHandler)Delegate.Combine(combinedSubscriber, value);
                    // swap out the delegate if we're still dealing with the same one
                    subscriber = Interlocked.CompareExchange(ref this.initializedEventHandler, newSubscriber, combinedSubscriber);
                }
                while (subscriber != combinedSubscriber);
            }
            remove
            {
                EventHandler subscriber = this.initializedEventHandler;
                EventHandler combinedSubscriber;
                do
                {
                    combinedSubscriber = subscriber;
                    EventHandler newSubscriber = (EventHandler)Delegate.Remove(combinedSubscriber, value);
                    // swap out the delegate if we're still dealing with the same one
                    subscriber = Interlocked.CompareExchange(ref this.initializedEventHandler, newSubscriber, combinedSubscriber);
                }
                while (subscriber != combinedSubscriber);
            }
        }

        #endregion

        #region ISupportInitializeNotification Members

        /// <summary>
        /// Also gates RaiseListChanged: whenever this is false, notifications are counted instead
        /// of sent.
        /// </summary>
        public bool IsInitialized
        {
            get { return this.initializationDepth == 0; }
        }

        #endregion

        #region ISupportInitialize Members

        /// <summary>
        /// Calls nest, and each must be paired with an EndInit before notifications resume.
        /// </summary>
        public void BeginInit()
        {
            ++this.initializationDepth;
            if (this.initializationDepth == 1 && this.initializingEventHandler != null)
                this.initializingEventHandler.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Example: BeginInit twice, then two RaiseListChanged calls leave supressedEvents at 2.
        /// The first EndInit drops the depth to 1 and raises nothing. The second drops it to 0,
        /// raises Initialized, then raises a single Reset with index -1 and clears the count.
        /// </summary>
        public void EndInit()
        {
            --this.initializationDepth;
            // The suppressed-event Reset is raised whenever the outermost EndInit completes,
            // whether or not an Initialized handler exists.
            if (this.initializationDepth == 0)
            {
                if (this.initializedEventHandler != null)
                    this.initializedEventHandler.Invoke(this, EventArgs.Empty);

                // reset listeners if any notifications have been supressed
                if (this.supressedEvents > 0)
                {
                    // The individual held-back changes are discarded; only the Reset reaches
                    // listeners.
                    this.supressedEvents = 0;
                    this.RaiseListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
                }
            }
        }

        #endregion

        /// <summary>
        /// Protected entry point for change notifications. Handlers run synchronously on the
        /// calling thread, and with no subscribers the call does nothing, though during
        /// initialization it is still counted.
        /// </summary>
        protected void RaiseListChanged(ListChangedEventArgs e)
        {
            // supress notifications when initializing
            if (!this.IsInitialized)
            {
                ++this.supressedEvents;
                return;
            }

            if (listChangedEventHandler != null)
                listChangedEventHandler(this, e);
        }
    }
}
