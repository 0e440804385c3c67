/*
 * Formats a value that implements IObservableProperty as the text of its current Value. Other
 * values and other target types go to TypeConverter's own handling.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Shows an observable property as its current value.
	/// </summary>
	public class ObservablePropertyTypeConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			IObservableProperty property = value as IObservableProperty;
			if (property != null && destinationType == typeof(string))
			{
				// Reads Value through the closed IReadOnlyObservableProperty<T> for property.Type.
				// Example: for int, this yields the boxed int.
				object innerValue = typeof(IReadOnlyObservableProperty<>).MakeGenericType(property.Type).GetProperty("Value").GetValue(property, null);
				// Formats with that type's registered converter, e.g. 5 becomes "5".
				return TypeDescriptor.GetConverter(property.Type).ConvertTo(context, culture, innerValue, destinationType);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
