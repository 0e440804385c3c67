/*
 * Presents the resource database as a navigable folder tree with a details list and a filtered
 * text search. A parent-to-children ID map (_childMap) is fetched asynchronously and trimmed. View
 * models are then created lazily through GetViewModel and cached per ID. Folder selection travels
 * from each ResourceViewModel's IsSelected change into OnResourcePropertyChanged, which updates
 * _selectedFolder and the details list. Searches run on a worker task that walks _childMap below
 * the selected folder, and their results are applied only if no newer search replaced them.
 * Database change notifications are queued on a dispatcher and patch both the map and the cached
 * view models.
 */
namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using MetaDB;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Resource;
    using RENNOTIX.Windows;
    using RENNOTIX.Windows.MVVM;

    /// <summary>
    /// MEF export under a string contract, so importers must ask for "ResourceBrowserViewModel" by
    /// name rather than by type.
    /// </summary>
    [Export("ResourceBrowserViewModel")]
    public class ResourceBrowserViewModel : BaseViewModel
    {
        /// <summary>
        /// Filled by MEF composition; used only to report resource changes that arrive before the
        /// child map has loaded.
        /// </summary>
        [Import]
        private LogService              _logService;

        /// <summary>
        /// Handle returned when OnResourceChange was registered with the resource database.
        /// </summary>
        int                             _monitorID;
        /// <summary>
        /// Cache of every view model created so far, keyed by ID; guarded by a lock in GetViewModel
        /// because the search worker thread also adds entries.
        /// </summary>
        Dictionary<ResourceID, ResourceViewModel> _viewModels;
        /// <summary>
        /// Parent ID to child IDs, covering folders and resources with sub-entries; IDs with no key
        /// are leaves. Null until LoadChildMap's await completes.
        /// </summary>
        Dictionary<ResourceID, List<ResourceID>> _childMap;
        /// <summary>
        /// Null until LoadChildMap finishes, and most public entry points treat null as "not loaded
        /// yet" and return early.
        /// </summary>
        ResourceViewModel               _root;
        /// <summary>
        /// Written by OnResourcePropertyChanged and DeleteRecursively rather than by the
        /// SelectedFolder setter.
        /// </summary>
        ResourceViewModel               _selectedFolder;
        ResourceViewModel               _selectedDetailItem;

        string                          _searchText;
        /// <summary>
        /// Raw matches of the last applied search, kept so the next result can be diffed to toggle
        /// IsSearchResult flags.
        /// </summary>
        List<ResourceViewModel>         _searchResult;
        /// <summary>
        /// Matches with subresources replaced by their parents; stays null until the first search
        /// result is applied.
        /// </summary>
        List<ResourceViewModel>         _filteredSearchResult;
        /// <summary>
        /// Non-null exactly while a search is running or being cancelled; IsSearchBusy reports
        /// this.
        /// </summary>
        Task                            _searchTask;
        /// <summary>
        /// Replaced by a new source for each search and set to null after cancellation or
        /// completion.
        /// </summary>
        CancellationTokenSource         _searchTaskTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Index into _filters; 0 is the "All types" entry whose extension list is null, so search
        /// code tests for 0 before reading Extensions.
        /// </summary>
        int                             _activeFilterIndex;
        List<ResourceFilterViewModel>   _filters;

        public ICommand                 ConvertTrailCommand { get; private set; }
        public ICommand                 SelectFolderCommand { get; private set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ResourceBrowserViewModel()
            : base()
        {
            _viewModels = new Dictionary<ResourceID, ResourceViewModel>();
            ConvertTrailCommand = new DelegateCommand(ExecuteConvertTrailCommand);
            SelectFolderCommand = new DelegateCommand(ExecuteSelectFolderCommand);

            _searchText     = "";            
            _searchResult   = new List<ResourceViewModel>();
                        
            _filters = new List<ResourceFilterViewModel>();
            // Must stay first: a null extension list means no filtering, and SearchRecursive
            // relies on index 0 holding it.
            _filters.Add(new ResourceFilterViewModel("All types", null));
            _filters.Add(new ResourceFilterViewModel("Animation", new List<string>() { "xmd", "animdb", "xmdtake" }));
            _filters.Add(new ResourceFilterViewModel("Bone Mask", new List<string>() { "bonemask" }));
            _filters.Add(new ResourceFilterViewModel("Geometry", new List<string>() { "wl2", "mi", "texture", "tex" }));
            _filters.Add(new ResourceFilterViewModel("Sound", new List<string>() { "wwiseevent", "wav" }));
            _filters.Add(new ResourceFilterViewModel("Templates", new List<string>() { "template" }));

            // Registered before the map is loaded; changes arriving earlier are logged and dropped
            // by OnResourceChangeInternal.
            _monitorID = Singleton<ResourceDatabase>.Instance.AddChangeMonitor(OnResourceChange);

            if (!DesignerProperties.GetIsInDesignMode(Application.Current.MainWindow))
            {
                // LoadChildMap is async void, so the constructor returns before the tree exists
                // and Root stays null until it completes.
                LoadChildMap();
            }

            RegisterMessageHandler("SetResourceBrowserPath", OnSetResourceBrowserPath);
        }

        public ResourceViewModel Root
        {
            get { return _root;  }
        }

        public List<ResourceViewModel> RootFolders
        {
            get
            {
                // Returns null rather than an empty list while the child map is still loading.
                if (_root == null)
                {
                    return null;
                }

                return _root.Folders;
            }
        }

        public ResourceViewModel SelectedFolder
        {
            get
            {
                return _selectedFolder;
            }

            set
            {
                // Does not assign _selectedFolder itself: flipping IsSelected raises
                // PropertyChanged, and OnResourcePropertyChanged then stores the folder and raises
                // SelectedFolder and DetailsList.
                if (_selectedFolder != value)
                {
                    if (_selectedFolder != null)
                    {
                        _selectedFolder.IsSelected = false;
                    }

                    if (value != null)
                    {
                        value.IsSelected = true;
                    }
                }
            }
        }

        public List<ResourceViewModel> DetailsList
        {
            get
            {
                // Search results take precedence over the selected folder's children whenever
                // search text is present.
                if (IsSearchActive)
                {
                    return _filteredSearchResult;
                }
                else if (_selectedFolder == null)
                {
                    return null;
                }
                else
                {
                    return _selectedFolder.Children;
                }
            }
        }

        public List<ResourceFilterViewModel> ResourceFilters
        {
            get { return _filters; }
        }

        public ResourceFilterViewModel ActiveFilter
        {
            get { return _filters[_activeFilterIndex]; }
        }

        public int ActiveFilterIndex
        {
            get { return _activeFilterIndex; }
            set 
            {
                // Changing the filter reruns the search; with no search words UpdateSearch only
                // raises IsSearchBusy.
                if (_activeFilterIndex != value)
                {
                    _activeFilterIndex = value;
                    RaisePropertyChanged("ActiveFilter");
                    RaisePropertyChanged("ActiveFilterIndex");
                    UpdateSearch();
                }
            }
        }

        public bool IsSearchActive
        {
            // Depends on the raw text, not on the split words, so text that yields no words still
            // counts as active.
            get { return !_searchText.IsEmpty(); }
        }

        public bool IsSearchBusy
        {
            get { return _searchTask != null; }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    // The details source only switches when the text goes between empty and
                    // non-empty, e.g. "" to "run" swaps folder children for search results, while
                    // "run" to "runs" does not.
                    bool visibilityChange = _searchText.IsEmpty() != value.IsEmpty();

                    _searchText = value;
                    RaisePropertyChanged("SearchText");
                    // UpdateSearch is async void; it cancels any running search synchronously and
                    // returns at its first await.
                    UpdateSearch();

                    if (visibilityChange)
                    {
                        RaisePropertyChanged("DetailsList");
                        RaisePropertyChanged("IsSearchActive");
                    }
                }
            }
        }

        public ResourceViewModel SelectedDetailItem
        {
            get { return _selectedDetailItem; }
            set
            {
                // Raises the notification even when the value is unchanged.
                _selectedDetailItem = value;
                RaisePropertyChanged("SelectedDetailItem");
            }
        }

        /// <summary>
        /// Changes this window to the path specified by the passed in data.
        /// </summary>
        public void OnSetResourceBrowserPath(string message, Object data)
        {
            if (_root == null)
            {
                return;
            }

            ResourceID id = data as ResourceID;

            if (id == null)
            {
                return;
            }

            // The ID's root resource is looked up first; the folder containing it becomes the
            // selection.
            ResourceID gameRoot = id.Root;
            ResourceViewModel gameVM = GetViewModel(gameRoot);

            if (gameVM == null)
            {
                return;
            }

            ResourceViewModel parent = gameVM.Parent;

            if (parent == null)
            {
                return;
            }

            SelectedFolder = parent;

            ResourceViewModel vm = GetViewModel(id);

            if (vm == null)
            {
                return;
            }

            // Expanded so the target, which sits below the root resource, can be shown.
            if (!gameVM.IsExpanded)
            {
                gameVM.IsExpanded = true;
            }

            // When the target is already flagged as selected, selection moves to the root resource
            // first, so the final assignments set vm from a different value rather than an
            // unchanged one.
            if (vm.IsDetailSelected)
            {
                gameVM.IsDetailSelected = true;
                SelectedDetailItem = gameVM;
            }

            vm.IsDetailSelected = true;
            SelectedDetailItem = vm;
        }

        internal List<ResourceViewModel> RequestChildren(ResourceID id)
        {
            // Returns an empty list when the map is not loaded or the ID has no entry, so leaves
            // and unloaded trees look alike to the caller.
            List<ResourceViewModel> children = new List<ResourceViewModel>();

            // If this item has children...
            List<ResourceID> childIDs;

            if (_childMap != null && _childMap.TryGetValue(id, out childIDs))
            {
                foreach (ResourceID childID in childIDs)
                {
                    // View models for children are created on first request and cached.
                    children.Add(GetViewModel(childID));
                }
            }

            return children;
        }

        void OnResourceChange(ResourceChange change, ResourceID id)
        {
            // Queues the update on the dispatcher of the thread that raised the notification;
            // nothing here runs the handler inline.
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)( () => { OnResourceChangeInternal(change, id); }));
        }

        /// <summary>
        /// Removes a resource id and all of its children from 'ResourceMap'.
        /// </summary>
        void DeleteRecursively(ResourceID id)
        {
            // Only IDs with a child-map entry are processed, and children go before their parent.
            if (_childMap.Keys.Contains(id))
            {
                List<ResourceID> children = _childMap[id];
                if (children != null)
                {
                    children.ForEach(DeleteRecursively);
                }

                _childMap.Remove(id);
                
                if (_viewModels.Keys.Contains(id))
                {
                    // Because children are removed first, selection climbs: deleting a/b while
                    // a/b/c is selected moves it to a/b, then to a.
                    if (_selectedFolder != null && _selectedFolder.ResourceID == id)
                    {
                        _selectedFolder = _selectedFolder.Parent;
                        RaisePropertyChanged("SelectedFolder");
                        RaisePropertyChanged("DetailsList");
                    }
                    
                    _viewModels.Remove(id);
                }
            }
        }

        void OnResourceChangeInternal(ResourceChange change, ResourceID id)
        {
            // Changes that arrive before LoadChildMap sets _root are dropped, not replayed.
            if (_root == null)
            {
                _logService.LogMessage("TODO: Resource update before child map is downloaded!");
                return;
            }

            if (change == ResourceChange.Removed)
            {
                // The search worker enumerates _childMap, so it is stopped before the map is
                // mutated.
                CancelSearch();

                DeleteRecursively(id);

                ResourceID parentResource = id.GetParentResourceID();
                if (_childMap.Keys.Contains(parentResource))
                {
                    List<ResourceID> children = _childMap[parentResource];
                    // The removed ID is also taken out of its parent's list, which has its own key
                    // and was not touched by DeleteRecursively.
                    children.Remove(id);

                    if (_viewModels.Keys.Contains(parentResource))
                    {
                        _viewModels[parentResource].UpdateChildren();
                    }
                }
            }
            else if (change == ResourceChange.Added && id.ProtocolName == "assembly")
            {
                CancelSearch();
                
                ResourceID added = id;
                ResourceID parentResource = id.GetParentResourceID();

                if (!_childMap.Keys.Contains(parentResource))
                {
                    // Creates missing ancestors up the chain. For example, adding a/b/c.xmd when
                    // only "a" is known maps a/b to c.xmd and a to a/b, and stops at "a". The loop
                    // ends at the first parent already in the map, which is then given the new
                    // chain.
                    while (!_childMap.Keys.Contains(parentResource))
                    {
                        List<ResourceID> children = new List<ResourceID>();
                        children.Add(added);

                        _childMap[parentResource] = children;

                        added = parentResource;
                        parentResource = added.GetParentResourceID();
                    }

                    // After the loop, parentResource is the first known ancestor and added is the
                    // topmost newly created directory.
                    _childMap[parentResource].Add(added);
                    GetViewModel(parentResource).UpdateChildren();
                }
                else
                {
                    _childMap[parentResource].Add(added);
                    GetViewModel(parentResource).UpdateChildren();
                }


                // Compares against the known ancestor found above, so a selected folder is
                // refreshed only when the new chain hangs directly under it.
                if (_selectedFolder != null && _selectedFolder.ResourceID == parentResource)
                {
                     RaisePropertyChanged("SelectedFolder");
                     RaisePropertyChanged("DetailsList");
                }
            }

            // Runs for every change kind, including ones neither branch handled.
            if (IsSearchActive)
            {
                UpdateSearch();
            }
        }

        async void LoadChildMap()
        {
            // Treat the root level as a special folder, since it doesn't exist in the database.
            // Parent=null, ResourceID="assembly:"
            ResourceID root = new ResourceID("assembly:");

            // includedTypes limits which resource types the fetched map contains; the continuation
            // below runs after the await.
            _childMap = await DisposableSingleton<MetaData2>.Instance.GetChildMapAsync(root, includedTypes);

            ResourceViewModel gameRootVM = new ResourceViewModel(this, root, null, true, "Assembly");
            gameRootVM.PropertyChanged += OnResourcePropertyChanged;
            _viewModels[root] = gameRootVM;

            // Strip out the "" entry in the childMap, because it's a non-game reference that confuses the database.
            ResourceID badRoot = new ResourceID("Assembly:/");

            // The fetched map must contain the badRoot key, since the indexer throws
            // KeyNotFoundException otherwise; its children are moved under the "assembly:" root.
            _childMap.Remove(new ResourceID(""));
            List<ResourceID> rootChildren = _childMap[badRoot];
            _childMap.Remove(badRoot);
            _childMap[root] = rootChildren;

            StripEmptyDirectories(gameRootVM.ResourceID);

            // Set only after the map is fully patched and stripped, so code that checks _root for
            // null never sees a half-built map.
            _root = gameRootVM;

            RaisePropertyChanged("Root");
            RaisePropertyChanged("RootFolders");
        }

        void StripEmptyDirectories(ResourceID parent)
        {
            List<ResourceID> children;
            if (_childMap.TryGetValue(parent, out children))
            {
                // Recursively bottom-up the hierarchy, delete empty directories.
                List<ResourceID> emptydirs = new List<ResourceID>();

                foreach (var child in children)
                {
                    // An empty extension marks a directory; resources are never stripped.
                    if (child.Extension=="") // Directory
                    {
                        // Recursing first lets emptiness propagate: in a/b/ where b has no
                        // entries, b is removed from a's list, a's list becomes empty, and a is
                        // removed from its parent.
                        StripEmptyDirectories(child);

                        List<ResourceID> grandChildren;
                        if (_childMap.TryGetValue(child, out grandChildren))
                        {
                            if (grandChildren.Count == 0)
                            {
                                emptydirs.Add(child);
                            }
                        }
                        else
                        {
                            // A directory with no map key has no children at all, so it counts as
                            // empty too.
                            emptydirs.Add(child);
                        }
                    }
                }

                // Remove empties from collection
                foreach (var child in emptydirs)
                {
                    // Removal happens after the loop because removing from children while
                    // iterating it would throw InvalidOperationException.
                    _childMap.Remove(child);
                    children.Remove(child);
                }
            }
        }

        /// <summary>
        /// Cancels the current search task if one exists.
        /// </summary>
        bool CancelSearch()
        {
            if (_searchTask != null)
            {
                // This will cause the search thread to stop; then wait for the thread to exit.
                // We have to wait because if we start a new thread while the old one hasn't exited yet,
                // it will be using the old denotation of the shared cancellation token.
                _searchTaskTokenSource.Cancel();
                try
                {
                    _searchTask.Wait();
                }
                // Waiting on a cancelled task throws an AggregateException
                catch (AggregateException) { }

                // UpdateSearch creates a fresh token source before the next search; the cancelled
                // one is not reused.
                _searchTaskTokenSource = null;
                _searchTask = null;

                return true;
            }

            return false;
        }

        async void UpdateSearch()
        {
            // If the search is active already, we can cancel it.
            CancelSearch();

            List<string> searchWords = new List<string>();
            // Text is split on spaces and each piece trimmed, e.g. "walk run" gives two words, and
            // every word must match.
            foreach (string s in _searchText.Split(' '))
            {
                string trimmed = s.Trim();
                if (!trimmed.IsEmpty())
                {
                    searchWords.Add(trimmed);
                }
            }

            // Without a loaded tree or any words, no search runs and the previous result lists are
            // left as they were.
            if (_root != null && searchWords.Count != 0)
            {
                _searchTaskTokenSource = new CancellationTokenSource();

                List<ResourceViewModel> result = new List<ResourceViewModel>();                
                // The lambda reads _selectedFolder and the _searchTaskTokenSource field when the
                // worker runs, not when it is built, which is why CancelSearch waits for the old
                // task to exit.
                Action recursivePredicate = () => SearchRecursive(_selectedFolder != null ? _selectedFolder.ResourceID : _root.ResourceID, searchWords, result, _searchTaskTokenSource.Token);
                _searchTask = Task.Run(recursivePredicate, _searchTaskTokenSource.Token);
                RaisePropertyChanged("IsSearchBusy");

                // If another UpdateSearch started meanwhile, CancelSearch has replaced or cleared
                // _searchTask, so this stale continuation skips applying its results.
                Task localTask = _searchTask;
                try
                {
                    await _searchTask;
                }
                catch (TaskCanceledException)
                {
                    // It's okay to ignore this.  The user cancelled the search, so we're not going to bother
                    // with displaying the result as we would if the search were genuinely completed.
                }

                // This is to ensure that this task is still valid and we're not deeper in the search event chain.
                if (localTask == _searchTask)
                {
                    ApplySearchResult(result);
                    _searchTaskTokenSource = null;
                    _searchTask = null;
                    RaisePropertyChanged("IsSearchBusy");
                }
            }
            else
            {
                RaisePropertyChanged("IsSearchBusy");
            }
        }

        /// <summary>
        /// Sets up notifications for resources in the given result that were not in the last search result.
        /// </summary>
        void ApplySearchResult(List<ResourceViewModel> result)
        {
            // Diff by reference, e.g. old {A,B} and new {B,C} flags C, clears A and leaves B
            // untouched.
            foreach (ResourceViewModel newVM in result.Except(_searchResult))
            {
                newVM.IsSearchResult = true;
            }

            // Remove search match status for all old results that are no longer valid.
            foreach (ResourceViewModel oldVM in _searchResult.Except(result))
            {
                oldVM.IsSearchResult = false;
            }

            _searchResult = result;

            // Compute resultsets for details panel by removing subresources which
            // hurts the user experience for the details panel.
            List<ResourceViewModel> filteredSet = new List<ResourceViewModel>();

            // Tracks entries already added, so several subresources of one parent P yield P once
            // in the details list.
            HashSet<ResourceViewModel> dedupParents = new HashSet<ResourceViewModel>();
            foreach (var vm in _searchResult)
            {
                if (vm.IsSubResource == false)
                {
                    filteredSet.Add(vm);
                    dedupParents.Add(vm);
                }
                else 
                {
                    // If subresource, add parent instead, and if we don't have it already,
                    // so that we can dedup resources with the same parent.
                    if (!dedupParents.Contains(vm.Parent))
                    {
                        filteredSet.Add(vm.Parent);
                        dedupParents.Add(vm.Parent);
                    }
                }
            }
            
            _filteredSearchResult = filteredSet;

            // Let the details panel know a new result is available.
            RaisePropertyChanged("DetailsList");
        }

        /// <summary>
        /// Searches for match to searchWords below the given resource id in the ResourceMap.
        /// </summary>
        void SearchRecursive(ResourceID id, List<string> searchWords, List<ResourceViewModel> result, CancellationToken token)
        {
            // Cancellation is checked only on entry to each call, so an in-progress child loop
            // finishes its current call.
            if(token.IsCancellationRequested)
            {
                return;
            }

            // Search id for match with searchWords
            if (_childMap.Keys.Contains(id))
            {
                // IDs with map entries are matched by their children's CharacteristicName, and
                // every child is then recursed into.
                foreach (ResourceID child in _childMap[id])
                {
                    if (ContainsWord(child.CharacteristicName, searchWords))
                    {
                        // Runs on a worker thread; GetViewModel locks _viewModels, which the UI
                        // thread also uses.
                        ResourceViewModel vm = GetViewModel(child);

                        // Do not add directories to the search results. We just need them for navigation.
                        if (vm.IsFolder == false)
                        {
                            // Extensions are stored lowercase, so the ID's extension is lowercased
                            // before lookup; index 0 skips the check.
                            if (_activeFilterIndex == 0 || _filters[_activeFilterIndex].Extensions.Contains(child.Extension.ToLower()))
                            {
                                result.Add(GetViewModel(child));
                            }
                        }
                    }

                    SearchRecursive(child, searchWords, result, token);
                }
            }
            else 
            {
                // IDs without map entries are matched on RootParameters instead, after the filter
                // check.
                if (_activeFilterIndex != 0 && !_filters[_activeFilterIndex].Extensions.Contains(id.Extension.ToLower()))
                {
                    return;
                }

                if (!id.RootParameters.IsEmpty() && ContainsWord(id.RootParameters, searchWords))
                {
                    result.Add(GetViewModel(id));
                }
            }
        }

        bool ContainsWord(string s, List<string> words)
        {
            // Every word must be found, case-insensitively; an empty word list matches anything.
            foreach (string w in words)
            {
                // indexOf considers string.Empty a result, so we don't need to worry about it here.
                if (s.IndexOf(w, StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        ResourceViewModel GetViewModel(ResourceID id)
        {
            // Monitor locks are reentrant, so the recursive call for the parent below can take the
            // same lock again.
            lock (_viewModels)
            {
                ResourceViewModel vm;
                if (_viewModels.TryGetValue(id, out vm))
                {
                    return vm;
                }

                // Creation walks up through parents until a cached one is found; the "assembly:"
                // root is cached by LoadChildMap.
                ResourceID parentResource = id.GetParentResourceID();
                ResourceViewModel parent = GetViewModel(parentResource);

                string path = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(id);
                // Folder status comes from whether the mapped path exists as a directory on disk,
                // not from the child map.
                bool isFolder = System.IO.Directory.Exists(path);

                vm = new ResourceViewModel(this, id, parent, isFolder);
                // Every view model is subscribed so folder selection changes reach
                // OnResourcePropertyChanged.
                vm.PropertyChanged += OnResourcePropertyChanged;
                _viewModels[id] = vm;
                return vm;
            }
        }

        void OnResourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ResourceViewModel vm = (ResourceViewModel)sender;

            // Only IsSelected on folders matters; non-folder selection is tracked through
            // SelectedDetailItem.
            if (e.PropertyName == "IsSelected" && vm.IsFolder)
            {
                if (vm.IsSelected)
                {
                    _selectedFolder = vm;

                    if (IsSearchActive)
                    {
                        // Selecting another folder while searching reruns the search scoped to
                        // that folder.
                        UpdateSearch();
                    }
                }
                else if (_selectedFolder == vm)
                {
                    _selectedFolder = null;
                }

                RaisePropertyChanged("SelectedFolder");
                RaisePropertyChanged("DetailsList");
            }
        }

        /// <summary>
        /// The parameter is an object array: element 0 holds the view model and element 1 receives
        /// the path from the root down to it, e.g. root, a, b for b.
        /// </summary>
        void ExecuteConvertTrailCommand(Object parameter)
        {
            Object[] data = parameter as Object[];
            ResourceViewModel vm = data[0] as ResourceViewModel;
            List<ResourceViewModel> path = new List<ResourceViewModel>();
            path.Add(vm);

            while (vm.Parent != null)
            {
                vm = vm.Parent;
                path.Insert(0, vm);
            }

            data[1] = path;
        }

        /// <summary>
        /// Static, so it is initialized before any instance constructor runs and LoadChildMap can
        /// pass it to GetChildMapAsync.
        /// </summary>
        static List<string> includedTypes = new List<string>{ "directory",    "wl2", "texture", "moduleinfo", "weightedprim", "linkedprim", "hairprim", "rtp", 
                                                               "triggerswitch", "sdefs", "wwiseevent", "wwisestategroup", "wwiseswitchgroup", "textlist", 
                                                               "localized-textlist", "entitytemplate", "class", "prim", "mi", "cwf", "aln", "xmd", "xmdtake", 
                                                               "chartype", "aibt", "uic", "uih", "json", "tex", "hikc", "entity", "entitytemplate", "include", "template",
                                                               "navp", "crmd", "airg", "png", "swf", "enumtype", "aset", "brick", "xml", "bonemask"};

        void ExecuteSelectFolderCommand(Object parameter)
        {
            ResourceViewModel vm = parameter as ResourceViewModel;

            if (vm == null)
            {
                return;
            }

            // Folders become the selection, "xmd", "xmdtake" and "aset" resources are opened via
            // an "OpenDocument" message, and any other type is ignored.
            if (vm.IsFolder)
            {
                SelectedFolder = vm;
            }
            else if (vm.ResourceID.Extension.Equals("xmd", StringComparison.InvariantCultureIgnoreCase) ||
                     vm.ResourceID.Extension.Equals("xmdtake", StringComparison.InvariantCultureIgnoreCase) ||
                     vm.ResourceID.Extension.Equals("aset", StringComparison.InvariantCultureIgnoreCase))
            {
                SendMessage("OpenDocument", vm.ResourceID);
            }
        }
    }
}
