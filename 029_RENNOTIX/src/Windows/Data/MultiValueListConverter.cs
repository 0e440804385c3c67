/*
 * Turns a multi-binding's values into one list and turns that list back into an array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace RENNOTIX.Windows.Data
{
    public class MultiValueListConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return new List<object>(values);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Casts directly, so any value other than a List<object> throws here instead of
            // converting.
            return ((List<object>)value).ToArray();
        }
    }
}
