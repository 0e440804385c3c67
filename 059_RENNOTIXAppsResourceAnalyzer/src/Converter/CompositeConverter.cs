/*
 * Merges the ICommand objects among a multi-binding's values into one new CompositeCommand, for
 * use as a single command; values that are not ICommand, including null, are skipped, and
 * converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;

namespace RENNOTIX.Apps.ResourceAnalyzer.Converter
{
    public class CompositeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var result = new CompositeCommand();
            // Order is kept: commands are added in the same order as the bindings supplied them.
            foreach (var command in values)
                if (command is ICommand)
                    result.Commands.Add((ICommand)command);
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
