/*
 * Maps true to Collapsed and false to Visible; ConvertBack returns false for Visible and true for
 * both Collapsed and Hidden. The value must be a bool or a Visibility.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace RENNOTIX.Windows.Controls
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToInvertedVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (Visibility)value == Visibility.Visible ? false : true;
        }
    }
}
