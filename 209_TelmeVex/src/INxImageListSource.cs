using System.Windows.Forms;

namespace TelmeVex
{
    /// <summary>
    /// Supplies image lists by index, so a control can choose among several lists without owning
    /// them.
    /// </summary>
    public interface INxImageListSource
    {
        /// <summary>
        ///     Returns the image list associated with the give nposition.
        /// </summary>
        /// <param name="index">The index of the requested image list.</param>
        /// <remarks>
        ///     Implementations should take care to handle indexes beond the provided image lists' count.
        /// </remarks>
        ImageList GetImageList(int index);
    }
}
