/*
 * Keeps editor settings as XML fragments at three levels: user-wide, per project, and per scene
 * within a project. A read layers the scene value over the project value over the user value.
 * Values become fragments through XmlSerializer, with a static per-type cache, and are stored in
 * the Settings and ProjectMap containers. The whole tree is written under root/usersettings to a
 * file in the application data folder. Save compares the freshly serialized bytes with
 * SettingsCache and skips the write when they match. Load refills that cache after a successful
 * parse, so an immediate Save writes nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using Helpers = RENNOTIX.Editor.Controls.Helpers;
using SettingsNode = RENNOTIX.Tools.Editor.Services.UserSettingsServices.UserSettingsHelpers.SettingsNode;

namespace RENNOTIX.Tools.Editor.Services.UserSettingsServices
{
	public sealed class UserSettings : IUserSettings
	{
		/// <summary>
		/// The service supplies the current scene id and the InSceneSettingsSaving flag checked by
		/// SetSceneSetting.
		/// </summary>
		public UserSettings(UserSettingsService service)
		{
			this.service = service;
		}

		public UserSettingsHelpers.Settings Settings
		{
			get { return settings; }
		}

		public UserSettingsHelpers.ProjectMap Projects
		{
			get { return projects; }
		}

		/// <summary>
		/// With the cache null, the next Save writes the file even if nothing changed.
		/// </summary>
		public void EmptySettingsCache()
		{
			SettingsCache = null;
		}

		public void Save()
		{
			Save(GetFilename());
		}

		/// <summary>
		/// The whole tree is serialized before any comparison, so each Save costs a full
		/// serialization even when it ends up writing nothing.
		/// </summary>
		public void Save(string filename)
		{
			byte[] buffer = SaveToBuffer();

			// Check if there are changes
			if (SettingsCache != null && ByteArrayUtil.Compare(SettingsCache, buffer))
			{
				return;
			}

			using (FileTransaction transaction = new FileTransaction("Save"))
			{
				// The directory created is the one returned for "Editor" by Helpers, independent
				// of the filename argument.
				string directory = Helpers.GetFileNameInUserDataDirectory("Editor");

				// Create the directory also
				transaction.CreateDirectory(directory);

				using (FileStream stream = transaction.CreateFileStream(filename, FileMode.Create, FileAccess.Write))
				{
					stream.Write(buffer, 0, buffer.Length);
				}
			}

			// Keep copy of now saved stuff
			SettingsCache = buffer;
		}

		public void Load()
		{
			Load(GetFilename());
		}

		/// <summary>
		/// If the file is missing or has no root/usersettings element, the in-memory settings stay
		/// as they were and only the cache is cleared.
		/// </summary>
		public void Load(string filename)
		{
			if (File.Exists(filename))
			{
				using (XmlReader reader = XmlReader.Create(filename))
				{
					XmlDocument document = new XmlDocument();
					document.Load(reader);

					// Runs before deserialization so the rewritten values are what gets loaded.
					UpgradeVersion(document);

					// Top-level nodes include any XML declaration or comments; the first node
					// Deserialize accepts ends the loop.
					foreach (XmlNode node in document.ChildNodes)
					{
						if (Deserialize(node))
						{
							// Keep copy of now loaded stuff
							SettingsCache = SaveToBuffer();
							return;
						}
					}
				}
			}
			EmptySettingsCache();
		}

		/// <summary>
		/// Example: user "Grid" is true, the project has "Grid" false and the scene has no entry,
		/// so false is returned. A stored override that fails to deserialize resets value to
		/// default, because GetSerializableObject sets default on failure.
		/// </summary>
		public T GetSetting<T>(string name)
		{
			string projectName = GetProjectName();
			ResourceID sceneId = GetSceneId();
			T value;

			GetSerializableObject(settings[name], out value);

			if (projects.Contains(projectName))
			{
				string nodeText = projects[projectName].Settings[name];
				if (nodeText != null)
				{
					GetSerializableObject(nodeText, out value);
				}
				if (projects[projectName].Scenes.Contains(sceneId))
				{
					nodeText = projects[projectName].Scenes[sceneId].Settings[name];
					if (nodeText != null)
					{
						GetSerializableObject(nodeText, out value);
					}
				}
			}
			return value;
		}

		public bool TryGetSetting<T>(string name, out T value)
		{
			return TryGetSetting(name, out value, typeof(T));
		}

		/// <summary>
		/// type chooses the XmlSerializer, so it can differ from T as long as the result casts to
		/// T. found reflects only the last level that had text; a scene entry that fails to parse
		/// makes the result false even when the user level parsed.
		/// </summary>
		public bool TryGetSetting<T>(string name, out T value, Type type)
		{
			string projectName = GetProjectName();
			ResourceID sceneId = GetSceneId();
			bool found = false;

			found = GetSerializableObject(settings[name], out value, type);

			if (projects.Contains(projectName))
			{
				string nodeText = projects[projectName].Settings[name];
				if (nodeText != null)
				{
					found = GetSerializableObject(nodeText, out value, type);
				}
				if (sceneId != null)
				{
					if (projects[projectName].Scenes.Contains(sceneId))
					{
						nodeText = projects[projectName].Scenes[sceneId].Settings[name];
						if (nodeText != null)
						{
							found = GetSerializableObject(nodeText, out value, type);
						}
					}
				}
			}

			if (found)
			{
				return true;
			}
			else
			{
				value = default(T);
				return false;
			}
		}

		/// <summary>
		/// setValue runs only when a value was found, so the caller's current value is left alone
		/// otherwise.
		/// </summary>
		public bool TryGetSetting<T>(string name, SetValueCallback<T> setValue)
		{
			T result;
			if (TryGetSetting<T>(name, out result))
			{
				setValue(result);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads only the user level, ignoring project and scene overrides.
		/// </summary>
		public T GetUserSetting<T>(string name)
		{
			T value;
			GetSerializableObject(settings[name], out value);
			return value;
		}

		/// <summary>
		/// Returns default when the project has no entry or the project lacks this name, since null
		/// text deserializes to default.
		/// </summary>
		public T GetProjectSetting<T>(string name)
		{
			string projectName = GetProjectName();
			T value;

			if (projects.Contains(projectName))
			{
				GetSerializableObject(projects[projectName].Settings[name], out value);
				return value;
			}
			return default(T);
		}

		public T GetSceneSetting<T>(string name)
		{
			string projectName = GetProjectName();
			ResourceID sceneId = GetSceneId();
			T value;

			if (projects.Contains(projectName) && sceneId != null && projects[projectName].Scenes.Contains(sceneId))
			{
				GetSerializableObject(projects[projectName].Scenes[sceneId].Settings[name], out value);
				return value;
			}
			return default(T);
		}

		/// <summary>
		/// Empty names and null values are ignored silently; nothing in this class removes a
		/// setting.
		/// </summary>
		public void SetUserSetting(string name, object serializable)
		{
			if (string.IsNullOrEmpty(name))
				return;

			if (serializable == null)
				return;

			SetSerializableObject(settings, name, serializable);
		}

		/// <summary>
		/// Creates the project entry on first write.
		/// </summary>
		public void SetProjectSetting(string name, object serializable)
		{
			if (string.IsNullOrEmpty(name))
				return;

			if (serializable == null)
				return;

			string projectName = GetProjectName();
			if (!projects.Contains(projectName))
			{
				projects.Add(projectName);
			}

			SetSerializableObject(projects[projectName].Settings, name, serializable);
		}

		/// <summary>
		/// The assert ties scene writes to the window in which the service raises
		/// SceneSettingsSaving.
		/// </summary>
		public void SetSceneSetting(string name, object serializable)
		{
			G2Debug.Assert(service.InSceneSettingsSaving, "SetSceneSettings should not be called outside the SceneSettingsSaving event.");
			if (string.IsNullOrEmpty(name))
				return;

			if (serializable == null)
				return;

			string projectName = GetProjectName();
			ResourceID sceneId = GetSceneId();

			if (!projects.Contains(projectName))
			{
				projects.Add(projectName);
			}
			if (!projects[projectName].Scenes.Contains(sceneId))
			{
				projects[projectName].Scenes.Add(sceneId);
			}

			SetSerializableObject(projects[projectName].Scenes[sceneId].Settings, name, serializable);
		}

		/// <summary>
		/// Copies every node of the old scene into the new one and creates the target scene if
		/// needed; nothing happens if the project or the old scene is absent.
		/// </summary>
		public void CopySceneSetting(ResourceID currentResource, ResourceID oldResource)
		{
			if (oldResource == null || currentResource == null)
				return;

			string projectName = GetProjectName();
			ResourceID fromScene = oldResource;
			ResourceID toScene = currentResource;
			if (!projects.Contains(projectName))
				return;

			if (!projects[projectName].Scenes.Contains(fromScene))
				return;

			UserSettingsHelpers.Settings fromSettings = projects[projectName].Scenes[fromScene].Settings;
			if (fromSettings == null)
				return;

			if (!projects[projectName].Scenes.Contains(toScene))
			{
				projects[projectName].Scenes.Add(toScene);
			}

			UserSettingsHelpers.Settings toSettings = projects[projectName].Scenes[toScene].Settings;
			foreach (KeyValuePair<string, SettingsNode> pair in fromSettings.Nodes)
			{
				toSettings.Add(pair.Key, pair.Value.Data);
			}
		}

		/// <summary>
		/// Drops any scene data stored under ResourceID.Empty for the current project; the service
		/// calls this when a main scene loads.
		/// </summary>
		public void ClearUnnamedSceneData()
		{
			string projectName = GetProjectName();

			if (!projects.Contains(projectName))
				return;

			if (!projects[projectName].Scenes.Contains(ResourceID.Empty))
				return;

			projects[projectName].Scenes.Remove(ResourceID.Empty);
		}

		#region Private methods

		/// <summary>
		/// The object is serialized with the cached serializer and parsed again. The last top-level
		/// node, the element after any XML declaration, has its OuterXml stored under name.
		/// </summary>
		private void SetSerializableObject(UserSettingsHelpers.Settings settings, string name, object serializable)
		{
			G2Debug.Assert(serializable != null);

			StringBuilder serializedObjectString = new StringBuilder();

			using (XmlWriter writer = XmlWriter.Create(serializedObjectString, CreateXmlWriterSettings()))
			{
				XmlSerializer serializer = GetXmlSerializer(serializable.GetType());
				serializer.Serialize(writer, serializable);
			}

			XmlDocument document = new XmlDocument();
			document.LoadXml(serializedObjectString.ToString());

			if (document.ChildNodes.Count > 0)
			{
				// Extract the last child of document
				XmlNode node = document.ChildNodes[document.ChildNodes.Count - 1];

				settings[name] = node.OuterXml;
			}
		}

		/// <summary>
		/// Bytes of the last saved or loaded state; null means unknown, so the next Save always
		/// writes.
		/// </summary>
		private byte[] SettingsCache { get; set; }

		private byte[] SaveToBuffer()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// Disposing the writer flushes it and, with CloseOutput, closes the MemoryStream;
				// ToArray still works on a closed MemoryStream.
				using (XmlWriter writer = XmlWriter.Create(stream, CreateXmlWriterSettings()))
				{
					Serialize(writer);
				}
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Save comparisons and file output share these settings: indentation and UTF-8 without a
		/// byte-order mark.
		/// </summary>
		private static XmlWriterSettings CreateXmlWriterSettings()
		{
			return new XmlWriterSettings()
			{
				Indent = true,
				Encoding = new UTF8Encoding(false),
				CloseOutput = true,
			};
		}

		private static bool GetSerializableObject<T>(string text, out T value)
		{
			return GetSerializableObject(text, out value, typeof(T));
		}

		/// <summary>
		/// Null text gives default and false. XmlSerializer reports malformed or mismatched XML as
		/// InvalidOperationException, which is logged and yields default and false; other exception
		/// types propagate.
		/// </summary>
		private static bool GetSerializableObject<T>(string text, out T value, Type type)
		{
			using (Operation op = Operation.Start("Loading user settings"))
			{
				if (text != null)
				{
					try
					{
						using (StringReader reader = new StringReader(text))
						{
							XmlSerializer serializer = GetXmlSerializer(type);
							value = (T)serializer.Deserialize(reader);

							return true;
						}
					}
					catch (InvalidOperationException e)
					{
						TraceSink.TraceWarning("Editor", "Failed deserializing user setting {0}: {1}", text, e.ToString());
					}
				}
				value = default(T);
				return false;
			}
		}

		/// <summary>
		/// Settings must come before projects, because Deserialize reads them by child position 0
		/// and 1.
		/// </summary>
		private void Serialize(XmlWriter writer)
		{
			writer.WriteStartElement("root");
			writer.WriteStartElement("usersettings");

			// write some important serialized objects
			settings.Serialize(writer);
			projects.Serialize(writer);

			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>
		/// Returns true once root and usersettings match, even if neither child parses. Each part
		/// is replaced only when its own deserialization succeeds; otherwise the current in-memory
		/// value is kept.
		/// </summary>
		private bool Deserialize(XmlNode node)
		{
			if (node.Name != "root")
			{
				return false;
			}
			node = node.ChildNodes[0];
			if (node.Name != "usersettings")
			{
				return false;
			}

			// load some important serialized objects
			UserSettingsHelpers.Settings settingsLocal = new UserSettingsHelpers.Settings();
			if (settingsLocal.Deserialize(node.ChildNodes[0]))
			{
				settings = settingsLocal;
			}

			UserSettingsHelpers.ProjectMap projectsLocal = new UserSettingsHelpers.ProjectMap();
			if (projectsLocal.Deserialize(node.ChildNodes[1]))
			{
				projects = projectsLocal;
			}

			return true;
		}

		private string GetFilename()
		{
			string personalDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			return Path.Combine(personalDir, @"Editor\user-settings.config");
		}

		private string GetProjectName()
		{
			return ProjectPath.Name;
		}

		private ResourceID GetSceneId()
		{
			return service.GetCurrentSceneID();
		}

		/// <summary>
		/// Only the first matching node is rewritten, since SelectSingleNode returns one element,
		/// and only when its text is "Normal".
		/// </summary>
		private static void UpgradeVersion(XmlDocument document)
		{
			// Upconvert pre LSF3 camera settings
			XmlElement oldSetting = (XmlElement)document.SelectSingleNode("//settingsnode[@name = 'UserOptions.EngineControllerList.CameraControlType']/CameraControlType");
			if (oldSetting == null)
			{
				return;
			}
			if (oldSetting.InnerText == "Normal")
			{
				oldSetting.InnerText = "Legacy";
			}
		}

		/// <summary>
		/// Static, so every instance shares serializers and a type's serializer is built only once.
		/// </summary>
		private static XmlSerializer GetXmlSerializer(Type t)
		{
			XmlSerializer xmlSerializer;
			if (xmlSerializerCache.TryGetValue(t, out xmlSerializer))
			{
				return xmlSerializer;
			}

			xmlSerializer = new XmlSerializer(t);
			xmlSerializerCache.Add(t, xmlSerializer);

			return xmlSerializer;
		}

		#endregion

		#region Member fields

		private readonly UserSettingsService service;
		/// <summary>
		/// Both containers are replaced wholesale when Load succeeds.
		/// </summary>
		private UserSettingsHelpers.Settings settings = new UserSettingsHelpers.Settings();
		private UserSettingsHelpers.ProjectMap projects = new UserSettingsHelpers.ProjectMap();

		private static readonly Dictionary<Type, XmlSerializer> xmlSerializerCache = new Dictionary<Type, XmlSerializer>();

		#endregion

	}
}
