namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
    using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;

    /// <summary>
    /// A folder of the asset tree.
    /// </summary>
    internal class FolderViewModel : AssetWithChildrenAbstractViewModel
    {
        public FolderViewModel(Asset asset, AssetCollectionAbstractViewModel collectionVM) : 
            base(asset, collectionVM)
        {
        }
    }
}
