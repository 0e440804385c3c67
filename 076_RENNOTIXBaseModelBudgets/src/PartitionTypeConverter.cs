/*
 * Converts a Partition to text and back: just the streaming state ID when there is no template
 * root, otherwise both IDs joined by ", ". ConvertFrom splits on that same separator and builds a
 * new Partition from one or two parts.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Budgets
{
    public sealed class PartitionTypeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            Partition partition = value as Partition;
            // Values that are not a Partition, or target types other than string, are passed to
            // the base TypeConverter.
            if (partition == null || !CanConvertTo(context, destinationType))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            // A null template root gives a one-part string, which ConvertFrom reads back with a
            // null template root.
            if (partition.TemplateRootID == null)
            {
                return partition.StreamingStateID.ToString();
            }
            else
            {
                return string.Format("{0}, {1}", partition.StreamingStateID, partition.TemplateRootID);
            }
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // value.GetType() is called first, so value must not be null.
            if (!CanConvertFrom(context, value.GetType()))
            {
                return base.ConvertFrom(context, culture, value);
            }

            string text = (string)value;
            // Splitting "a, b, c" gives three parts, which is rejected below.
            string[] parts = text.Split(new[] { ", " }, StringSplitOptions.None);
            if (parts.Length == 0 || parts.Length > 2)
            {
                throw new FormatException(string.Format("Malformed partition string \"{0}\": Contains {1} parts, expected 1 or 2.", text, parts.Length));
            }

            EntityID streamingStateID = new EntityID(parts[0]);
            EntityID templateRootID = null;
            if (parts.Length == 2)
            {
                templateRootID = new EntityID(parts[1]);
            }

            return new Partition(streamingStateID, templateRootID);
        }
    }
}
