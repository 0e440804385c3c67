/*
 * Exposes an Asset to WPF bindings and returns neutral fallbacks whenever no asset is attached. It
 * also tracks per-item UI state (selected, expanded, hovered) and raises a change notification
 * only when a value actually changes. SetAsset replaces the wrapped asset with one of the same
 * path, refreshes all bindings and then fires AssetChanged. That event ignores a handler that is
 * already subscribed.
 */
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using static RENNOTIX.Apps.Editor.View.AssetBrowser.Business.Asset;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
    public abstract class AssetAbstractViewModel : ViewModelBase<AssetAbstractViewModel>
    {
        public delegate void AssetChangedHandler(AssetAbstractViewModel newAsset);
        /// <summary>
        /// Backing delegate for the AssetChanged event, whose custom add accessor keeps handlers
        /// unique.
        /// </summary>
        private AssetChangedHandler assetChanged = null;

        protected Asset asset;
        protected BitmapImage image;
        protected AssetCollectionAbstractViewModel collectionVM;

        private bool isSelected = false;
        private bool isExpanded = false;
        private bool isHovered = false;

        /// <summary>
        /// These three flags are left to subclasses, which decide how to look at the subtree or the
        /// entity.
        /// </summary>
        public abstract bool HasEntityInSubTree { get; }
        public abstract bool HasTemplateInSubTree { get; }
        public abstract bool IsEntity { get; }

        protected AssetAbstractViewModel(Asset asset, AssetCollectionAbstractViewModel collectionVM)
        {
            this.asset = asset;
            this.collectionVM = collectionVM;
        }

        public virtual bool SetAsset(Asset newAsset)
        {
            // The paths are compared case-insensitively, so "Foo/Bar" and "foo/bar" match. With no
            // current asset FullPath is "", so only a new asset with an empty path passes.
            G2Debug.Assert(FullPath.ToLowerInvariant().Equals(newAsset.FullPath.ToLowerInvariant()), $"Trying to replace an asset with a different one");
            this.asset = newAsset;
            // An empty property name is the INotifyPropertyChanged convention for all properties
            // having changed, so every asset-derived binding refreshes.
            RaisePropertyChanged(string.Empty);
            // Notify the managing collections of this change.
            this.RaiseAssetChanged();
            // The base version always reports success.
            return true;
        }

        public Asset Asset
        {
            get
            {
                return this.asset;
            }
        }

        public Dictionary<string, string> Properties
        {
            get
            {
                // Returns null here, while the string properties fall back to "", so callers must
                // check for null.
                if (!HasAsset) { return null; }
                return this.asset.Properties;
            }
        }

        public virtual string DisplayName
        {
            get
            {
                if (!HasAsset) { return ""; }
                return this.asset.Name;
            }
        }

        public virtual string FullPath
        {
            get
            {
                if (!HasAsset) { return ""; }
                return this.asset.FullPath;
            }
        }

        public virtual string ParentPath
        {
            get
            {
                if (!HasAsset) { return ""; }
                return this.asset.LogicalPath;
            }
        }


        public virtual string ParentName
        {
            get
            {
                if (!HasAsset) { return ""; }
                return this.asset.ParentName;
            }
        }

        public string DetailString
        {
            get
            {
                if (!HasAsset) { return ""; }
                return this.asset.DetailString;
            }
        }

        public ResourceID ID
        {
            get
            {
                // Without an asset, a default-constructed ResourceID is returned.
                if (!HasAsset) { return new ResourceID(); }
                return this.asset.ID;
            }
        }

        public Asset.AssetType Type
        {
            get
            {
                if (HasAsset)
                {
                    return this.asset.Type;
                }
                else
                {
                    // A view model with no asset is reported as a directory.
                    return Asset.AssetType.Directory;
                }
            }
        }


        public bool HasAsset
        {
            get
            {
                return this.asset != null;
            }
        }

        public bool IsTemplate
        {
            get
            {
                return HasAsset && this.asset.IsTemplate;
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // Skips notifying when the value is unchanged, so repeated sets from bindings
                // raise no extra events.
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;
                    RaisePropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public bool IsHovered
        {
            get
            {
                return isHovered;
            }
            set
            {
                if (this.isHovered != value)
                {
                    this.isHovered = value;
                    RaisePropertyChanged("IsHovered");
                }
            }
        }

        private void RaiseAssetChanged()
        {
            this.assetChanged?.Invoke(this);
        }

        public event AssetChangedHandler AssetChanged
        {
            add
            {
                // Adding the same handler twice registers it only once, because delegate equality
                // compares target and method. Removing a handler that was never added changes
                // nothing.
                if (this.assetChanged == null || !this.assetChanged.GetInvocationList().Contains(value))
                {
                    this.assetChanged += value;
                }
            }
            remove
            {
                this.assetChanged -= value;
            }
        }

        /// <summary>
        /// Returns the image field, which subclasses can set or override.
        /// </summary>
        public virtual BitmapImage Icon => this.image;
    }
}
