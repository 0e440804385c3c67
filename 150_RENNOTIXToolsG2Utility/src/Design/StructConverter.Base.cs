/*
 * A TypeConverter for a struct type that maps it to one line of text and back, field by field.
 * Each field goes through its own type's converter. The same ordered field list drives parsing,
 * formatting and CreateInstance, so the text positions always match the fields. CreateInstance
 * lets an expanded property grid rebuild the struct from edited sub-values.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace RENNOTIX.Tools.G2Utility.Design
{
	/// <summary>
	/// Converts a struct to and from the text of its public instance fields in declaration
	/// order, separated by the culture's list separator, e.g. "1, 2, 3".
	/// </summary>
	public class StructConverter : ExpandableObjectConverter
	{
		private readonly Type type;
		private readonly FieldInfo[] fields;

		public StructConverter(Type type)
		{
			this.type = type;
			// GetFields does not promise any order; sorting by metadata token gives declaration
			// order.
			fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(field => field.MetadataToken).ToArray();
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text == null)
				return base.ConvertFrom(context, culture, value);
			culture = culture ?? CultureInfo.CurrentCulture;
			// ConvertTo joins with the separator plus a space; the Trim below removes that space.
			// With en-US, ColorRGB {1, 0.5, 0} becomes "1, 0.5, 0" and reads back field by field.
			string[] parts = text.Split(new[] { culture.TextInfo.ListSeparator }, StringSplitOptions.None);
			// A text with too few or too many values is rejected rather than partly applied.
			if (parts.Length != fields.Length)
				throw new FormatException(string.Format("'{0}' does not hold the {1} values of a {2}.", text, fields.Length, type.Name));
			// The boxed instance is mutated by SetValue and returned; setting fields on an unboxed
			// copy would lose them.
			object result = Activator.CreateInstance(type);
			for (int i = 0; i < fields.Length; i++)
			{
				TypeConverter converter = TypeDescriptor.GetConverter(fields[i].FieldType);
				fields[i].SetValue(result, converter.ConvertFromString(context, culture, parts[i].Trim()));
			}
			return result;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Anything other than a non-null instance of this type going to string goes to the
			// base converter.
			if (destinationType != typeof(string) || value == null || !type.IsInstanceOfType(value))
				return base.ConvertTo(context, culture, value, destinationType);
			culture = culture ?? CultureInfo.CurrentCulture;
			var texts = fields.Select(field => TypeDescriptor.GetConverter(field.FieldType).ConvertToString(context, culture, field.GetValue(value)));
			return string.Join(culture.TextInfo.ListSeparator + " ", texts);
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			object result = Activator.CreateInstance(type);
			foreach (FieldInfo field in fields)
			{
				// Fields missing from the dictionary keep their default value.
				if (propertyValues.Contains(field.Name))
					field.SetValue(result, propertyValues[field.Name]);
			}
			return result;
		}
	}
}
