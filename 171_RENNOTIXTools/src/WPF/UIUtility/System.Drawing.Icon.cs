/*
 * Produces WPF ImageSource objects from Windows system icons. The Info, Warning and Error helpers
 * each pick one icon from System.Drawing.SystemIcons. They pass it to GetSystemIconImageSource,
 * which copies the icon handle into a new bitmap source. Each call builds a new image.
 */
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows;

namespace RENNOTIX.Tools.WPF.UIUtility
{
	public static partial class Util
	{
        //______________________________________________________________________
        //
        public static ImageSource GetSystemInfoImageSource()
        {
            return GetSystemIconImageSource(System.Drawing.SystemIcons.Information);
        }

        //______________________________________________________________________
        //
        public static ImageSource GetSystemWarningImageSource()
        {
            return GetSystemIconImageSource(System.Drawing.SystemIcons.Warning);
        }

        //______________________________________________________________________
        //
        public static ImageSource GetSystemErrorImageSource()
        {
            return GetSystemIconImageSource(System.Drawing.SystemIcons.Error);
        }
        
        //______________________________________________________________________
        //
        public static ImageSource GetSystemIconImageSource(System.Drawing.Icon icon)
        {
            // Int32Rect.Empty takes the whole icon and FromEmptyOptions keeps its native size.
            var source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            return source;
        }
	}
}
