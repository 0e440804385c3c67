using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

using RENNOTIX.Animation.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Windows.Undo;

namespace RENNOTIX.Windows.MVVM
{
    /// <summary>
    /// A tree view model implemented as a root item.
    /// </summary>
    /// <typeparam name="T"> The type of model that this tree contains. </typeparam>
    public class TreeViewModel<T> : BaseViewModel
        where T : class, IDetachable
    {
        private T _root;
        private List<TreeItemViewModel<T>> _rootItems;

        private PropertyInfo _namePropInfo;
        private PropertyInfo _childrenPropInfo;
        private PropertyInfo _parentPropInfo;

        private T _selectedItem;
        private string _renameValue;
        private TreeItemViewModel<T> _renamingItem;

        /// <summary>
        /// Creates a new instance of the <see cref="TreeViewModel{T}"/> class.
        /// </summary>
        /// <param name="owner"> The owner of this view model. </param>
        /// <param name="root"> The root item of this tree. </param>
        public TreeViewModel(BaseViewModel owner, T root)
            : base(owner, null)
        {
            _root = root;
            // The property lookups happen once, by name, and use the virtual name properties.
            // Overrides therefore run before the derived constructor body, so they must not depend
            // on derived fields. A property name that T lacks yields null here.
            _namePropInfo = typeof(T).GetProperty(NamePropertyName);
            _childrenPropInfo = typeof(T).GetProperty(ChildrenPropertyName);
            _parentPropInfo = typeof(T).GetProperty(ParentPropertyName);
            _rootItems = new List<TreeItemViewModel<T>>();
            // The tree always has exactly one root item, wrapping the model passed in.
            _rootItems.Add(CreateVM(root, null));
            // The root starts selected. RemoveSelected stays disabled for it, because the root can
            // never be removed.
            _rootItems[0].IsSelected = true;

            InsertChildCommand = new DelegateCommand(InsertChild, CanInsertChild);
            InsertParentCommand = new DelegateCommand(InsertParent, CanInsertParent);
            RemoveSelectedCommand = new DelegateCommand(RemoveSelected, CanRemoveSelected);
            StartRenameCommand = new DelegateCommand(StartRename, CanStartRename);
            // Commit and cancel have no CanExecute. Both handlers do nothing when no rename is in
            // progress.
            CommitRenameCommand = new DelegateCommand(CommitRename, null);
            CancelRenameCommand = new DelegateCommand(CancelRename, null);
        }

        /// <summary>
        /// Gets which item is currently selected.
        /// </summary>
        public T SelectedItem
        {
            get { return _selectedItem; }
        }

        /// <summary>
        /// Gets the root items of this tree.
        /// </summary>
        public IReadOnlyList<TreeItemViewModel<T>> RootItems
        {
            get { return _rootItems; }
        }

        /// <summary>
        /// Gets and sets the value used when renaming.
        /// </summary>
        public string RenameValue
        {
            get { return _renameValue; }
            set { SetPropertyInternal(ref _renameValue, value); }
        }

        /// <summary>
        /// Command for inserting a child item at a tree node.
        /// </summary>
        public ICommand InsertChildCommand { get; private set; }

        /// <summary>
        /// Command for inserting an item in between a parent and a child.
        /// </summary>
        public ICommand InsertParentCommand { get; private set; }

        /// <summary>
        /// Command for removing the current item.
        /// </summary>
        public ICommand RemoveSelectedCommand { get; private set; }

        /// <summary>
        /// Command for starting renaming an item.
        /// </summary>
        public ICommand StartRenameCommand { get; private set; }

        /// <summary>
        /// Command for cancelling a rename operation.
        /// </summary>
        public ICommand CancelRenameCommand { get; private set; }

        /// <summary>
        /// Command for committing an ongoing rename operation.
        /// </summary>
        public ICommand CommitRenameCommand { get; private set; }

        /// <summary>
        /// Gets whether or not the tree support inserting new items to it.
        /// </summary>
        protected virtual bool SupportsInsert
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether or not the tree support removing items to it.
        /// </summary>
        protected virtual bool SupportsRemove
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether or not the tree support renaming items to it.
        /// </summary>
        protected virtual bool SupportsRename
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the Name property name of this tree's model type.
        /// </summary>
        protected virtual string NamePropertyName
        {
            get { return "Name"; }
        }

        /// <summary>
        /// Gets the Children property name of this tree's model type.
        /// </summary>
        protected virtual string ChildrenPropertyName
        {
            get { return "Children"; }
        }

        /// <summary>
        /// Gets the Parent property name of this tree's model type.
        /// </summary>
        protected virtual string ParentPropertyName
        {
            get { return "Parent"; }
        }

        /// <summary>
        /// Creates new model items of this type.
        /// </summary>
        /// <param name="parent"> The parent of this new model item. </param>
        /// <returns> A new item of this type. </returns>
        protected virtual T CreateItem(T parent)
        {
            // The base returns null. A subclass that keeps SupportsInsert true is expected to
            // override this.
            return default(T);
        }

        /// <summary>
        /// Constructs a view-model for the specified tree item.
        /// </summary>
        /// <param name="model"> The model to create the view model for. </param>
        /// <param name="parent"> The parent of the created view model, null for root items. </param>
        /// <returns> A new view model. </returns>
        internal virtual TreeItemViewModel<T> CreateVM(T model, TreeItemViewModel<T> parent)
        {
            return new TreeItemViewModel<T>(this, model, parent);
        }

        /// <summary>
        /// Gets the collection of children from the specified item.
        /// </summary>
        /// <param name="item"> The model item to get the collection from. </param>
        /// <returns> An IEnumerable or null if one could not be found. </returns>
        internal IEnumerable<T> GetChildrenInternal(T item)
        {
            if (_childrenPropInfo != null)
                return _childrenPropInfo.GetValue(item) as IEnumerable<T>;

            return null;
        }

        /// <summary>
        /// Event handler called when an tree item has been selected.
        /// </summary>
        /// <param name="vm"> The view model that an event was received for. </param>
        internal void OnSelectedChanged(TreeItemViewModel<T> vm)
        {
            // Only selection updates SelectedItem. Deselecting an item leaves the previous model
            // as SelectedItem.
            if (vm.IsSelected)
            {
                _selectedItem = vm.Model;
                RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Returns whether or not parameter passed into InsertParent is valid.
        /// </summary>
        /// <param name="parameter"> The parameter to test. </param>
        /// <returns> Whether or not operation can execute or not. </returns>
        private bool CanInsertParent(object parameter)
        {
            TreeItemViewModel<T> vm = parameter as TreeItemViewModel<T>;
            // An item whose Parent is null, such as the root, cannot get a new parent inserted
            // above it.
            return SupportsInsert
                && vm != null
                && _parentPropInfo != null
                && _parentPropInfo.GetValue(vm.Model) != null;
        }

        /// <summary>
        /// Command handler for inserting a new item in the middle of an existing tree item and its child.
        /// </summary>
        /// <param name="parameter"> The tree item to insert a parent item above. </param>
        private void InsertParent(object parameter)
        {
            // Commands can be executed without consulting CanExecute, so the precondition is
            // checked again and throws here.
            if (!CanInsertParent(parameter))
                throw new ArgumentException("Invalid parameter for InsertParent");

            // The transaction groups the creation of the new item and the reparenting into one
            // undo step.
            UndoTransaction transaction = new UndoTransaction("Insert parent");
            UndoContext.BeginTransaction(transaction);

            // Capture and validate parameters.
            TreeItemViewModel<T> vm = parameter as TreeItemViewModel<T>;
            // The old parent is captured before any change, because both the new item's creation
            // and the undo operation need it.
            T child = vm.Model;
            T oldParent = _parentPropInfo.GetValue(child) as T;

            // Create parent.
            T parent = CreateItem(oldParent);

            // Add undo operation for parent creation.
            UndoContext.AddOperation(new AddDetachableUndoOperation(parent, OnUndoRedo));

            // Remove child relation between child and old parent.
            child.Detach(null);

            // Add new parent relation between child and parent.
            _parentPropInfo.SetValue(child, parent);
            // The child is detached while Parent still points at the old parent, and attached only
            // after Parent points at the new item. Keep this order.
            child.Attach();

            // Add undo operation to change the parent.
            UndoContext.AddOperation(new ChangeDetachableParentUndoOperation<T>(
                oldParent, parent, child, _parentPropInfo, OnUndoRedo));

            UndoContext.EndTransaction(transaction);
        }

        /// <summary>
        /// Returns whether or not parameter passed into InsertChild is valid.
        /// </summary>
        /// <param name="parameter"> The parameter to test. </param>
        /// <returns> Whether or not operation can execute or not. </returns>
        private bool CanInsertChild(object parameter)
        {
            // Any tree item qualifies here, including the root.
            return SupportsInsert && parameter as TreeItemViewModel<T> != null;
        }
        
        /// <summary>
        /// Command handler for inserting an item into a tree.
        /// </summary>
        /// <param name="parameter"> The variation to insert the child into. </param>
        private void InsertChild(object parameter)
        {
            if (!CanInsertChild(parameter))
                throw new ArgumentException("Invalid parameter for InsertChild");
            
            T item = (parameter as TreeItemViewModel<T>).Model;
            // CreateItem already adds the item to its parent. The undo operation only records that
            // addition.
            UndoContext.AddOperation(new AddDetachableUndoOperation(CreateItem(item), OnUndoRedo));
        }

        /// <summary>
        /// Returns whether or not the current variation can be removed.
        /// </summary>
        /// <returns> Whether or not the selected variation can be removed. </returns>
        private bool CanRemoveSelected(object parameter)
        {
            // The root item can never be removed.
            return SupportsRemove
                && SelectedItem != null
                && SelectedItem != _root;
        }

        /// <summary>
        /// Command handler for removing the current variation.
        /// </summary>
        private void RemoveSelected(object parameter)
        {
            if (!CanRemoveSelected(parameter))
                throw new InvalidOperationException("Cannot remove selected item!");

            T item = SelectedItem;
            // Detach fills this list with the items it removes. The undo operation receives the
            // list so it can restore them.
            List<IDetachable> removedItems = new List<IDetachable>();
            item.Detach(removedItems);

            // Update undo manager.
            UndoContext.AddOperation(new RemoveDetachableUndoOperation(item, removedItems, OnUndoRedo));
        }

        /// <summary>
        /// Returns whether or not the current item can be renamed.
        /// </summary>
        /// <param name="parameter"> The item to start renaming. </param>
        /// <returns> Whether an item can be renamed or not. </returns>
        private bool CanStartRename(object parameter)
        {
            TreeItemViewModel<T> vm = parameter as TreeItemViewModel<T>;

            // Only one rename can be in progress at a time.
            return SupportsRename
                && _renamingItem == null
                && vm != null;
        }
        
        /// <summary>
        /// Command handler for renaming an item.
        /// </summary>
        /// <param name="parameter"> The item to start renaming, must be of type TreeItemViewModel{T}. </param>
        private void StartRename(object parameter)
        {
            if (!CanStartRename(parameter))
                throw new InvalidOperationException("Cannot rename item");

            TreeItemViewModel<T> vm = parameter as TreeItemViewModel<T>;

            // The edit box is seeded with the current name. A name that is not a string gives
            // null.
            RenameValue = _namePropInfo.GetValue(vm.Model) as string;
            vm.IsRenaming = true;
            _renamingItem = vm;
        }

        /// <summary>
        /// Command handler for committing the current name edit on an item.
        /// </summary>
        private void CommitRename(object parameter)
        {
            if (_renamingItem != null)
            {
                TreeItemViewModel<T> vm = _renamingItem;
                // The rename is cleared before the setter runs, so a rejected name still ends
                // rename mode.
                _renamingItem = null;

                string oldName = _namePropInfo.GetValue(vm.Model) as string;
                // An unchanged name records no undo operation.
                if (oldName != RenameValue)
                {
                    try
                    {
                        // The setter runs before the undo operation is recorded, so a setter that
                        // throws leaves no undo entry. PropertyInfo.SetValue wraps the setter's
                        // exception in a TargetInvocationException, which is why the
                        // InnerException message is shown.
                        _namePropInfo.SetValue(vm.Model, RenameValue);
                        UndoContext.AddOperation(new ChangePropertyUndoOperation(
                            vm.Model, NamePropertyName, oldName, RenameValue, OnUndoRedo));
                    }
                    catch (Exception ex)
                    {
                        // Show the reason for the failed rename in an error dialog.
                        Singleton<ViewModelService>.Instance.InteractionService.ShowErrorDialog(
                            ex.InnerException.Message, null);
                    }
                }

                // This runs after both a successful and a failed rename.
                vm.IsRenaming = false;
            }
        }

        /// <summary>
        /// Command handler for cancelling an ongoing rename operation.
        /// </summary>
        private void CancelRename(object parameter)
        {
            if (_renamingItem != null)
            {
                _renamingItem.IsRenaming = false;
                _renamingItem = null;
            }
        }

        /// <summary>
        /// Event handler invoked when an undo or redo operation occurs.
        /// </summary>
        /// <param name="operation"> The operation that was processed. </param>
        /// <param name="action"> What kind of operation (undo or redo) was performed. </param>
        protected virtual void OnUndoRedo(UndoOperationBase operation, UndoRedoAction action)
        {
            // Subclasses should override this.
        }
    }
}
