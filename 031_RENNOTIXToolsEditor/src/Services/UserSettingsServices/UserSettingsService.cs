/*
 * Plugin service that owns one UserSettings instance. It loads settings at startup and saves them
 * on a DispatcherTimer, after each scene save and at shutdown. Before each save it raises
 * UserSettingsSaving, and SceneSettingsSaving for stored scenes, so listeners can write values in
 * first. SceneSettingsLoaded fires after a main scene loads. XML, IO and access errors are
 * reported as non-modal notifications rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.Services.UserSettingsServices
{
	[PluginDependency(typeof(IDOMService))]
	[PluginDependency(typeof(IEditorSettingsService))]
	[PluginService(Description = "Editor User Settings")]
	public class UserSettingsService : IUserSettingsService, IPlugin
	{
		/// <summary>
		/// A load failure is reported and startup continues with empty settings.
		/// </summary>
		[PluginStartup]
		public UserSettingsService(IServiceManager manager)
		{
			userSettings = new UserSettings(this);
			try
			{
				userSettings.Load();
			}
			catch (XmlException e)
			{
				ReportError("Unable to load user settings.", e);
			}
			catch (IOException e)
			{
				ReportError("Unable to load user settings.", e);
			}
			catch (UnauthorizedAccessException e)
			{
				ReportError("Unable to load user settings.", e);
			}

			this.domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			this.domService.MainSceneLoaded += domService_MainSceneLoaded;
			this.domService.SceneSaved += domService_SceneSaved;

			// The default is 10 s; a SaveInterval attribute such as "30000" sets 30 s, and
			// int.Parse throws on a non-numeric value.
			TimeSpan saveInterval = TimeSpan.FromMilliseconds(10000);
			IEditorSettingsService editorSettingsService = ServiceManager.Instance.GetServiceInstance<IEditorSettingsService>();
			var editorSettings = editorSettingsService.GetEditorSettingsNodes(@"/Settings/UserSettings");
			// Flattens every child node of the matched settings nodes; the last one alone decides
			// the interval.
			var lastEditorSettings = editorSettings.SelectMany(e => e.Nodes.OfType<XmlNode>()).LastOrDefault();
			if (lastEditorSettings != null && lastEditorSettings.Attributes != null)
			{
				XmlAttribute saveIntervalAttribute = lastEditorSettings.Attributes["SaveInterval"];
				if (saveIntervalAttribute != null)
				{
					saveInterval = TimeSpan.FromMilliseconds(int.Parse(saveIntervalAttribute.Value));
				}
			}

			saveTimer = new DispatcherTimer()
			{
				Interval = saveInterval,
			};
			saveTimer.Tick += SaveTimerOnTick;
			saveTimer.Start();
		}

		/// <summary>
		/// Emptying the cache first makes the final save write the file even when nothing changed.
		/// </summary>
		[PluginShutdown]
		public void ShutDown()
		{
			userSettings.EmptySettingsCache();
			SaveSettings();
			saveTimer.Stop();
			saveTimer.Tick -= this.SaveTimerOnTick;
			saveTimer = null;
		}

		public IUserSettings UserSettings
		{
			get { return userSettings; }
		}

		public event System.Action SceneSettingsSaving;
		public event System.Action SceneSettingsLoaded;
		public event System.Action UserSettingsSaving;

		/// <summary>
		/// User listeners always run; scene listeners run only when the scene has a valid stored
		/// resource, so SetSceneSetting gets a real scene id.
		/// </summary>
		public void SaveSettings(Scene scene)
		{
			G2Debug.AssertNotNull(scene);
			RaiseUserSettingsSaving();

			if (scene.StoredInResource.IsValid)
				RaiseSceneSettingsSaving(scene);

			SaveSettings();
		}

		/// <summary>
		/// True only while SceneSettingsSaving handlers run.
		/// </summary>
		internal bool InSceneSettingsSaving
		{
			get { return (bool)inSceneSettingsSaving; }
		}

		internal PluginServiceDescriptor GetPluginDescriptor()
		{
			return new PluginServiceDescriptor(
				ServiceIdentifier.Of<IUserSettingsService>(),
				this)
			{
				ShutdownMethod = this.GetType().GetMethod("ShutDown"),
				Description = "Editor User Settings",
			};
		}

		internal ResourceID GetCurrentSceneID()
		{
			return this.domService.CurrentSceneResourceID;
		}

		#region Event handlers

		private void domService_MainSceneLoaded(string filename, bool recoveryMode)
		{
			userSettings.ClearUnnamedSceneData();
			RaiseSceneSettingsLoaded();
		}

		private void SaveTimerOnTick(object sender, EventArgs eventArgs)
		{
			Scene scene = this.domService.CurrentScene;
			if (scene != null)
			{
				SaveSettings(scene);
			}
		}

		/// <summary>
		/// A save under a new resource, as in Save As, copies the old scene's settings to the new
		/// id before saving. The timer is restarted so the next periodic save waits a full
		/// interval.
		/// </summary>
		private void domService_SceneSaved(Scene scene, ResourceID currentResource, ResourceID originalResource)
		{
			userSettings.EmptySettingsCache();
			if (currentResource != originalResource) 
			{ //Mind resources rep is saved by copying old data. Happens in Save As
				userSettings.CopySceneSetting(currentResource, originalResource);
			}
			SaveSettings(scene);
			saveTimer.Stop();
			saveTimer.Start();
		}

		#endregion

		#region Private methods

		private void RaiseUserSettingsSaving()
		{
			if (UserSettingsSaving != null)
			{
				UserSettingsSaving();
			}
		}

		/// <summary>
		/// The flag is set for the duration of the handlers and reset when the using block ends.
		/// </summary>
		private void RaiseSceneSettingsSaving(Scene scene)
		{
			if (SceneSettingsSaving != null)
			{
				using (inSceneSettingsSaving.Set())
				{
					SceneSettingsSaving();
				}
			}
		}

		private void RaiseSceneSettingsLoaded()
		{
			if (SceneSettingsLoaded != null)
			{
				SceneSettingsLoaded();
			}
		}

		/// <summary>
		/// Every save path funnels through here so file errors never escape to timer or event
		/// callers.
		/// </summary>
		private void SaveSettings()
		{
			try
			{
				userSettings.Save();
			}
			catch (XmlException e)
			{
				ReportError("Unable to save user settings.", e);
			}
			catch (IOException e)
			{
				ReportError("Unable to save user settings.", e);
			}
			catch (UnauthorizedAccessException e)
			{
				ReportError("Unable to save user settings.", e);
			}
		}

		private void ReportError(string message, Exception e)
		{
			DisposableSingleton<ErrorManager>.Instance.NonModalEventNotification(
				new ErrorMessage(
					message,
					new StringOrigin("User settings service"),
					Severity.Error,
					e));
		}

		#endregion

		#region Member fields 

		private readonly ScopeFlag inSceneSettingsSaving = new ScopeFlag();
		private readonly IDOMService domService;
		private readonly UserSettings userSettings;
		private DispatcherTimer saveTimer;
		#endregion
	}
}
