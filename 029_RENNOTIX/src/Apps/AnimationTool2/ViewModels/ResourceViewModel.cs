/*
 * Represents one node of a lazily loaded resource tree for the resource browser. Each node holds a
 * ResourceID, its parent and the owning browser. Its Children and Folders lists are fetched from
 * the owner's RequestChildren on first read, sorted folders-first and then by name, and cached
 * until UpdateChildren clears them. Selection, expansion and search-hit flags raise change
 * notifications. While the owner's search is active, a collapsed node reports itself as expanded
 * if any of its children is a search hit, and checking this loads those children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Windows.MVVM;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    public class ResourceViewModel : BaseViewModel
    {
        private bool _selected;
        private bool _detailSelected;
        private bool _expanded;
        private bool _searchResult;

        private ResourceID _id;
        private bool _isFolder;
        private ResourceViewModel _parent;
        private ResourceBrowserViewModel _owner;
        /// <summary>
        /// When non-null, replaces the id's DisplayName in Name, which also sets the node's sort
        /// position among its siblings.
        /// </summary>
        private string _displayNameOverride;

        /// <summary>
        /// _folders is the folder-only subset of _children and is rebuilt together with it; both
        /// stay null until EnsureChildren runs.
        /// </summary>
        private List<ResourceViewModel> _folders;
        private List<ResourceViewModel> _children;


        public ResourceViewModel(ResourceBrowserViewModel owner, ResourceID id, ResourceViewModel parent, bool isFolder, string displayNameOverride = null)
            : base(owner)
        {
            _owner = owner;
            _id = id;
            _isFolder = isFolder;
            _parent = parent;
            _displayNameOverride = displayNameOverride;
        }

        public bool IsSelected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected != value)
                {
                    // Selecting a folder expands every ancestor so the folder can be seen in the
                    // tree. The folder itself is not expanded, and deselecting or selecting a
                    // non-folder leaves expansion untouched.
                    if (value == true && _isFolder)
                    {
                        ResourceViewModel folder = this.Parent;
                        while (folder != null)
                        {
                            folder.IsExpanded = true;
                            folder = folder.Parent;
                        }
                    }
                    _selected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        public bool IsDetailSelected
        {
            get { return _detailSelected; }
            set { SetPropertyInternal(ref _detailSelected, value, "IsDetailSelected"); }
        }

        public bool IsExpanded
        {
            get
            {
                // A stored true always wins. Otherwise an active search expands the node only
                // while some child is a search result, so reading this during a search loads the
                // children through Children.
                if (!_expanded)
                {
                    if (_owner.IsSearchActive)
                    {
                        return this.Children.FirstOrDefault(c => c.IsSearchResult == true) != null;
                    }
                    return false;
                }
                return true;
            }
            set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }

        public bool IsSearchResult
        {
            get
            {
                return _searchResult;
            }
            set
            {
                if (_searchResult != value)
                {
                    _searchResult = value;
                    RaisePropertyChanged("IsSearchResult");
                    // IsExpanded also depends on search state, so bindings are told to read it
                    // again.
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }

        public bool IsFolder
        {
            get { return _isFolder; }
        }

        public bool IsContainer
        {
            get
            {
                // Only a non-folder with children counts, such as a resource that holds
                // sub-resources; reading this forces the children to load.
                return this.Children.Count > 0 && !_isFolder;
            }
        }

        public bool IsSubResource
        {
            get
            {
                // True when the id carries root parameters.
                return !EnumerableUtil.IsEmpty(_id.RootParameters);
            }
        }

        public ResourceID ResourceID
        {
            get { return _id; }
        }

        public ResourceViewModel Parent
        {
            get { return _parent; }
        }

        public string Name
        {
            get
            {
                if (_displayNameOverride == null)
                {
                    return _id.DisplayName;
                }
                else
                {
                    return _displayNameOverride;
                }
            }
        }

        public List<ResourceViewModel> Folders
        {
            get
            {
                EnsureChildren();
                return _folders;
            }
        }

        public List<ResourceViewModel> Children
        {
            get
            {
                EnsureChildren();
                return _children;
            }
        }

        /// <summary>
        /// Reports whether the children are cached without starting a load, unlike reading
        /// Children.
        /// </summary>
        internal bool IsChildrenLoaded()
        {
            return _children != null;
        }

        internal void UpdateChildren()
        {
            // Drops the cache so the next read of Folders or Children asks the owner again; a node
            // that was never loaded has nothing to drop and raises no notifications.
            if (_children != null)
            {
                _children = null;
                RaisePropertyChanged("Folders");
                RaisePropertyChanged("Children");
            }
        }

        private void EnsureChildren()
        {
            if (_children == null)
            {
                // The owner's list is sorted in place and then copied, so later changes to
                // _children leave the returned list alone.
                List<ResourceViewModel> children = _owner.RequestChildren(_id);

                // Folders sort before non-folders, then by Name using string.CompareTo; for
                // example, file "b", folder "z" and folder "a" come out as a, z, b.
                children.Sort((ResourceViewModel a, ResourceViewModel b) =>
                {
                    if (a.IsFolder != b.IsFolder)
                        return a.IsFolder ? -1 : 1;

                    return a.Name.CompareTo(b.Name);
                });

                _children = new List<ResourceViewModel>();
                _children.AddRange(children);

                // Folders keeps the same sorted order and the same node instances as Children.
                _folders = new List<ResourceViewModel>();
                foreach (ResourceViewModel child in _children)
                {
                    if (child.IsFolder)
                        _folders.Add(child);
                }
            }
        }
    }
}
