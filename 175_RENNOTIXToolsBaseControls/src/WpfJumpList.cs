/*
 * Shows a WPF ContextMenu filled with one item per data source element, each created by the
 * provider. While the menu is closed, changes to the provider, the data source or an observable
 * source collection only mark it dirty. Show rebuilds the menu when it is dirty and then opens it
 * with the current placement settings. Closing empties the menu, so every Show after a close
 * rebuilds from the data.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RENNOTIX.ToolsBase.Controls
{
    public sealed class WpfJumpList
    {
        private IWpfJumpListItemProvider _itemProvider;
        private IEnumerable              _dataSource;

        private bool _isDirty;

        private readonly ContextMenu _contextMenu = new ContextMenu();

        public WpfJumpList()
        {
            // The menu opens at the mouse pointer unless Placement is changed before Show.
            Placement = PlacementMode.MousePoint;
            _contextMenu.Closed += OnContextMenuClosed;
        }

        public PlacementMode Placement
        {
            get;
            set;
        }

        public UIElement PlacementTarget
        {
            get;
            set;
        }

        public IWpfJumpListItemProvider Provider
        {
            get
            {
                return _itemProvider;
            }
            set
            {
                _itemProvider = value;
                Repopulate();
            }
        }
        public IEnumerable DataSource
        {
            get
            {
                return _dataSource;
            }
            set
            {
                // Detaching the old collection stops its changes from rebuilding this menu.
                // Setting null detaches it without attaching another collection.
                if (_dataSource != null)
                {
                    INotifyCollectionChanged observableDataSource = _dataSource as INotifyCollectionChanged;
                    if (observableDataSource != null)
                    {
                        observableDataSource.CollectionChanged -= OnDataSourceCollectionChanged;
                    }

                    Clear();
                }

                _dataSource = value;

                if (_dataSource != null)
                {
                    INotifyCollectionChanged observableDataSource = _dataSource as INotifyCollectionChanged;
                    if (observableDataSource != null)
                    {
                        observableDataSource.CollectionChanged += OnDataSourceCollectionChanged;
                    }
                }

                Repopulate();
            }
        }

        public void Show()
        {
            if (_isDirty)
            {
                ForceRepopulate();
            }

            // The placement settings are copied on every Show, so changes made between shows take
            // effect at the next opening.
            _contextMenu.PlacementTarget = PlacementTarget;
            _contextMenu.Placement = Placement;
            _contextMenu.IsOpen = true;
        }

        private void OnContextMenuClosed(object sender, RoutedEventArgs e)
        {
            Clear();
            _isDirty = true;
        }
        private void OnDataSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Repopulate();
        }

        private void Clear()
        {
            _contextMenu.Items.Clear();
        }
        private void Repopulate()
        {
            // While the menu is closed only the flag is set, and Show does the rebuild. While it
            // is open, changes appear at once.
            if (!_contextMenu.IsOpen)
            {
                _isDirty = true;
                return;
            }

            ForceRepopulate();
        }
        private void ForceRepopulate()
        {
            _isDirty = false;

            Clear();

            // If either the data source or the provider is missing, the menu stays empty.
            if (_dataSource == null || _itemProvider == null)
            {
                return;
            }

            foreach (object item in _dataSource)
            {
                _contextMenu.Items.Add(_itemProvider.CreateJumpListItem(item));
            }
        }
    }
}
