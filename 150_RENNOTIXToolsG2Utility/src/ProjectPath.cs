using System;
using System.IO;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// The root folder of the project checkout: the application option ProjectPath
	/// ("-ao ProjectPath dir") if given, else the nearest folder at or above the build folder
	/// that holds the main settings file. Found once, on first use.
	/// </summary>
	public static class ProjectPath
	{
		public const string MAIN_SETTINGS_FILE_NAME = "project-settings.ini";

		private static readonly object initLock = new object();
		private static volatile bool isValid;
		private static string path = string.Empty;
		private static IniFile settings;

		/// <summary>
		/// The project folder without a trailing separator; empty when none is found.
		/// </summary>
		public static string Path
		{
			get
			{
				Initialize();
				return path;
			}
		}

		public static bool IsValid
		{
			get
			{
				Initialize();
				return isValid;
			}
		}

		/// <summary>
		/// The name of the project folder.
		/// </summary>
		public static string Name
		{
			get { return System.IO.Path.GetFileName(Path); }
		}

		public static string MainSettingsFilePath
		{
			get { return System.IO.Path.Combine(Path, MAIN_SETTINGS_FILE_NAME); }
		}

		/// <summary>
		/// A value of the main settings file (or a file it includes); null when absent.
		/// </summary>
		public static string GetSettingsString(string section, string key)
		{
			IniFile ini = Settings;
			return ini == null ? null : ini.GetValue(section, key);
		}

		public static bool GetSettingsBool(string section, string key, bool defaultValue)
		{
			IniFile ini = Settings;
			bool? value = ini == null ? null : ini.GetValueBool(section, key);
			return value ?? defaultValue;
		}

		/// <summary>
		/// The path of a program of the tools, which sit in the build folder.
		/// </summary>
		public static string GetExecutableFilePath(string fileName)
		{
			return System.IO.Path.Combine(BuildPath.Path, fileName);
		}

		private static IniFile Settings
		{
			get
			{
				Initialize();
				lock (initLock)
				{
					if (settings == null && File.Exists(MainSettingsFilePath))
						settings = new IniFile(MainSettingsFilePath);
					return settings;
				}
			}
		}

		private static void Initialize()
		{
			if (isValid)
				return;
			lock (initLock)
			{
				if (isValid)
					return;
				string found = Find();
				settings = null;
				path = found ?? string.Empty;
				isValid = found != null;
			}
		}

		private static string Find()
		{
			if (G2Application.HasInstance)
			{
				string option = G2Application.Instance.GetApplicationOption("ProjectPath");
				if (!string.IsNullOrEmpty(option) && Directory.Exists(option))
					return System.IO.Path.GetFullPath(option).TrimEnd('\\', '/');
			}
			for (var dir = new DirectoryInfo(BuildPath.Path); dir != null; dir = dir.Parent)
			{
				if (File.Exists(System.IO.Path.Combine(dir.FullName, MAIN_SETTINGS_FILE_NAME)))
					return dir.FullName.TrimEnd('\\', '/');
			}
			return null;
		}
	}
}
