using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Path helpers that take both '\' and '/' as separators. Results use the first separator
	/// the input uses, '\' when it has none. A first part ending in ':' ("c:", "devkit:") is a
	/// drive or device.
	/// </summary>
	public static class PathUtil
	{
		private static readonly char[] separators = { '\\', '/' };
		private static readonly Regex drivePattern = new Regex(@"^[^\\/:]+:(?=[\\/]|$)");

		/// <summary>
		/// True for a path that starts with a separator or with a drive or device.
		/// </summary>
		public static bool IsAbsolute(string path)
		{
			return path.Length > 0 && (IsSeparator(path[0]) || drivePattern.IsMatch(path));
		}

		/// <summary>
		/// Removes "." parts, empty parts and trailing separators, and resolves ".." parts. A ".."
		/// that climbs above the start of the path throws ArgumentException.
		/// </summary>
		public static string GetCanonicalPath(string path)
		{
			return GetCanonicalPath(path, GetSeparator(path));
		}

		public static string GetCanonicalPath(string path, char directorySeparator)
		{
			return Canonicalize(path, directorySeparator, false);
		}

		/// <summary>
		/// As GetCanonicalPath, but a ".." that climbs above the start is kept.
		/// </summary>
		public static string GetCanonicalRelativePath(string path)
		{
			return Canonicalize(path, GetSeparator(path), true);
		}

		/// <summary>
		/// The path of destinationPath seen from sourceDirectory. A destination on another drive
		/// or device, or an absolute destination seen from a relative source, is returned as it
		/// is. An absolute source with a relative destination, or a path with a drive against a
		/// rooted path without one, throws ArgumentException.
		/// </summary>
		public static string GetRelativePath(string sourceDirectory, string destinationPath)
		{
			char separator = GetSeparator(sourceDirectory + destinationPath);
			string source = Canonicalize(sourceDirectory, separator, true);
			string destination = Canonicalize(destinationPath, separator, true);

			bool sourceHasDrive = drivePattern.IsMatch(source);
			bool destinationHasDrive = drivePattern.IsMatch(destination);
			bool sourceAbsolute = IsAbsolute(source);
			bool destinationAbsolute = IsAbsolute(destination);

			if (sourceAbsolute && !destinationAbsolute)
				throw new ArgumentException(string.Format("Cannot make the relative path '{0}' relative to the absolute path '{1}'.", destinationPath, sourceDirectory));
			if (sourceAbsolute && sourceHasDrive != destinationHasDrive)
				throw new ArgumentException(string.Format("Paths '{0}' and '{1}' do not share a root.", sourceDirectory, destinationPath));
			if (!sourceAbsolute && destinationAbsolute)
				return destination;

			string[] sourceParts = SplitRooted(source);
			string[] destinationParts = SplitRooted(destination);
			if (sourceHasDrive && !string.Equals(sourceParts[0], destinationParts[0], StringComparison.OrdinalIgnoreCase))
				return destination;

			int common = 0;
			while (common < sourceParts.Length && common < destinationParts.Length &&
				string.Equals(sourceParts[common], destinationParts[common], StringComparison.OrdinalIgnoreCase))
			{
				common++;
			}

			var result = new List<string>();
			for (int i = common; i < sourceParts.Length; i++)
				result.Add("..");
			result.AddRange(destinationParts.Skip(common));
			return Canonicalize(string.Join(separator.ToString(), result), separator, true);
		}

		/// <summary>
		/// Every folder above the path, nearest first, down to (not including) the root or drive.
		/// </summary>
		public static IEnumerable<string> GetParentDirectories(string path)
		{
			char separator = GetSeparator(path);
			string prefix = "";
			string rest = path;
			Match drive = drivePattern.Match(path);
			if (drive.Success)
			{
				prefix = drive.Value + separator;
				rest = path.Substring(drive.Length);
			}
			else if (path.Length > 0 && IsSeparator(path[0]))
			{
				prefix = separator.ToString();
			}

			string[] parts = rest.Split(separators, StringSplitOptions.RemoveEmptyEntries);
			var parents = new List<string>();
			for (int count = parts.Length - 1; count >= 1; count--)
				parents.Add(prefix + string.Join(separator.ToString(), parts, 0, count));
			return parents;
		}

		public static string Combine(params string[] paths)
		{
			return Path.Combine(paths);
		}

		/// <summary>
		/// True when the path names a file rather than a folder: it does not end in a separator and
		/// is no existing folder. The file need not exist (yet).
		/// </summary>
		public static bool IsFile(string path)
		{
			return !string.IsNullOrEmpty(path) && !IsSeparator(path[path.Length - 1]) && !Directory.Exists(path);
		}

		/// <summary>
		/// True for a non-empty path without invalid characters.
		/// </summary>
		public static bool IsValidPath(string path)
		{
			return !string.IsNullOrEmpty(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
		}

		public static string GetExtensionWithoutDot(string path)
		{
			return Path.GetExtension(path).TrimStart('.');
		}

		/// <summary>
		/// The part before the last separator, without checking the path; "" when there is none.
		/// </summary>
		public static string GetDirectoryNameFast(string path)
		{
			int index = path.LastIndexOfAny(separators);
			return index < 0 ? "" : path.Substring(0, index);
		}

		/// <summary>
		/// The files and folders under the root folder that match the pattern; every part of the
		/// pattern may hold wildcards ("*-*\\state-*.gz").
		/// </summary>
		public static IEnumerable<string> GetFileSystemEntries(string rootPath, string searchPattern)
		{
			string[] parts = searchPattern.Split(separators, StringSplitOptions.RemoveEmptyEntries);
			IEnumerable<string> folders = new[] { rootPath };
			for (int i = 0; i < parts.Length - 1; i++)
			{
				string part = parts[i];
				folders = folders.SelectMany(folder => Directory.GetDirectories(folder, part)).ToList();
			}
			string last = parts.Length > 0 ? parts[parts.Length - 1] : "*";
			return folders.SelectMany(folder => Directory.GetFileSystemEntries(folder, last)).ToList();
		}

		private static bool IsSeparator(char c)
		{
			return c == '\\' || c == '/';
		}

		private static char GetSeparator(string path)
		{
			int index = path.IndexOfAny(separators);
			return index < 0 ? '\\' : path[index];
		}

		/// <summary>
		/// The parts of a canonical path; a leading separator is kept on the first part.
		/// </summary>
		private static string[] SplitRooted(string path)
		{
			string[] parts = path.Split(separators, StringSplitOptions.RemoveEmptyEntries);
			if (path.Length > 0 && IsSeparator(path[0]) && parts.Length > 0)
				parts[0] = path[0] + parts[0];
			return parts;
		}

		/// <summary>
		/// A single leading separator (a rooted path) is kept, two or more are dropped; a drive
		/// part stays first.
		/// </summary>
		private static string Canonicalize(string path, char separator, bool keepLeadingParents)
		{
			string prefix = "";
			if (path.Length > 0 && IsSeparator(path[0]) && (path.Length == 1 || !IsSeparator(path[1])))
				prefix = separator.ToString();

			var parts = new List<string>();
			int fixedParts = 0;
			foreach (string part in path.Split(separators, StringSplitOptions.RemoveEmptyEntries))
			{
				if (part == ".")
					continue;

				if (parts.Count == 0 && drivePattern.IsMatch(part))
				{
					parts.Add(part);
					fixedParts = 1;
				}
				else if (part == "..")
				{
					if (parts.Count > fixedParts && parts[parts.Count - 1] != "..")
						parts.RemoveAt(parts.Count - 1);
					else if (keepLeadingParents && prefix.Length == 0 && fixedParts == 0)
						parts.Add(part);
					else
						throw new ArgumentException(string.Format("The path '{0}' leads above its start.", path));
				}
				else
				{
					parts.Add(part);
				}
			}
			return prefix + string.Join(separator.ToString(), parts);
		}
	}
}
