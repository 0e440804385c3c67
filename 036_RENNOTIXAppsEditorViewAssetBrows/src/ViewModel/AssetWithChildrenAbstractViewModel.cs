/*
 * Base view model for asset-tree nodes that own children. It keeps a live-filtered, sorted list of
 * child view models, plus a placeholder child that makes a node look expandable before its
 * children load. It caches four flags (IsEmpty, IsEntity, HasEntityInSubTree,
 * HasTemplateInSubTree), each worked out from the loaded children and from the IDs of children not
 * yet loaded. Children are requested through collectionVM.LoadAssets and arrive through Add or
 * AddRange; OnChildrenChanged then drops the placeholder, may run a pending completion action and
 * recalculates the flags. A flag change travels up the tree through RecursivePropertiesChanged,
 * which each parent subscribes to when a child is added.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System;
using System.Windows.Data;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using System.Threading;
using System.ComponentModel;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
    internal abstract class AssetWithChildrenAbstractViewModel
        : AssetAbstractViewModel
    {
        /// <summary>
        /// These strings must match the public property names exactly, or bindings on those
        /// properties will not refresh.
        /// </summary>
        private const string IS_EMPYT_PROPERTY_NAME = "IsEmpty";
        private const string IS_ENTITY_PROPERTY_NAME = "IsEntity";
        private const string HAS_ENTITY_IN_SUBTREE_PROPERTY_NAME = "HasEntityInSubTree";
        private const string HAS_TEMPLATE_IN_SUBTREE_PROPERTY_NAME = "HasTemplateInSubTree";

        /// <summary>
        /// Raised only when at least one of the four cached flags actually changed; a parent
        /// subscribes in AddRange and unsubscribes in Remove.
        /// </summary>
        public delegate void RecursivePropertiesChangedHandler();
        public event RecursivePropertiesChangedHandler   RecursivePropertiesChanged;

        #region Fields
        /// <summary>
        /// Holds every child, including the placeholder. Children exposes the filtering wrapper and
        /// viewSource is built on it, so code that iterates viewSource sees only shown children,
        /// while code that uses this list sees all of them.
        /// </summary>
        protected readonly ObservableCollectionViewList<AssetAbstractViewModel> children;

        protected readonly LiveFilteringObservableCollectionWrapper<AssetAbstractViewModel> liveFilteringChildren;

        /// <summary>
        /// Set while Refresh recurses into children, so child notifications are ignored and each
        /// parent recalculates once, after its subtree is done.
        /// </summary>
        protected readonly ScopeFlag withinRefresh = new ScopeFlag();

        protected ICollectionView viewSource;
        
        private Visibility progressBarVisible = Visibility.Collapsed;

        private int progress;

        private int progressMaximum = 1;

        /// <summary>
        /// Non-null from the moment ExpandRecursive starts a load until OnChildrenChanged finds
        /// every child ID present. While it is set, ExpandRecursive also skips expanding
        /// immediately.
        /// </summary>
        private Action progressFinishedAction;

        private bool isEntity;

        /// <summary>
        /// These initial values are overwritten by the recalculations at the end of the
        /// constructor.
        /// </summary>
        private bool isEmpty = true;

        private bool hasEntityInSubTree = true;

        private bool hasTemplateInSubTree = true;

        #endregion
        #region Construction
        protected AssetWithChildrenAbstractViewModel(Asset asset, AssetCollectionAbstractViewModel collectionVM)
            : base(asset, collectionVM)
        {
            children = new ObservableCollectionViewList<AssetAbstractViewModel>();
            // The filter predicate and filter properties captured here are replaced later by
            // Refresh through ChangeFilter.
            liveFilteringChildren = new LiveFilteringObservableCollectionWrapper<AssetAbstractViewModel>(
                children,
                collectionVM.Filters.IsShown,
                collectionVM.Filters.GetViewModelFilterProperties());

            // A placeholder makes a node whose children are not loaded yet show as expandable;
            // AddPlaceholderChild also sets isEmpty to false.
            if (asset != null)
            if (asset.HasChildren)
                AddPlaceholderChild();

            // This is the default view over the filtered wrapper, so sorting is applied on top of
            // filtering.
            viewSource = CollectionViewSource.GetDefaultView(Children);
            UpdateSortDescriptions();

            // The constructor assigns the flag fields directly, so no change notifications or
            // RecursivePropertiesChanged events are raised here.
            RecalculateIsEmpty();
            RecalculateIsEntity();
            RecalculateHasEntityInSubTree();
            RecalculateHasTemplateInSubTree();
        }
        #endregion
        #region Properties
        public override bool HasEntityInSubTree
        {
            get { return hasEntityInSubTree;  }
        }
      
        public override bool HasTemplateInSubTree
        {
            get { return hasTemplateInSubTree; }
        }

        public LiveFilteringObservableCollectionWrapper<AssetAbstractViewModel> Children
        {
            get { return liveFilteringChildren; }
        }

        public override bool IsEntity
        {
            get { return isEntity; }
        }

        public bool IsEmpty
        {
            get { return isEmpty; }
        }

        public Visibility ProgressBarVisible
        {
            get { return progressBarVisible; }
            set
            {
                if (progressBarVisible != value)
                {
                    progressBarVisible = value;
                    RaisePropertyChanged("ProgressBarVisible");
                }
            }
        }

        public int Progress
        {
            get { return progress; }
            set
            {
                if (progress != value)
                {
                    progress = value;
                    RaisePropertyChanged("Progress");
                }
            }
        }

        public int ProgressMaximum
        {
            get { return progressMaximum; }
            set
            {
                if (progressMaximum != value)
                {
                    progressMaximum = value;
                    RaisePropertyChanged("ProgressMaximum");
                }
            }
        } 

        #endregion
        #region Exposed Methods
        public override bool SetAsset(Asset newAsset)
        {
            // IDs of loaded children, skipping empty IDs. Child IDs of the new asset that are not
            // in this set count as not yet loaded.
            IEnumerable<ResourceID> visibleChildren = children.Select(x => x.ID).Where(x => !x.IsEmpty);
            IEnumerable<ResourceID> invisibleChildren = newAsset.Children.Except(visibleChildren);

            bool wasEmpty = isEmpty;
            // A placeholder is added only when the new asset has children that are not loaded yet.
            if (newAsset.HasChildren)
            if (invisibleChildren.Any())
                AddPlaceholderChild();

            // Restored so RaiseRecursivePropertiesChanged compares against the value held before.
            isEmpty = wasEmpty;

            bool result = base.SetAsset(newAsset);            

            // An expanded node fetches its missing children at once, instead of waiting for the
            // next expansion.
            if (IsExpanded)
                LoadChildInformation();

            RaiseRecursivePropertiesChanged();

            return result;
        }

        public void Add(AssetAbstractViewModel viewModel)
        {
            AddRange(new[] { viewModel });
        }

        public void AddRange(IEnumerable<AssetAbstractViewModel> viewModels)
        {
            // Each child that has children of its own is subscribed before it is added. The flags
            // are then recalculated once for the whole batch rather than once per item.
            List<AssetAbstractViewModel> list = viewModels.ToList();
            foreach (AssetWithChildrenAbstractViewModel child in list.OfType<AssetWithChildrenAbstractViewModel>())
                child.RecursivePropertiesChanged += OnChildrenRecursivePropertiesChanged;

            children.AddRange(list);

            OnChildrenChanged();
        }

        public void Remove(AssetAbstractViewModel viewModel)
        {
            // Only nodes that own children raise RecursivePropertiesChanged, so only they need to
            // be unsubscribed.
            AssetWithChildrenAbstractViewModel vm = viewModel as AssetWithChildrenAbstractViewModel;
            if (vm != null)
                vm.RecursivePropertiesChanged -= OnChildrenRecursivePropertiesChanged;

            children.Remove(viewModel);

            OnChildrenChanged();
        }

        public void AddSortDescription(SortDescription newSortDescription)
        {
            viewSource.SortDescriptions.Add(newSortDescription);
        }

        public void RemoveSortDescription(SortDescription oldSortDescription)
        {
            viewSource.SortDescriptions.Remove(oldSortDescription);
        }

        public void ClearSortDescriptions()
        {
            viewSource.SortDescriptions.Clear();
        }

        public void CancelLoadingAssets()
        {
            collectionVM.CancelLoadingAssets(asset.ID);
        }

        public void Collapse()
        {
            // Collapses depth-first, but only through shown children; children hidden by the
            // filter keep their expanded state.
            foreach (AssetWithChildrenAbstractViewModel child in viewSource.OfType<AssetWithChildrenAbstractViewModel>())
                child.Collapse();

            IsExpanded = false;
        }

        /// <summary>
        /// pendingChildren is shared across the whole expansion and counts children still loading.
        /// For example, if the root misses 3 children the counter becomes 3. Once they load,
        /// ExpandChildren runs first; if a child then misses 2, the counter rises to 5. The root
        /// then subtracts its 3, leaving 2, and finish runs when the child's 2 arrive and the
        /// counter reaches 0. Expanding before subtracting keeps the counter from reaching zero too
        /// early.
        /// </summary>
        public void ExpandRecursive(CancellationToken token, ValueWrapper<int> pendingChildren, Action finish)
        {
            if (HasAsset)
            {
                IEnumerable<ResourceID> visibleChildren = children.Select(x => x.ID);

                List<ResourceID> allChildren = asset.Children;
                IEnumerable<ResourceID> invisibleChildren = allChildren.Except(visibleChildren);

                ResourceID[] invisibleChildArray = invisibleChildren as ResourceID[] ?? invisibleChildren.ToArray();
                if (invisibleChildArray.Any())
                {
                    // Watching AssetChanged lets a child whose asset is replaced trigger the same
                    // completeness check; the handlers are removed once every child is present.
                    foreach (AssetAbstractViewModel child in children)
                        child.AssetChanged += OnChildAssetChanged;

                    ProgressBarVisible = Visibility.Visible;
                    int numResources = invisibleChildArray.Count();
                    ProgressMaximum = numResources;

                    pendingChildren.Value += numResources;
                    progressFinishedAction = () =>
                                             {
                                                 ExpandChildren(token, pendingChildren, finish);

                                                 pendingChildren.Value -= numResources;
                                                 if (pendingChildren.Value == 0)
                                                     finish();
                                             };

                    // Progress<int> posts each report to the synchronization context captured when
                    // it was created, so SetProgress runs on the thread that created it.
                    IProgress<int>  progress = new Progress<int>(SetProgress);
                    collectionVM.LoadAssets(asset.ID, invisibleChildArray, progress, token);
                }
            }

            // The node expands at once only when no load is pending; otherwise
            // progressFinishedAction expands it after the children arrive.
            if (progressFinishedAction == null)
                ExpandChildren(token, pendingChildren, finish);
        }

        /// <summary>
        /// Uses the same missing-child detection as ExpandRecursive, but passes no cancellation
        /// token and registers no completion action. The placeholder is removed before the load
        /// starts.
        /// </summary>
        public void LoadChildInformation()
        {
            if (HasAsset)
            {
                IEnumerable<ResourceID> visibleChildren = children.Select(x => x.ID);

                List<ResourceID> allChildren = asset.Children;
                IEnumerable<ResourceID> invisibleChildren = allChildren.Except(visibleChildren);

                ResourceID[] invisibleChildArray = invisibleChildren as ResourceID[] ?? invisibleChildren.ToArray();
                if (invisibleChildArray.Any())
                {
                    if (children.Contains(EntityViewModel.PLACE_HOLDER_MODEL))
                        children.Remove(EntityViewModel.PLACE_HOLDER_MODEL); 

                    ProgressBarVisible = Visibility.Visible;
                    ProgressMaximum = invisibleChildArray.Count();
                    IProgress<int> progress = new Progress<int>(SetProgress);
                    collectionVM.LoadAssets(asset.ID, invisibleChildArray, progress);
                }
            }
        }

        public void Refresh()
        {
            // Children refresh first, with their notifications suppressed, so this node's flags
            // are recomputed bottom-up after the new filter has been applied.
            using (withinRefresh.Set())
            {
                foreach (AssetWithChildrenAbstractViewModel child in children.OfType<AssetWithChildrenAbstractViewModel>())
                    child.Refresh();
            }

            Children.ChangeFilter(collectionVM.Filters.IsShown, collectionVM.Filters.GetViewModelFilterProperties());
            RaiseRecursivePropertiesChanged();
        }
        #endregion

        #region Additional Properties
        /// <summary>
        /// Yields shown children in sorted, depth-first pre-order, and descends only into expanded
        /// nodes. It is lazy, so it reflects the tree's state as it is being enumerated.
        /// </summary>
        public IEnumerable<AssetAbstractViewModel> VisibleViewModels
        {
            get
            {
                foreach (AssetAbstractViewModel child in viewSource)
                {
                    yield return child;

                    if (child.IsExpanded)
                    {
                        AssetWithChildrenAbstractViewModel nestedChild = child as AssetWithChildrenAbstractViewModel;
                        if (nestedChild != null)
                            foreach (AssetAbstractViewModel nestedViewModel in nestedChild.VisibleViewModels)
                                yield return nestedViewModel;
                    }
                }
            }
        }
        #endregion
        #region Methods
        private void AddPlaceholderChild()
        {
            if (!children.Contains(EntityViewModel.PLACE_HOLDER_MODEL))
                children.Add(EntityViewModel.PLACE_HOLDER_MODEL);

            isEmpty = false;
        }

        /// <summary>
        /// True only if there is at least one shown, non-placeholder child and all of them are
        /// entities. Any not-yet-loaded child that passes the filter must also have entity type.
        /// For example, two loaded entity children plus one unloaded shown non-entity ID gives
        /// false.
        /// </summary>
        private void RecalculateIsEntity()
        {
            List<AssetAbstractViewModel> childViewModels = viewSource.OfType<AssetAbstractViewModel>().Except(EntityViewModel.PLACE_HOLDER_MODEL).ToList();
            isEntity = !childViewModels.IsEmpty() && childViewModels.All(x => x.IsEntity);

            if (isEntity && HasAsset)
            {
                IEnumerable<ResourceID> visibleChildren = children.Select(x => x.ID).Where(x => !x.IsEmpty);
                IEnumerable<ResourceID> invisibleChildren = asset.Children.Except(visibleChildren).Where(x => collectionVM.Filters.IsShown(x));

                isEntity = invisibleChildren.All(x => RENNOTIX.Apps.Editor.View.AssetBrowser.Business.Asset.TypeFromID(x,x.Extension) == RENNOTIX.Apps.Editor.View.AssetBrowser.Business.Asset.AssetType.Entity);
            }
        }

        /// <summary>
        /// Empty when every shown child-bearing node is empty and no single asset is shown. Any
        /// unloaded child ID, shown by the filter or not, makes the node non-empty.
        /// </summary>
        private void RecalculateIsEmpty()
        {
            isEmpty = viewSource.OfType<AssetWithChildrenAbstractViewModel>().All(x => x.IsEmpty) && viewSource.OfType<AssetSingleViewModel>().IsEmpty();

            if (isEmpty && HasAsset)
            {
                IEnumerable<ResourceID> visibleChildren = children.Select(x => x.ID).Where(x => !x.IsEmpty);
                List<ResourceID> invisibleFilteredChildren = asset.Children.Except(visibleChildren).ToList();

                if (invisibleFilteredChildren.Any())
                    isEmpty = false;
            }
        }

        /// <summary>
        /// True if any shown, non-placeholder child reports an entity in its subtree, or if any
        /// unloaded child ID that passes the filter has entity type.
        /// </summary>
        private void RecalculateHasEntityInSubTree()
        {
            hasEntityInSubTree = viewSource.OfType<AssetAbstractViewModel>().Except(EntityViewModel.PLACE_HOLDER_MODEL).Any(x => x.HasEntityInSubTree);

            if (!hasEntityInSubTree && HasAsset)
            {
                IEnumerable<ResourceID> visibleChildren = children.Select(x => x.ID).Where(x => !x.IsEmpty);
                IEnumerable<ResourceID> invisibleChildren = asset.Children.Except(visibleChildren).Where(x => collectionVM.Filters.IsShown(x));

                hasEntityInSubTree = invisibleChildren.Any(x => RENNOTIX.Apps.Editor.View.AssetBrowser.Business.Asset.TypeFromID(x,x.Extension) == RENNOTIX.Apps.Editor.View.AssetBrowser.Business.Asset.AssetType.Entity);
            }
        }

        private void RecalculateHasTemplateInSubTree()
        {
            hasTemplateInSubTree = viewSource.OfType<AssetAbstractViewModel>().Except(EntityViewModel.PLACE_HOLDER_MODEL).Any(x => x.HasTemplateInSubTree);

            if (!hasTemplateInSubTree && HasAsset)
            {
                IEnumerable<ResourceID> visibleChildren = children.Select(x => x.ID).Where(x => !x.IsEmpty);
                IEnumerable<ResourceID> invisibleChildren = asset.Children.Except(visibleChildren).Where(x => collectionVM.Filters.IsShown(x));

                // An unloaded child counts as a template when its extension is a template
                // extension or when it has no extension.
                hasTemplateInSubTree = invisibleChildren.Any(x => RENNOTIX.Apps.Editor.View.AssetBrowser.Business.Asset.IsTemplateExtension(x.Extension) || x.Extension.IsEmpty());
            }
        }

        /// <summary>
        /// Each old value is captured before its recalculation. Notifications fire only for flags
        /// that changed, and the event to the parent fires only if something changed, so
        /// propagation stops at the first unchanged ancestor.
        /// </summary>
        private void RaiseRecursivePropertiesChanged()
        {
            bool oldIsEmpty = IsEmpty;
            RecalculateIsEmpty();

            bool oldIsEntity = IsEntity;
            RecalculateIsEntity();

            bool oldHasEntityInSubTree = HasEntityInSubTree;
            RecalculateHasEntityInSubTree();

            bool oldHasTemplateInSubTree = HasTemplateInSubTree;
            RecalculateHasTemplateInSubTree();

            bool isEmptyChanged = oldIsEmpty != IsEmpty;
            if (isEmptyChanged)
                RaisePropertyChanged(IS_EMPYT_PROPERTY_NAME);

            bool isEntityChanged = oldIsEntity != IsEntity;
            if (isEntityChanged)
                RaisePropertyChanged(IS_ENTITY_PROPERTY_NAME);

            bool hasEntityInSubTreeChanged = oldHasEntityInSubTree != HasEntityInSubTree;
            if (hasEntityInSubTreeChanged)
                RaisePropertyChanged(HAS_ENTITY_IN_SUBTREE_PROPERTY_NAME);

            bool hasTemplateInSubTreeChanged = oldHasTemplateInSubTree != HasTemplateInSubTree;
            if (hasTemplateInSubTreeChanged)
                RaisePropertyChanged(HAS_TEMPLATE_IN_SUBTREE_PROPERTY_NAME);

            if (isEmptyChanged || isEntityChanged || hasEntityInSubTreeChanged || hasTemplateInSubTreeChanged)
            {
                RecursivePropertiesChangedHandler handler = RecursivePropertiesChanged;

                if (handler != null)
                    handler();
            }
        }

        private void OnChildrenRecursivePropertiesChanged()
        {
            // Child changes are ignored during Refresh, and also while the collection's filters
            // report IsEmpty.
            if (!withinRefresh.IsSet)
                if (!collectionVM.Filters.IsEmpty)
                    RaiseRecursivePropertiesChanged();
        }

        private void ExpandChildren(CancellationToken token, ValueWrapper<int> pendingChildren, Action finish)
        {
            // IsExpanded is set before recursing, and each child with children runs its own
            // ExpandRecursive against the same counter.
            this.IsExpanded = true;
            foreach (AssetWithChildrenAbstractViewModel child in viewSource.OfType<AssetWithChildrenAbstractViewModel>())
                child.ExpandRecursive(token, pendingChildren, finish);
        }

        private void SetProgress(int progress)
        {
            Progress = progress;

            // The bar is hidden only when the reported value exactly equals ProgressMaximum.
            if (progress == ProgressMaximum)
                ProgressBarVisible = Visibility.Collapsed;
        }

        private void UpdateSortDescriptions()
        {
            // Copies the collection-wide sort order, so every node sorts the same way it did when
            // it was created.
            viewSource.SortDescriptions.Clear();

            foreach (SortDescription sortDescription in collectionVM.SortDescriptions)
                viewSource.SortDescriptions.Add(sortDescription);
        }

        private void OnChildAssetChanged(AssetAbstractViewModel newasset)
        {
            OnChildrenChanged();
        }

        private void OnChildrenChanged()
        {
            // The placeholder is removed on the first real change, because at that point actual
            // children exist or have been requested.
            if (children.Contains(EntityViewModel.PLACE_HOLDER_MODEL))
                children.Remove(EntityViewModel.PLACE_HOLDER_MODEL);

            if (progressFinishedAction != null && HasAsset)
            {
                IEnumerable<ResourceID> visibleChildren = children.Select(x => x.ID);

                List<ResourceID> allChildren = asset.Children;
                IEnumerable<ResourceID> invisibleChildren = allChildren.Except(visibleChildren);
                // The pending completion runs only when every child ID of the asset has a matching
                // child view model.
                if (invisibleChildren.IsEmpty())
                {
                    foreach (AssetAbstractViewModel child in children)
                        child.AssetChanged -= OnChildAssetChanged;

                    progressFinishedAction();
                    progressFinishedAction = null;
                }
            }

            RaiseRecursivePropertiesChanged();
        }
        #endregion
    }
}
