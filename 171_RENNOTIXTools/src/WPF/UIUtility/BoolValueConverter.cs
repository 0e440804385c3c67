using System;
using System.Globalization;
using System.Windows.Data;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    /// <summary>
    /// Maps a bool to one of two values of type T (set in XAML on a closed subclass) and back.
    /// </summary>
    public class BoolValueConverter<T> : IValueConverter
    {
        public T TrueValue { get; set; }
        public T FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, TrueValue);
        }
    }
}
