using System;
using System.ComponentModel;
using System.Globalization;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// A value of a type-system type kept as its type name and its content string.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(SerializedValueTypeConverter))]
	public class SerializedValue
	{
		public SerializedValue(string typeName, string content)
		{
			TypeName = typeName;
			Content = content;
		}

		public string TypeName { get; private set; }

		public string Content { get; private set; }

		public override bool Equals(object obj)
		{
			var other = obj as SerializedValue;
			return other != null && other.TypeName == TypeName && other.Content == Content;
		}

		public override int GetHashCode()
		{
			return (TypeName ?? "").GetHashCode() ^ (Content ?? "").GetHashCode();
		}
	}

	/// <summary>
	/// Converts a serialized value to and from its text "TypeName|Content", as scene files keep it
	/// (type names hold no '|').
	/// </summary>
	public class SerializedValueTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text == null)
				return base.ConvertFrom(context, culture, value);
			int bar = text.IndexOf('|');
			if (bar < 0)
				throw new FormatException(string.Format("'{0}' does not hold the type name and content of a SerializedValue.", text));
			return new SerializedValue(text.Substring(0, bar), text.Substring(bar + 1));
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			var serializedValue = value as SerializedValue;
			if (destinationType != typeof(string) || serializedValue == null)
				return base.ConvertTo(context, culture, value, destinationType);
			return serializedValue.TypeName + "|" + serializedValue.Content;
		}
	}
}
