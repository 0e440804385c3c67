using System;
using System.Globalization;
using System.Windows.Data;

namespace RENNOTIX.Apps.Editor.View.RepositoryDetailView
{
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Repository.Core;

    class PropertyStringConverter : IValueConverter
    {
        public static readonly PropertyStringConverter Instance = new PropertyStringConverter();

        /// <summary>
        /// Shows a human-readable version of the value of a RENNOTIX.Tools.Repository.Core.IProperty.
        /// Any list of values gets put onto individual lines:
        /// example: {"A", "B", "C"} could be shown as:
        /// 
        /// A
        /// B
        /// C
        /// </summary>
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects an IProperty; any other value throws on the cast.
            var property = (IProperty)value;
            var payload = property.ValueAsSet();
            // Non-set values show through ToString; a null Value throws here.
            if (!payload.IsValid)
                return property.Value.ToString();

            // Example: a set {"A","B","C"} becomes three lines.
            return StringUtil.Join(Environment.NewLine, payload.Payload);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; editing goes through the templates, not through this converter.
            throw new NotSupportedException();
        }
    }
}
