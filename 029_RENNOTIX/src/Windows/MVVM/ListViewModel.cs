using RENNOTIX.Animation.Model;
using RENNOTIX.Windows.Data;
using RENNOTIX.Windows.Undo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Data;
using System.Windows.Input;


namespace RENNOTIX.Windows.MVVM
{
    /// <summary>
    /// Base class for list view models. View models defined this way can be added to . View models for items in the list will also be added
    /// in order to track item states. Extending view models with custom properties can be done by derivering list view model for the item.
    /// 
    /// Contents of item view models derived from <see cref="ListItemViewModel<T>"/> will be iterated and their state will be stored.
    /// Data view for list will be implemented
    /// as <see cref="System.Windows.Data.CollectionViewSource"/>. View models are accessible as <see cref="ItemsView"/> for each items. Actual model object is
    /// kept. This can be accessed from view models using the <see cref="ListItemViewModel<T>.Model"/>. Name of property containing data should be used for filtering,
    /// sorting and grouping.
    /// 
    /// For example you could have a level viewmodel called "LevelEventsViewModel : ListViewModel<Event>". In this "Event" does not support any modifications, just
    /// iteration. Event list is supposed to be relatively small (maximum is defined by cursor range) so entire list content can be projected at the same time. Item view model
    /// "EventViewModel : ListItemViewModel<IList<Event>, Event>" is in charge of providing some properties to track item states. It does not understand any modifications, they
    /// are delegated to parent view model! UI would then bind to a viewmodel that has ItemsView property "IViewModel<LevelEventsModel>", which in turn has a list of item view models
    /// which again provide Model objects to retrieve the Event objects.
    /// </summary>
    /// <typeparam name="T">Model type.</typeparam>
    public class ListViewModel<T> : BaseViewModel where T : class, IDetachable
    {
        /// <summary>
        /// Sorting, grouping and filtering act on this view over the item view models, not on the
        /// model list itself.
        /// </summary>
        private CollectionViewSource     _viewSource;    //View source of all items.
        private ObservableCollection<ListItemViewModel<T>>  _items;     //List of view models for items.

        private string                  _filter = "";           //Filter string.
        private PropertyInfo            _filterPropertyInfo;    //Reflection data of property which is used for filtering.

        /// <summary>
        /// Holds models, not view models; it is kept in step by the IsSelected notifications of the
        /// item view models.
        /// </summary>
        private ObservableCollection<T> _selectedItems;     //All the selected items.
        private ReadOnlyObservableCollection<T>  _selectedItemsReadOnly;

        private string                  _selectionDescription = "";     //Description of selection state. String for ui.
        private int                     _maxSelectionDescriptionLength = 40;



        /// <summary>
        /// Initializes a new instance of the <see cref="RENNOTIX.Windows.MVVM.ListViewModel`1"/> class.
        /// </summary>
        /// <param name="owner">Owner.</param>
        /// <param name="list">List.</param>
        public ListViewModel(IViewModel owner, IEnumerable<T> list) : base(owner, null)
        {
            _selectedItems = new ObservableCollection<T>();
            _selectedItemsReadOnly = new ReadOnlyObservableCollection<T>(_selectedItems); 

            AddItemCommand             = new DelegateCommand(AddItem, CanAddItem);
            RemoveSelectedItemsCommand = new DelegateCommand(RemoveSelectedItems, CanRemoveSelectedItems);

            //Construct item viewmodels
            _items = new ObservableCollection<ListItemViewModel<T>>();
            // Item view models are created in the order of the model list; sorting happens only in
            // the view.
            foreach (T item in list)
            {
                AddItemVM(item);
            }

            //Track model changes.
            INotifyCollectionChanged changeTracker = list as INotifyCollectionChanged;
            // The list view model has no other way to follow adds and removes made by undo or by
            // other code, so a list without change notifications is rejected.
            if (changeTracker != null)
                changeTracker.CollectionChanged += OnModelCollectionChanged;
            else
                throw new NotImplementedException("Collection must support change notifications!");


            _viewSource = new AutoRefreshCollectionViewSource();
            _viewSource.Source = _items;
            _viewSource.Filter += OnFilter;   //Apply filter.

            //Apply sorting.
            if (SortPropertyName != null)
                _viewSource.SortDescriptions.Add(new SortDescription(SortPropertyName, ListSortDirection.Ascending));

            //Apply grouping.
            if (GroupPropertyName != null)
                _viewSource.GroupDescriptions.Add(new PropertyGroupDescription(GroupPropertyName));

            //Use reflection to access property used for filtering.
            if (FilterPropertyName != null)
                _filterPropertyInfo = typeof(T).GetProperty(FilterPropertyName);
        }

