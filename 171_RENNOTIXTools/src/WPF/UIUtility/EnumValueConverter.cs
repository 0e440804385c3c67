using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    /// <summary>
    /// Maps enum values (or their numbers) to values of type T, keyed in XAML by the value's
    /// name or number on a closed subclass, and back. A value with no entry gives DefaultValue.
    /// </summary>
    public class EnumValueConverter<T> : IValueConverter
    {
        private readonly Dictionary<string, T> values = new Dictionary<string, T>();

        public Dictionary<string, T> Values
        {
            get { return values; }
        }

        public T DefaultValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            T result;
            if (value != null && values.TryGetValue(value.ToString(), out result))
            {
                return result;
            }
            return DefaultValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = values.Where(entry => Equals(entry.Value, value)).Select(entry => entry.Key).FirstOrDefault();
            if (key == null || targetType == null)
            {
                return key;
            }
            if (targetType.IsEnum)
            {
                return Enum.Parse(targetType, key);
            }
            return System.Convert.ChangeType(key, targetType, culture);
        }
    }
}
