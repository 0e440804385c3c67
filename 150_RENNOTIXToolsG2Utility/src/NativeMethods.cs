using System;
using System.Globalization;
using System.Text;

namespace RENNOTIX.Tools.Base
{
	/// <summary>
	/// Stands in for the Windows shell function StrFormatByteSize (shlwapi.dll), which is not
	/// available here: the same text, computed in managed code.
	/// </summary>
	internal static class NativeMethods
	{
		private static readonly string[] UNITS = { "KB", "MB", "GB", "TB", "PB", "EB" };

		/// <summary>
		/// Writes e.g. "532 bytes", "1.45 KB", "13.6 MB" or "356 GB" (three significant digits,
		/// truncated) into the buffer.
		/// </summary>
		public static void StrFormatByteSize(long value, StringBuilder buffer, int bufferSize)
		{
			buffer.Clear();
			if (Math.Abs(value) < 1024)
			{
				buffer.Append(value.ToString(CultureInfo.CurrentCulture)).Append(" bytes");
				return;
			}
			double size = value;
			int unit = -1;
			while (Math.Abs(size) >= 1024 && unit < UNITS.Length - 1)
			{
				size /= 1024;
				unit++;
			}
			int decimals = Math.Abs(size) >= 100 ? 0 : Math.Abs(size) >= 10 ? 1 : 2;
			double factor = Math.Pow(10, decimals);
			double truncated = Math.Truncate(size * factor) / factor;
			buffer.Append(truncated.ToString("F" + decimals, CultureInfo.CurrentCulture)).Append(' ').Append(UNITS[unit]);
		}
	}
}
