using System;
using System.ComponentModel;
using System.Globalization;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
	/// <summary>
	/// A type converter for handling nullable properties, i.e. float?. 
	/// Shows a null value as a marker text telling that the value is inherited from the entity type.
	/// </summary>
	public sealed class NullableAttributeTypeConverter<T> : NullableConverter
		where T : struct
	{
		/// <summary>
		/// Shown for a null value; ConvertFrom maps this exact text back to null, so typing it
		/// clears the override.
		/// </summary>
		private static readonly string INHERITED_MARKER = "<inherit from entity type>";

		/// <summary>
		/// Initializes a new instance of the <see cref="NullableAttributeTypeConverter{T}"/> class.
		/// </summary>
		public NullableAttributeTypeConverter()
			: base(typeof(T?))
		{
		}

		/// <summary>
		/// Converts from.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Only an exact, case-sensitive match counts as the marker; other text goes to the
			// normal nullable conversion.
			if (value is string && (string)value == INHERITED_MARKER) {
				return null;
			}
			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// Converts to.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Only string output shows the marker; a null converted to other types keeps the base
			// behaviour.
			if (value == null && destinationType == typeof(String)) {
				return INHERITED_MARKER;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
