/*
 * Wraps one asset for the asset browser, giving it a WPF icon converted from its category's
 * drawing image. Conversions are shared across all instances through a static cache, and the
 * subtree queries are answered by the item itself.
 */
using System;
using System.Collections.Generic;

using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
    /// <summary>
    /// Represents a single Asset/Template. Can be an entity.
    /// </summary>
    public class AssetSingleViewModel : AssetAbstractViewModel
    {
        /// <summary>
        /// Shared by every instance and keyed by the category's Image object, so each distinct icon
        /// is converted once.
        /// </summary>
        private static readonly Dictionary<System.Drawing.Image, BitmapImage> iconCache = new Dictionary<System.Drawing.Image, BitmapImage>();

        public AssetSingleViewModel(Asset asset, AssetCollectionAbstractViewModel collectionVM) : base(asset, collectionVM)
        {                        
            // If the asset, its category or the icon is null, image is left as the base
            // constructor set it.
            if ( asset != null && asset.Category != null && asset.Category.Icon != null )
            {
                System.Drawing.Image icon = asset.Category.Icon;
                if ( !iconCache.ContainsKey(icon) )
                {
                    iconCache.Add(icon, RENNOTIX.Tools.WPF.UIUtility.ImageUtils.ToWpfImage(icon, 0));
                }
                this.image = iconCache[icon];
            }
        }

        /// <summary>
        /// An entity stands for itself.
        /// </summary>
        public override bool HasEntityInSubTree
        {
            get { return IsEntity; }
        }

        /// <summary>
        /// A template stands for itself.
        /// </summary>
        public override bool HasTemplateInSubTree
        {
            get { return IsTemplate; }
        }

        public override bool IsEntity
        {
            // When HasAsset is false the item counts as an entity; otherwise only an Entity-typed
            // asset does.
            get { return !HasAsset || asset.Type == Asset.AssetType.Entity; }
        }
    }
}
