/*
 * Re-filters, re-sorts and regroups a collection view whenever any item changes a property, not
 * only when items are added or removed. It holds a PropertyChanged subscription on every item that
 * supports it. When the source is replaced, it drops the old items' subscriptions and subscribes
 * the new items. When a source collection reports a change, it adjusts the subscriptions for the
 * items listed in that change.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;

namespace RENNOTIX.Windows.Data
{
    /// <summary>
    /// A collection view source whose view is refreshed (filter, sort and groups applied again)
    /// whenever a property of one of its items changes.
    /// </summary>
    public class AutoRefreshCollectionViewSource : CollectionViewSource
    {
        /// <summary>
        /// Subscriptions are adjusted before the base call builds the new view. A non-null source
        /// must be enumerable, or the cast throws.
        /// </summary>
        protected override void OnSourceChanged(object oldSource, object newSource)
        {
            if (oldSource != null)
            {
                Unsubscribe((IEnumerable)oldSource);
                var oldNcc = oldSource as INotifyCollectionChanged;
                if (oldNcc != null)
                    oldNcc.CollectionChanged -= OnCollectionChanged;
            }

            if (newSource != null)
            {
                Subscribe((IEnumerable)newSource);
                var newNcc = newSource as INotifyCollectionChanged;
                if (newNcc != null)
                    newNcc.CollectionChanged += OnCollectionChanged;
            }

            base.OnSourceChanged(oldSource, newSource);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the items listed in the change event are touched.
            if (e.OldItems != null)
                Unsubscribe(e.OldItems);
            if (e.NewItems != null)
                Subscribe(e.NewItems);
        }

        private void Subscribe(IEnumerable items)
        {
            foreach (var item in items)
            {
                var inpc = item as INotifyPropertyChanged;
                if (inpc != null)
                    inpc.PropertyChanged += OnItemPropertyChanged;
            }
        }

        private void Unsubscribe(IEnumerable items)
        {
            foreach (var item in items)
            {
                var inpc = item as INotifyPropertyChanged;
                if (inpc != null)
                    inpc.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        /// <summary>
        /// Every property change on any item triggers a full refresh, so each refresh re-applies
        /// filter, sort and groups to the whole view.
        /// </summary>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (View != null)
                View.Refresh();
        }
    }
}
