/*
 * A one-way binding converter that returns true when the value is a string with at least one
 * non-whitespace character. Converting back is not supported and throws.
 */
using System;
using System.Windows.Data;

namespace RENNOTIX.ToolsBase.Controls
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class NonWhitespaceStringToTrueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value becomes null here and so converts to false, like empty or
            // whitespace-only text.
            string text = value as string;
            if(string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
