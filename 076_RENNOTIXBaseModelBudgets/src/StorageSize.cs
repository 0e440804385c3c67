/*
 * A byte count held as a signed 64-bit value, with parsing, formatting, ordering and limited
 * conversion. Parsing reads text such as "1.5 KB" using 1024-based units. Formatting either picks
 * a unit automatically (ToString()) or fits the number to a width or a forced unit
 * (ToStringLimitDigits). The type converter lets string-based editors use the type: ConvertTo
 * writes the plain byte count and ConvertFrom parses it back. Equality, comparison and arithmetic
 * all act on the byte count.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Text.RegularExpressions;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Base.Model.Budgets
{
	/// <summary>
	/// The position of each unit is the power of 1024 it stands for, and ToStringLimitDigits casts
	/// a forced unit straight to that exponent.
	/// </summary>
	public enum StorageUnit
	{
		Bytes,
		KB,
		MB,
		GB,
		TB,
		PB
	}

	[TypeConverter(typeof(StorageSizeTypeConverter))]
	public struct StorageSize : IComparable, IConvertible
	{
		/// <summary>
		/// Group 1 is the signed whole part, group 2 an optional fraction including its point, and
		/// group 3 an optional unit letter; the trailing B and surrounding spaces are optional, so
		/// "512", "512B" and "4 kb" all match.
		/// </summary>
		private static readonly Regex sizeFormat = new Regex(@"^\s*(-?\d+)(\.\d+)?\s*([KMGTP])?B?\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		private const string MULTIPLIER_NAMES = "KMGTP"; // the numeral multiplier is the index + 1 in this string.
		private readonly long bytes;

		public long Bytes
		{
			get
			{
				return bytes;
			}
		}

		public static readonly StorageSize Zero = new StorageSize(0);
		public StorageSize(int bytes) { this.bytes = bytes; }
		public StorageSize(long bytes) { this.bytes = bytes; }
		public StorageSize(ulong bytes) { this.bytes = (long)bytes; }

		/// <summary>
		/// Passes an unlimited width, so the width never forces a larger unit; decimals are ignored
		/// when the unit is Bytes.
		/// </summary>
		public string ToString(uint decimals, StorageUnit unit, bool addSuffix)
		{
			return ToString(int.MaxValue, (int)decimals, unit, addSuffix);
		}

		/// <param name="maxWidth">Maximum number of characters to use.</param>
		/// <param name="decimals">0-99 inclusive. A value consisting of a decimal point followed by zero can also be specified to request backwards compability. See "nyx::measurements::to_string_limit_digits".</param>
		/// <param name="forceUnit">Forces a specific unit</param>
		/// <param name="addSuffix">Append a unit ending such as KB, MB, etc?</param>
		public string ToString(int maxWidth, int decimals, StorageUnit? forceUnit, bool addSuffix)
		{
			return ToStringLimitDigits(bytes, maxWidth, decimals, forceUnit, addSuffix);
		}

		public override string ToString()
		{
			var number = 0.0;
			var fixedDigits = true;
			var unitName = "B";

			if(bytes != 0)
			{
				// Picks the largest binary unit not exceeding the value, capped at PB: 1536 bytes
				// gives unit 1, shown as "1.50 KB". Negative values use their magnitude to pick
				// the unit and keep their sign in the number.
				var unit = (int)Math.Min(Math.Log(Math.Abs((double)bytes), 2) / 10, 5); // 0-MULTIPLIER_NAMES.Length
				G2Debug.Assert(unit >= 0 && unit <= MULTIPLIER_NAMES.Length);
				number = bytes / Math.Pow(2, unit * 10);
				fixedDigits = unit == 0;
				unitName = fixedDigits ? "B" : MULTIPLIER_NAMES[unit - 1] + "B";
			}

			// Byte values print without decimals, other units with two; zero falls through as "0
			// B".
			return string.Format("{0} {1}", number.ToString(fixedDigits ? "F0" : "F2"), unitName);
		}

		#region Parsing
		public static StorageSize Parse(string text)
		{
			string errorMsg;
			StorageSize size;
			if(!ParseInternal(text, out errorMsg, out size))
			{
				throw new FormatException(errorMsg); // normal exception with string as message.
			}

			return size;
		}

		public static bool TryParse(string text, out StorageSize size)
		{
			string errorMsg;
			return ParseInternal(text, out errorMsg, out size);
		}

		public static bool ParseInternal(string text, out string errorMsg, out StorageSize size)
		{
			errorMsg = null;
			var match = sizeFormat.Match(text);
			if(!match.Success)
			{
				errorMsg = string.Format("Could not match expression '{0}' to a storage size.", text);
				size = new StorageSize(0);
				return false;
			}

			long mantissa;
			// Fails when the whole part has too many digits to fit in a long.
			if(!long.TryParse(match.Groups[1].Value, out mantissa))
			{
				errorMsg = string.Format("Failed to match the mantissa from expression '{0}' to a storage size.", text);
				size = new StorageSize(0);
				return false;
			}

			float digits = 0;
			// Parses the fractional group such as ".5" with the invariant culture, so the decimal
			// point is always '.'.
			if(match.Groups[2].Success && !float.TryParse(match.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out digits))
			{
				errorMsg = string.Format("Failed to match the digits from expression '{0}' to a storage size.", text);
				size = new StorageSize(0);
				return false;
			}

			var multiplier = 1L;
			if(match.Groups[3].Success)
			{
				// 1 = KB, 2 = MB, etc.
				long k = 1;

				// The loop multiplies by 1024 once per letter up to and including the match: "K"
				// gives 1024 and "M" gives 1048576.
				var unit = match.Groups[3].Value[0].ToString().ToUpperInvariant();
				foreach(var mn in MULTIPLIER_NAMES)
				{
					k *= 1024;
					if(unit == mn.ToString())
					{
						break;
					}
				}

				multiplier = k;
			}
			else if(mantissa < 1024 && digits > 0 && multiplier == 1)
			{
				// Without a unit letter, a fraction is rejected only when the whole part is below
				// 1024: "1.5" fails, while "2000.5" gives 2000 bytes because the fraction times 1
				// truncates to 0.
				errorMsg = string.Format("Invalid digits construct from expression '{0}': missing multiplier specifier. (EG: kb, mb, etc.)", text);
				size = new StorageSize(0);
				return false;
			}

			// "1.5KB" gives 1 * 1024 + (long)(0.5 * 1024) = 1536 bytes.
			size = new StorageSize(mantissa * multiplier + (long)(digits * multiplier));
			return true;
		}

		private static string ToStringLimitDigits(long bytes, int maxWidth, int decimalCount, StorageUnit? forceUnit, bool addSuffix)
		{
			G2Debug.Assert(decimalCount >= 0, "Decimals must be non-negative.");
			G2Debug.Assert(maxWidth >= 0, "Max width must be non-negative.");

			decimalCount = Math.Min(decimalCount, 99);
			// Raises the width to the minimum that can hold one digit, the decimals, the point and
			// the suffix; two decimals with a suffix need at least 7.
			maxWidth = Math.Max(maxWidth, (decimalCount + 1) + (decimalCount > 0 ? 1 : 0) + (addSuffix ? 3 : 0));
			var digitCount = GetDigitCount(bytes);

			int unit;
			if(!forceUnit.HasValue)
			{
				// compute the digits and decimals can fit in the specified width.
				var digits = maxWidth - decimalCount - (decimalCount > 0 ? 1 : 0); // minus the slot for the decimal point. if zero nondecimal exists then we don't need the decimal point.
				var withSuffixReserve = addSuffix ? 2 : 0; // MB == B and M. Assumes decimalCount > 0 ? 1 : 0
				var reserveBigNumSpace = addSuffix ? 3 : 0; // bigger number requires a char space.
				// The value stays in bytes when its digit count fits within the digit slots minus
				// the suffix reserve.
				if(digitCount <= digits - withSuffixReserve)
				{
					unit = 0; // does not require space for an extra character.
				}
				else
				{
					// Converts the digits that overflow into a power of ten, then into 1024-steps
					// by log2 / 10, rounding up. For 1536 bytes with width 7, 2 decimals and a
					// suffix: 4 digits against 4 slots, excess 4 - 1 = 3, log2(1000) / 10 = 0.997,
					// which rounds up to 1 (KB). The result is "1.50 KB".
					unit = (int)Math.Ceiling(Math.Log(Math.Pow(10, digitCount - (digits - reserveBigNumSpace)), 2) / 10.0);
				}
			}
			else
			{
				unit = (int)forceUnit.Value;
			}

			var unitSepAndName = string.Empty;
			if(addSuffix)
			{
				if(unit == 0)
				{
					unitSepAndName = " B";
				}
				else
				{
					G2Debug.Assert(unit >= 1 && unit <= MULTIPLIER_NAMES.Length);
					unitSepAndName = " " + MULTIPLIER_NAMES[unit - 1] + "B";
				}
			}

			var displayValue = bytes / Math.Pow(2, 10 * unit); // Hack: we can't get the required number of decimals if we send it MB or KB.

			// Byte values always print with "F0"; other units use the requested number of
			// decimals.
			return displayValue.ToString("F" + (unit == 0 ? 0 : decimalCount)) + unitSepAndName;
		}

		private static int GetDigitCount(long n)
		{
			int digitCount = 0;
			if(n < 0)
			{
				digitCount = 1; // for sign.
				n = -n;
			}

			// Counts decimal digits: 999 gives ceil(log10(1000)) = 3, 1000 gives ceil(log10(1001))
			// = 4, and 0 gives 0.
			digitCount += (int)Math.Ceiling(Math.Log10(n + 1));
			return digitCount;
		}

		#endregion

		#region IComparable Members
		/// <summary>
		/// Null sorts below any size; the argument is expected to be a StorageSize.
		/// </summary>
		public int CompareTo(object obj)
		{
			if(obj == null)
			{
				return 1; // this instance compares greater.
			}

			G2Debug.Assert(obj is StorageSize);
			var objBytes = ((StorageSize)obj).Bytes;

			if(Bytes < objBytes)
			{
				return -1;
			}

			if(Bytes > objBytes)
			{
				return 1;
			}

			return 0;
		}

		#endregion

		public override bool Equals(object obj)
		{
			return obj is StorageSize && this == (StorageSize)obj;
		}

		public override int GetHashCode()
		{
			// Uses the low 32 bits of the count, so equal sizes always hash equally.
			return (int)bytes; // no need to union because we are using longs.
		}

		#region IConvertible Members
		/// <summary>
		/// Only the integer targets and string are supported; the other conversions throw
		/// InvalidCastException.
		/// </summary>
		public TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public bool ToBoolean(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public byte ToByte(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public char ToChar(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public DateTime ToDateTime(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public decimal ToDecimal(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public double ToDouble(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public short ToInt16(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public int ToInt32(IFormatProvider provider)
		{
			return (int)bytes;
		}

		public long ToInt64(IFormatProvider provider)
		{
			return bytes;
		}

		public sbyte ToSByte(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public float ToSingle(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public string ToString(IFormatProvider provider)
		{
			return ToString();
		}

		public object ToType(Type conversionType, IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public ushort ToUInt16(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public uint ToUInt32(IFormatProvider provider)
		{
			return (uint)bytes;
		}

		public ulong ToUInt64(IFormatProvider provider)
		{
			return (ulong)bytes;
		}
		#endregion

		public static StorageSize operator +(StorageSize a, StorageSize b)
		{
			return new StorageSize(a.Bytes + b.Bytes);
		}

		public static StorageSize operator -(StorageSize a, StorageSize b)
		{
			return new StorageSize(a.Bytes - b.Bytes);
		}

		public static StorageSize operator -(StorageSize a)
		{
			return new StorageSize(-a.Bytes);
		}

		public static bool operator >(StorageSize a, StorageSize b)
		{
			return a.bytes > b.bytes;
		}

		public static bool operator <(StorageSize a, StorageSize b)
		{
			return a.bytes < b.bytes;
		}

		public static bool operator >=(StorageSize a, StorageSize b)
		{
			return a.bytes >= b.bytes;
		}

		public static bool operator <=(StorageSize a, StorageSize b)
		{
			return a.bytes <= b.bytes;
		}

		public static bool operator ==(StorageSize a, StorageSize b)
		{
			return a.bytes == b.bytes;
		}

		public static bool operator !=(StorageSize a, StorageSize b)
		{
			return a.bytes != b.bytes;
		}
	}

	public sealed class StorageSizeTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			StorageSize size;
			// Text that does not parse falls through to the base converter, which rejects it.
			if(value is string && StorageSize.TryParse((string)value, out size))
			{
				return size;
			}

			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if(destinationType == typeof(string))
			{
				// Writes the plain byte count with no decimals or suffix, e.g. "1536", which Parse
				// reads back as the same size.
				return ((StorageSize)value).ToString(0, StorageUnit.Bytes, false);
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
