/*
 * TextValueConverter turns string conversion in either direction into calls to two abstract
 * methods and leaves every other source or destination type to TypeConverter's defaults. When no
 * culture is given, it passes the current culture. The range and curve subclasses delegate to
 * their types' own ToString and Parse. The Matrix43 converter writes twelve floats with the given
 * culture, and the speaker-levels converter always uses invariant culture.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Converts between a value and its text through two functions.
	/// </summary>
	public abstract class TextValueConverter<T> : TypeConverter
	{
		protected abstract string ToText(T value, CultureInfo culture);

		protected abstract T FromText(string text, CultureInfo culture);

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
			// Non-string input goes to the base conversion, which throws NotSupportedException for
			// types it cannot handle.
			return text != null ? FromText(text, culture ?? CultureInfo.CurrentCulture) : base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// A null value is not a T, so it also goes to the base conversion.
			if (destinationType == typeof(string) && value is T)
				return ToText((T)value, culture ?? CultureInfo.CurrentCulture);
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	/// <summary>
	/// "min, max", as RangeD.ToString and RangeD.Parse.
	/// </summary>
	public class RangeDConverter : TextValueConverter<RangeD>
	{
		protected override string ToText(RangeD value, CultureInfo culture)
		{
			return value.ToString();
		}

		protected override RangeD FromText(string text, CultureInfo culture)
		{
			return RangeD.Parse(text);
		}
	}

	/// <summary>
	/// "min, max", as RangeF.ToString and RangeF.Parse.
	/// </summary>
	public class RangeFConverter : TextValueConverter<RangeF>
	{
		protected override string ToText(RangeF value, CultureInfo culture)
		{
			return value.ToString();
		}

		protected override RangeF FromText(string text, CultureInfo culture)
		{
			return RangeF.Parse(text);
		}
	}

	/// <summary>
	/// Twelve comma-separated numbers, rows XAxis, YAxis, ZAxis, Trans, as Matrix43.Parse reads.
	/// </summary>
	public class Matrix43Converter : TextValueConverter<Matrix43>
	{
		protected override string ToText(Matrix43 m, CultureInfo culture)
		{
			var values = new[] { m.XAxis, m.YAxis, m.ZAxis, m.Trans }.SelectMany(v => new[] { v.x, v.y, v.z });
			// Rows are flattened as x, y, z each, giving twelve values. The "R" format keeps
			// enough digits for a float to parse back to the same value.
			return string.Join(",", values.Select(f => f.ToString("R", culture)));
		}

		protected override Matrix43 FromText(string text, CultureInfo culture)
		{
			return Matrix43.Parse(text);
		}
	}

	/// <summary>
	/// The 64 levels of the speaker matrix, comma-separated, in invariant culture.
	/// </summary>
	public class SpeakerLevelsConverter : TextValueConverter<SpeakerLevels>
	{
		protected override string ToText(SpeakerLevels value, CultureInfo culture)
		{
			// The invariant culture always writes '.' as the decimal point, so it never collides
			// with the ',' separator, and "R" keeps each float exact on reparse.
			return string.Join(",", value.levelsArray.Select(f => f.ToString("R", CultureInfo.InvariantCulture)));
		}

		protected override SpeakerLevels FromText(string text, CultureInfo culture)
		{
			// e.g. "0.5,1" gives [0.5, 1]. An empty piece, such as the one after a trailing comma,
			// or a bad number makes float.Parse throw FormatException.
			return new SpeakerLevels(text.Split(',').Select(s => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToList());
		}
	}
}

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	/// <summary>
	/// A curve's text form, as Curve.ToString writes and Curve.TryParse reads.
	/// </summary>
	public class CurveConverter : TextValueConverter<Curve>
	{
		protected override string ToText(Curve value, CultureInfo culture)
		{
			return value.ToString();
		}

		protected override Curve FromText(string text, CultureInfo culture)
		{
			Curve curve;
			if (!Curve.TryParse(text, out curve))
				throw new FormatException(string.Format("'{0}' is not a curve.", text));
			return curve;
		}
	}
}
