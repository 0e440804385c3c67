using System;
using System.IO;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// The folder the running tools were built into and start from.
	/// </summary>
	public static class BuildPath
	{
		/// <summary>
		/// The application's base folder, without a trailing separator.
		/// </summary>
		public static string Path
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				string trimmed = dir.TrimEnd('\\', '/');
				return trimmed.Length == 0 ? dir : trimmed;
			}
		}

		public static bool IsValid
		{
			get { return Directory.Exists(Path); }
		}
	}
}
