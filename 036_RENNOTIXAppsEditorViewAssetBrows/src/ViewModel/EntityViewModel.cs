/*
 * A view model for entity assets that only forwards construction to AssetSingleViewModel and
 * exposes one shared placeholder instance for when no entity is selected.
 */
using System.ComponentModel;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;


namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
    internal class EntityViewModel : AssetSingleViewModel
    {
        #region Members

        /// <summary>
        /// Placeholder model when none is selected.
        /// </summary>
        public static readonly EntityViewModel PLACE_HOLDER_MODEL = new EntityViewModel(null, null);

        #endregion              // Members


        #region Construction

        /// <summary>
        /// The static placeholder is built through this constructor with null for both the asset
        /// and the collection view model.
        /// </summary>
        public EntityViewModel(Asset asset, AssetCollectionAbstractViewModel collectionVM) : 
            base(asset, collectionVM) 
        {
        }

        #endregion              // Construction
    }
}
