/*
 * Converts LayerVisibility values to and from a comma-separated string, so they can be edited and
 * stored as text through the component model.
 */
using System.ComponentModel;
using System;
using System.Globalization;

namespace TextureMonger
{
    public class LayerVisibilityConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                string[] values = ((string)value).Split(new char[] { ',' });
                // The first field is parsed as a bool and the second as an invariant-culture int,
                // so true,3 gives LayerVisibility(true, 3). Fields after the second are ignored,
                // and a string without a comma throws because values[1] does not exist.
                return new LayerVisibility(bool.Parse(values[0]), int.Parse(values[1], CultureInfo.InvariantCulture));
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // The text comes from LayerVisibility.ToString, and reading it back through
                // ConvertFrom needs it to be in bool, comma, int form.
                return ((LayerVisibility)value).ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
