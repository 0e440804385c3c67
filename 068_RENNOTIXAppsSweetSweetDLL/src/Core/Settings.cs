using System;
using System.IO;
using System.Xml.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
	// Sweet's settings: the language being edited, edit modes, user preferences and the Logan
	// connection. Kept in Sweet.settings.xml beside the program.
	public static class Settings
	{
		static string activeLanguageCode = "en";
		static string activeLanguageName = "English";

		static Settings()
		{
			LoganServerUrl = "http://127.0.0.1:15700/logan";
			LoganDatabaseName = "logan";
			LoganUsername = Environment.UserName;
			LoganBatchDescription = string.Empty;
			EditMode = DialogItemModel.TranslationEditMode.FullChange;
			LoadFromFile();
		}

		public static event EventHandler ActiveLanguageChanged;

		public static string SettingsFilePath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sweet.settings.xml"); }
		}

		public static bool IsConsoleApp { get; set; }

		public static string ActiveLanguageCode
		{
			get { return activeLanguageCode; }
		}

		public static string ActiveLanguageName
		{
			get { return activeLanguageName; }
		}

		public static void SetActiveLanguage(string code, string name)
		{
			if (code == activeLanguageCode && name == activeLanguageName)
			{
				return;
			}
			activeLanguageCode = code;
			activeLanguageName = name;
			var handler = ActiveLanguageChanged;
			if (handler != null)
			{
				handler(null, EventArgs.Empty);
			}
		}

		public static bool EnableLocQAMode { get; set; }

		public static bool EnableRalbetroExporterApi { get; set; }

		public static DialogItemModel.TranslationEditMode EditMode { get; set; }

		public static bool UserPrefExpandFirstLevelOnly { get; set; }

		public static bool UserPrefCtrlEnterForNewline { get; set; }

		public static string LoganServerUrl { get; set; }

		public static string LoganDatabaseName { get; set; }

		public static string LoganUsername { get; set; }

		public static string LoganBatchDescription { get; set; }

		static void LoadFromFile()
		{
			if (!File.Exists(SettingsFilePath))
			{
				return;
			}
			var root = XDocument.Load(SettingsFilePath).Root;
			activeLanguageCode = (string)root.Element("ActiveLanguageCode") ?? activeLanguageCode;
			activeLanguageName = (string)root.Element("ActiveLanguageName") ?? activeLanguageName;
			EnableLocQAMode = (bool?)root.Element("EnableLocQAMode") ?? false;
			EnableRalbetroExporterApi = (bool?)root.Element("EnableRalbetroExporterApi") ?? false;
			UserPrefExpandFirstLevelOnly = (bool?)root.Element("UserPrefExpandFirstLevelOnly") ?? false;
			UserPrefCtrlEnterForNewline = (bool?)root.Element("UserPrefCtrlEnterForNewline") ?? false;
			LoganServerUrl = (string)root.Element("LoganServerUrl") ?? LoganServerUrl;
			LoganDatabaseName = (string)root.Element("LoganDatabaseName") ?? LoganDatabaseName;
			LoganUsername = (string)root.Element("LoganUsername") ?? LoganUsername;
			LoganBatchDescription = (string)root.Element("LoganBatchDescription") ?? LoganBatchDescription;
		}

		public static void SaveToFile()
		{
			if (IsConsoleApp)
			{
				return;
			}
			new XElement("SweetSettings",
				new XElement("ActiveLanguageCode", activeLanguageCode),
				new XElement("ActiveLanguageName", activeLanguageName),
				new XElement("EnableLocQAMode", EnableLocQAMode),
				new XElement("EnableRalbetroExporterApi", EnableRalbetroExporterApi),
				new XElement("UserPrefExpandFirstLevelOnly", UserPrefExpandFirstLevelOnly),
				new XElement("UserPrefCtrlEnterForNewline", UserPrefCtrlEnterForNewline),
				new XElement("LoganServerUrl", LoganServerUrl),
				new XElement("LoganDatabaseName", LoganDatabaseName),
				new XElement("LoganUsername", LoganUsername),
				new XElement("LoganBatchDescription", LoganBatchDescription)).Save(SettingsFilePath);
		}
	}
}
