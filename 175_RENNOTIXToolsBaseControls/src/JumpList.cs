/*
 * Builds a WinForms context menu from a data source, with one item per element created by an item
 * provider, and shows it at the mouse cursor. Rebuilding is lazy: while the menu is hidden,
 * changes to the data source, the provider or an observable source collection only mark it dirty,
 * and Show rebuilds it before opening. Closing the menu empties it, so each Show after a close
 * rebuilds from the current data.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
    public sealed class JumpList : DisposableUtil.ManagedStrictDisposable
    {
        private ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
        /// <summary>
        /// True when the items may be out of date and must be rebuilt before the next Show.
        /// </summary>
        private bool dirty;
        private IJumpListItemProvider itemProvider;
        private IEnumerable dataSource;

        public JumpList()
        {
            contextMenuStrip.Closed += contextMenuStrip_Closed;
        }
        public IJumpListItemProvider ItemProvider
        {
            set
            {
                itemProvider = value;
                Repopulate();
            }
        }
        public IEnumerable DataSource
        {
            set
            {
                // The old collection is detached, so its changes no longer rebuild this menu after
                // it is replaced.
                if (dataSource != null)
                {
                    INotifyCollectionChanged observableDataSource = dataSource as INotifyCollectionChanged;
                    if (observableDataSource != null)
                    {
                        observableDataSource.CollectionChanged -= observableDataSource_CollectionChanged;
                    }

                    Clear();
                }

                dataSource = value;

                if (dataSource != null)
                {
                    INotifyCollectionChanged observableDataSource = dataSource as INotifyCollectionChanged;
                    if (observableDataSource != null)
                    {
                        observableDataSource.CollectionChanged += observableDataSource_CollectionChanged;
                    }
                }

                Repopulate();
            }
        }

        public void Show()
        {
            if (dirty)
            {
                ForceRepopulate();
            }

            contextMenuStrip.Show(Cursor.Position);
        }

        /// <summary>
        /// The two setters run first because they call Repopulate, which reads contextMenuStrip,
        /// and that field is disposed and nulled only afterwards. Setting DataSource to null also
        /// detaches the collection-changed handler.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            DataSource = null;
            ItemProvider = null;

            DisposableUtil.DisposeAndNull(ref contextMenuStrip);
        }

        private void observableDataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Repopulate();
        }
        private void contextMenuStrip_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            Clear();
            dirty = true;
        }

        private void Clear()
        {
            contextMenuStrip.Items.Clear();
        }
        private void Repopulate()
        {
            // A hidden menu is only marked dirty, while an open menu shows changes at once.
            if (!contextMenuStrip.Visible)
            {
                dirty = true;
                return;
            }

            ForceRepopulate();
        }
        private void ForceRepopulate()
        {
            dirty = false;

            Clear();

            if (dataSource == null || itemProvider == null)
            {
                return;
            }

            foreach (object item in dataSource)
            {
                contextMenuStrip.Items.Add(itemProvider.CreateJumpListItem(item));
            }
        }
    }
}
