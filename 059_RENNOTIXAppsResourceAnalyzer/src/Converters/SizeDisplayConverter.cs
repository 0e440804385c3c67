/*
 * Formats a byte count for display, either as megabytes with one decimal or as the raw count, with
 * FlipDisplayAs toggling between the two modes.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace RENNOTIX.Apps.ResourceAnalyzer.Converters
{
    [ValueConversion(typeof(System.Int64), typeof(String))]
    public class SizeDisplayConverter : BaseConverter, System.Windows.Data.IValueConverter
    {
        public enum DisplayAs
        {
            MB,
            Bytes,
        }

        public DisplayAs DisplaySizeAs = DisplayAs.MB;

        /// <summary>
        /// Returned for any nonzero size up to 0.1 MB, so small resources never read as zero; built
        /// once from the culture current when the type initializes.
        /// </summary>
        static string small = "0" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "1";
        public static DisplayAs FlipDisplayAs(DisplayAs displayAs)
        {
            if(displayAs == DisplayAs.MB)
            {
                return DisplayAs.Bytes;
            }
            return DisplayAs.MB;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long val = (long)value;
            if (DisplaySizeAs == DisplayAs.MB)
            {
                if (val == 0) return "0.0";
                // 5,242,880 bytes gives 5.0 and shows "5.0"; 52,429 bytes gives about 0.05, which
                // returns the small text.
                float t = val / (float) (1024 * 1024);
                if (t <= 0.1) return small;

                return t.ToString("0.0");
            }
            // In Bytes mode the long itself is returned, not a string.
            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
