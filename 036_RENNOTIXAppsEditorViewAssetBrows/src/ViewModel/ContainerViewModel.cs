/*
 * A view model for container assets that adds no members of its own and takes all its behaviour
 * from AssetWithChildrenAbstractViewModel.
 */
namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
    using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;

    internal class ContainerViewModel : AssetWithChildrenAbstractViewModel
    {
        /// <summary>
        /// Passes both arguments unchanged to the base constructor.
        /// </summary>
        public ContainerViewModel(Asset asset, AssetCollectionAbstractViewModel collectionVM) : 
            base(asset, collectionVM)
        {
        }
    }
}
