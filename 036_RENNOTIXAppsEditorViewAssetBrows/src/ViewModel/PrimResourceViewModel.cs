using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
    /// <summary>
    /// View model for a prim (mesh) resource asset.
    /// </summary>
    public class PrimResourceViewModel : ResourceViewModel
    {
        public PrimResourceViewModel(Asset asset, AssetCollectionAbstractViewModel collectionVM) :
            base(asset, collectionVM)
        {
        }
    }
}