        /// <summary>
        /// Gets the data view for the items.
        /// </summary>
        /// <value>The items view.</value>
        public ICollectionView ItemsView
        {
            get { return _viewSource.View; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="RENNOTIX.Windows.MVVM.ListViewModel`1"/> is filter active.
        /// </summary>
        /// <value><c>true</c> if is filter active; otherwise, <c>false</c>.</value>
        public bool IsFilterActive
        {
            // An empty filter string or a missing filter property both mean every item is shown.
            get { return ((_filterPropertyInfo != null) && (_filter != "")); }
        }

        /// <summary>
        /// Gets or sets the filter string. Filtering is applied to property specified by <see cref="FilterPropertyName"/>.
        /// </summary>
        /// <value>The filter.</value>
        public string Filter
        {
            get { return _filter; }
            set
            {
                if (_filter != value)
                {
                    this.SetPropertyInternal(ref _filter, value, "Filter");
                    RaisePropertyChanged("IsFilterActive");

                    // The view can be null before anything has bound to it; refreshing re-runs the
                    // filter for all items.
                    if (_viewSource.View != null)
                        _viewSource.View.Refresh();
                }
            }
        }

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public ReadOnlyObservableCollection<T> SelectedItems
        {
            get { return _selectedItemsReadOnly; }
        }

        /// <summary>
        /// Gets the maximum length of the selection description.
        /// </summary>
        /// <value>The maximum length of the selection description.</value>
        public int MaxSelectionDescriptionLength
        {
            get { return _maxSelectionDescriptionLength; }
        }

        /// <summary>
        /// Gets a short description of selection state. String is constructed from selected items and should be usable from views.
        /// </summary>
        /// <value>The selection description.</value>
        public string SelectionDescription
        {
            get { return _selectionDescription; }
        }


        /// <summary>
        /// Add-command for adding entries of <see cref="T">. Default implementation uses <see cref="CreateItem"/> and adds item to model.
        /// Derived list view models should implement own add handlers if <see cref="CreateItem"/> is not applicable.
        /// </summary>
        /// <value>The add item command.</value>
        public ICommand AddItemCommand { get; private set; }

        /// <summary>
        /// Remove-command for selected <see cref="T"/>. Default implementation removes all selected items and detaches them from
        /// model. Override to implement custom behavior.
        /// </summary>
        /// <value>The remove item command.</value>
        public ICommand RemoveSelectedItemsCommand { get; private set; }

        /// <summary>
        /// Define if add operation is supported.
        /// </summary>
        /// <value><c>true</c> if supports add; otherwise, <c>false</c>.</value>
        protected virtual bool SupportsAdd
        {
            get { return true; }
        }

        /// <summary>
        /// Define if remove is supported.
        /// </summary>
        /// <value><c>true</c> if supports remove; otherwise, <c>false</c>.</value>
        protected virtual bool SupportsRemove
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the name of the filter property. This is the public .NET fieldname of <see cref="T"/> that will be
        /// used for filtering.
        /// </summary>
        /// <value>The name of the filter property.</value>
        protected virtual string FilterPropertyName
        {
            get { return "Name"; }
        }

        /// <summary>
        /// Gets the name of the sort property. This is the public .NET fieldname of <see cref="T"/> that will be
        /// used for sorting.
        /// </summary>
        /// <value>The name of the sort property.</value>
        protected virtual string SortPropertyName
        {
            get { return "Name"; }
        }

        /// <summary>
        /// Gets the name of the group property. This is the public .NET fieldname of <see cref="T"/> that will be
        /// used for grouping.
        /// </summary>
        /// <value>The name of the group property.</value>
        protected virtual string GroupPropertyName
        {
            get { return null; }
        }


        /// <summary>
        /// Create an item to be added to the list. This occurs when <see cref="AddItemCommand"/> is executed. Typically this adds an item
        /// to the owner model as well. Override to handle.
        /// </summary>
        /// <returns>The item.</returns>
        /// <exception cref="System.NotImplementedException"></exception>
        protected virtual T CreateItem()
        {
            throw new NotImplementedException("CreateItem must be implemented if add is supported!");
        }

        /// <summary>
        /// Creates the mv for the model. Override if custom item viewmodel implementations are needed (ie. viewmodel per item type).
        /// </summary>
        /// <param name="model">Model.</param>
        internal virtual ListItemViewModel<T> CreateVM(T model)
        {
            return new ListItemViewModel<T>(this, model);
        }


        private bool CanAddItem(object parameter)
        {
            return SupportsAdd;
        }

        /// <summary>
        /// The created item is expected to be in the model already; the view model for it arrives
        /// through the collection change notification, not here.
        /// </summary>
        private void AddItem(object parameter)
        {
            //Create instace of model.
            T item = CreateItem();
            if (item == null)
                throw new InvalidOperationException("Item cannot be null");

            //Undo.
            UndoContext.AddOperation(new AddDetachableUndoOperation(item, null));

            //Select only the added item
            SetSelected(item);
        }

        private bool CanRemoveSelectedItems(object parameter)
        {
            return SupportsRemove && _selectedItems.Count > 0;
        }

        /// <summary>
        /// Detaching removes items from the model, which deselects them through the collection
        /// notifications and changes the selected list while it is read, hence the copy.
        /// </summary>
        private void RemoveSelectedItems(object parameter)
        {
            //Copy entries so we dont have to worry about selection change...
            List<T> items = new List<T>(_selectedItems);

            // Collects every object detached along with the items so undo can reattach all of
            // them.
            List<IDetachable> detachedObjects = new List<IDetachable>();

            //Remove.
            foreach (T item in items)
                item.Detach(detachedObjects);

            //Undo.
            UndoContext.AddOperation(new RemoveDetachableUndoOperation(items, detachedObjects, null));
        }

        private void OnModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //Rebuild all view models when the model collection is reset.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (ListItemViewModel<T> itemVM in _items.ToList())
                {
                    itemVM.IsSelected = false;
                    RemoveItemVM(itemVM);
                }

                foreach (T item in (IEnumerable)sender)
                    AddItemVM(item);

                return;
            }
            //Create view model for added model.
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                    AddItemVM(item);
            }

