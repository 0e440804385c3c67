namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
    using System.Windows.Markup;
    using System.Windows.Controls;
    using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
    using RENNOTIX.Apps.Editor.View.AssetBrowser.Business.Preview;

    /// <summary>
    /// View model for a texture resource asset.
    /// </summary>
    public class TexResourceViewModel : ResourceViewModel
    {
        #region Match String Constants

        /// <summary>
        /// Property names looked up in the asset's preview data; each must match the key stored
        /// there, or the getter falls back to the default.
        /// </summary>
        private const string WIDTH_KEY = "Width";
        private const string HEIGHT_KEY = "Height";
        private const string FORMAT_KEY = "Format";
        private const string NUM_MIPS_KEY = "NumMips";
        private const string SIZE_KB_KEY = "SizeKb";

        #endregion              // Match String Constants

        #region Construction

        public TexResourceViewModel(Asset asset, AssetCollectionAbstractViewModel collectionVM) : 
            base(asset, collectionVM) 
        {
        }

        #endregion              // Construction


        #region Interface

        /// <summary>
        /// The width of this texture in pixels.
        /// </summary>
        public string Width
        {
            // Every getter returns the stored text unparsed, so width, height and mip count stay
            // strings and are never checked as numbers here.
            get { return PreviewInfo.GetPropertyOrDefault(WIDTH_KEY); }
        }

        /// <summary>
        /// The height of this texture in pixels.
        /// </summary>
        public string Height
        {
            get { return PreviewInfo.GetPropertyOrDefault(HEIGHT_KEY); }
        }

        /// <summary>
        /// The texture format of this texture.
        /// </summary>
        public string Format
        {
            get { return PreviewInfo.GetPropertyOrDefault(FORMAT_KEY); }
        }

        /// <summary>
        /// The number of mipmaps of this texture.
        /// </summary>
        public string NumMips
        {
            get { return PreviewInfo.GetPropertyOrDefault(NUM_MIPS_KEY); }
        }

        /// <summary>
        /// The resource size of this texture in kilobytes.
        /// </summary>
        public string SizeKb
        {
            // No unit conversion is done here; the stored value is shown as given, so it must
            // already be in kilobytes.
            get { return PreviewInfo.GetPropertyOrDefault(SIZE_KB_KEY); }
        }

        #endregion              // Interface
    }
}
