/*
 * Multi-value converter that passes the second bound double through only while the first bound
 * value is true; converting back throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace RENNOTIX.Tools.WPF.DataSheet.Converters
{
    [ValueConversion(typeof(object[]), typeof(double))]
    public class FlaggedDoubleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Yields 0 unless the first value is a boxed true and the second a boxed double:
            // {true, 2.5} gives 2.5, {false, 2.5} gives 0.
            return values.First() is bool && (bool) values.First() ? (values[1] is double ? (double)values[1] : 0) : 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
