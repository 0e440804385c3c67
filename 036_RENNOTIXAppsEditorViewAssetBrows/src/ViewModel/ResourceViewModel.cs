using System.Collections.Generic;
using System.Windows.Media.Imaging;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
    /// <summary>
    /// View model for a resource asset; shows its preview image where one can be loaded.
    /// </summary>
    public class ResourceViewModel : AssetSingleViewModel
    {
        private BitmapImage previewImage;

        public ResourceViewModel(Asset asset, AssetCollectionAbstractViewModel collectionVM) :
            base(asset, collectionVM)
        {
        }

        /// <summary>
        /// The asset's preview data: the properties read for it.
        /// </summary>
        protected Dictionary<string, string> PreviewInfo => Properties;

        public override BitmapImage Icon =>
            previewImage ?? (previewImage = collectionVM?.PreviewImageManager?.GetPreviewImage(this)) ?? base.Icon;

        internal void OnPreviewImageLoaded()
        {
            RaisePropertyChanged(nameof(Icon));
        }

        /// <summary>
        /// Forgets the preview image; the next read asks the preview image manager again.
        /// </summary>
        public void RemovePreviewImage()
        {
            previewImage = null;
        }
    }
}