            //Remove view models for removed items.
            if (e.OldItems != null)
            {
                // Removed items are deselected before their view models are dropped, so the
                // selected list never keeps a model that is gone.
                foreach (T item in e.OldItems)
                {
                    T itemModel = (T)item;

                    //Find vm for item.
                    ListItemViewModel<T> itemVM = _items.FirstOrDefault(i => i.Model == itemModel);
                    if (itemVM != null)
                    {
                        //Deselect
                        itemVM.IsSelected = false;

                        //Remove vm
                        RemoveItemVM(itemVM);
                    }
                }
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Catch selection info and modify selected items.
            if (e.PropertyName == "IsSelected")
            {
                ListItemViewModel<T> itemVM = (ListItemViewModel<T>)sender;

                //Modify selected items.
                if (itemVM.IsSelected)
                    _selectedItems.Add(itemVM.Model);
                else
                    _selectedItems.Remove(itemVM.Model);

                //Update selection description.
                UpdateSelectionDescription();
            }
        }

        /// <summary>
        /// Items are accepted by default, so a missing or non-string property value never hides an
        /// item.
        /// </summary>
        private void OnFilter(object sender, FilterEventArgs e)
        {
            e.Accepted = true;

            if (!IsFilterActive)
                return;

            //Check if property value contains the filter value.
            ListItemViewModel<T> item = (ListItemViewModel<T>)e.Item;
            string nameVal = _filterPropertyInfo.GetValue(item.Model) as string;
            if (nameVal != null)
                e.Accepted = (nameVal.IndexOf(_filter, StringComparison.InvariantCultureIgnoreCase) != -1);

            //Object is filtered away, make sure it is not selected.
            if (!e.Accepted)
                item.IsSelected = false;
        }

        private ListItemViewModel<T> AddItemVM(T model)
        {
            ListItemViewModel<T> itemVM = CreateVM(model);
            itemVM.PropertyChanged += OnItemPropertyChanged;
            _items.Add(itemVM);

            return itemVM;
        }

        /// <summary>
        /// Unsubscribing before cleanup stops a late IsSelected change from editing the selected
        /// list after removal.
        /// </summary>
        private void RemoveItemVM(ListItemViewModel<T> item)
        {
            item.PropertyChanged -= OnItemPropertyChanged;
            item.Cleanup();

            _items.Remove(item);
        }

        /// <summary>
        /// Leaves exactly the given item selected, clearing all other selections in one pass.
        /// </summary>
        private void SetSelected(T item)
        {
            foreach (var i in _items)
            {
                if (i.Model != item && i.IsSelected)
                    i.IsSelected = false;
                else if (i.Model == item)
                    i.IsSelected = true;
            }
        }

        private void UpdateSelectionDescription()
        {
            //Contruct name string...
            if (_selectedItems.Count > 0)
            {
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < _selectedItems.Count; ++i)
                {
                    T item = _selectedItems[i];

                    string itemName = item.ToString();
                    // The limit applies to the text built so far; for example with a limit of 40,
                    // a 35-character text followed by a 10-character name ends in " ..." instead,
                    // so the result can run a few characters past the limit.
                    if (sb.Length + itemName.Length > MaxSelectionDescriptionLength)
                    {
                        sb.Append(" ...");
                        break;
                    }
                    else
                        sb.Append(itemName);

                    // A separator follows every name that is not the last, even when the next name
                    // is then cut to " ...".
                    if (i < _selectedItems.Count - 1)
                        sb.Append(", ");
                }

                _selectionDescription = sb.ToString();
            }
            else
                _selectionDescription = "";

            RaisePropertyChanged("SelectionDescription");
        }
    }
}
