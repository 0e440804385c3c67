/*
 * Wraps one node of a model tree for a tree view and builds child view models lazily through the
 * owning TreeViewModel. The children stay in step with the model's child collection, which must
 * raise change notifications. After any change, newly added children are selected and the path to
 * the root is expanded, and every selection change is reported to the owner. Cleanup unsubscribes
 * and cascades down through every child that was built.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace RENNOTIX.Windows.MVVM
{
    public class TreeItemViewModel<T> : ModelWrapperViewModel<T> where T : class, RENNOTIX.Animation.Model.IDetachable
    {
        public TreeItemViewModel(TreeViewModel<T> owner, T model, TreeItemViewModel<T> parent) : base(owner, model)
        {
            _parent = parent;
            // Cleanup looks the collection up again, so GetChildrenInternal has to return the same
            // instance for the handler to be removed.
            var notifyCollectionChanged = Owner.GetChildrenInternal(Model) as System.Collections.Specialized.INotifyCollectionChanged;
            if (notifyCollectionChanged != null)
                notifyCollectionChanged.CollectionChanged += OnModelChildrenCollectionChanged;
            else
                throw new NotImplementedException("Collection must support change notifications!");
        }

        public override void Cleanup()
        {
            base.Cleanup();
            var notifyCollectionChanged = Owner.GetChildrenInternal(Model) as System.Collections.Specialized.INotifyCollectionChanged;
            if (notifyCollectionChanged != null)
                notifyCollectionChanged.CollectionChanged -= OnModelChildrenCollectionChanged;

            // Cleanup all children
            if (_children != null)
            {
                foreach (var child in _children)
                    child.Cleanup();
            }
        }

        [System.ComponentModel.Browsable(false)]
        private TreeViewModel<T> Owner
        {
            get
            {
                return (TreeViewModel<T>)base.Owner;
            }
        }

        public TreeItemViewModel<T> Parent
        {
            get
            {
                return _parent;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _selected;
            }
            set
            {
                // The owner hears of a selection only when SetPropertyInternal reports that the
                // value changed.
                if (SetPropertyInternal(ref _selected, value, "IsSelected"))
                {
                    Owner.OnSelectedChanged(this);
                }
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _expanded;
            }
            set
            {
                SetPropertyInternal(ref _expanded, value, "IsExpanded");
            }
        }

        // Rename-specific in UI, not used by TreeView VM
        public bool IsRenaming
        {
            get
            {
                return _renaming;
            }
            set
            {
                SetPropertyInternal(ref _renaming, value, "IsRenaming");
            }
        }

        /// <summary>
        /// The first read builds view models for all current model children; before that, model
        /// changes build nothing.
        /// </summary>
        public ObservableCollection<TreeItemViewModel<T>> Children
        {
            get
            {
                EnsureChildren();
                return _children;
            }
        }

        private void OnModelChildrenCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A reset cleans up the built child view models and rebuilds the list from the model's
            // current children. A list that was never built is left for the first read.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset && _children != null)
            {
                foreach (var child in _children)
                    child.Cleanup();
                _children.Clear();
                var modelChildren = Owner.GetChildrenInternal(Model);
                if (modelChildren != null)
                {
                    foreach (var child in modelChildren)
                        AddChildVM(child);
                }
            }

            if (e.NewItems != null)
            {
                // Building the list now already includes the new items, because the model
                // collection raises its event after changing, so they are only looked up and
                // selected rather than added twice.
                if (_children == null)
                {
                    EnsureChildren();

                    // Try to select added children in newly created collection...
                    foreach (T itemModel in e.NewItems)
                    {
                        TreeItemViewModel<T> childVM = _children.FirstOrDefault(c => c.Model == itemModel);
                        if (childVM != null)
                            childVM.IsSelected = true;
                    }
                }
                else
                {
                    foreach (T itemModel in e.NewItems)
                    {
                        TreeItemViewModel<T> childVM = AddChildVM(itemModel);
                        childVM.IsSelected = true;
                    }
                }
            }

            // Removals matter only once the list exists. Each matching child view model is taken
            // out and cleaned up.
            if (e.OldItems != null && _children != null)
            {
                foreach (T itemModel in e.OldItems)
                {
                    TreeItemViewModel<T> childVM = _children.FirstOrDefault(i => i.Model == itemModel);
                    if (childVM != null)
                        RemoveChildVM(childVM);
                }
            }

            // Go up the stack and make sure everything is expanded
            TreeItemViewModel<T> p = this;
            // Every change, removals included, expands this node and all its ancestors. For an
            // item added under C, whose parent is B under root R, the nodes C, B and R all end up
            // expanded.
            while (p != null)
            {
                p.IsExpanded = true;
                p = p.Parent;
            }
        }

        private void EnsureChildren()
        {
            if (_children == null)
            {
                _children = new ObservableCollection<TreeItemViewModel<T>>();
                _childrenReadOnly = new ReadOnlyObservableCollection<TreeItemViewModel<T>>(_children);
                var modelChildren = Owner.GetChildrenInternal(Model);
                if (modelChildren != null)
                {
                    foreach (var child in modelChildren)
                        AddChildVM(child);
                }
            }
        }

        private TreeItemViewModel<T> AddChildVM(T model)
        {
            // The owner creates the child view model, so it decides the concrete type; this node
            // becomes the child's parent.
            TreeItemViewModel<T> itemVM = Owner.CreateVM(model, this);
            _children.Add(itemVM);
            return itemVM;
        }

        private void RemoveChildVM(TreeItemViewModel<T> vm)
        {
            _children.Remove(vm);
            vm.Cleanup();
        }

        private bool _selected;
        private bool _expanded;
        private bool _renaming;
        private TreeItemViewModel<T> _parent;
        private ObservableCollection<TreeItemViewModel<T>> _children;
        private ReadOnlyObservableCollection<TreeItemViewModel<T>> _childrenReadOnly;
    }
}
