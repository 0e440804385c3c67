/*
 * Hosts a contract browser panel in the editor. The startup constructor reads the contracts folder
 * and file extension from the editor settings, falling back to built-in defaults. It then wraps a
 * browser control in a WPF tool window and registers that window with the panel service. A menu
 * action, created once the panel service finishes initializing, activates the window through the
 * shared dock key. Loading and saving settings are forwarded to the window, and shutdown disposes
 * it.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Online;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Services;
using RENNOTIX.Editor.Model.RuntimeParameters;
using RENNOTIX.Tools.Resource;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Editor.Addons.ContractBrowser
{
	[PluginDependency(typeof(IEngineService)),
	 PluginService(Description = "Contract Browser", Version = "1.0.0.0"),
	 PluginDependency(typeof(IOnlineService)),
	 PluginDependency(typeof(IDOMService)),
	 PluginDependency(typeof(IEditorSettingsService)),
	 PluginDependency(typeof(IPanelService))
	]
	public class ContractBrowser : IPlugin
	{
		/// <summary>
		/// Used both when building the tool window and in ShowView, so activation finds the window
		/// only while the two keys match.
		/// </summary>
		private const string DOCK_KEY = "DockKey_ContractBrowser";
		private const string ACTION_NAME = "Tools.ContractBrowser";
		private const string ACTION_DESCRIPTION = "Contract Browser";
		private const string ACTION_GOUP_NAME = "Tools.GameSpecific";

		private static class ContractSettings
		{
			public const string NODE_PATH = "Contracts";
			public const string FOLDER_ATTRIBUTE_NAME = "FolderPath";
			public const string EXTENSION_ATTRIBUTE_NAME = "FileExtension";
		}

		private static class Defaults
		{
			public const string CONTRACTS_FOLDER_PATH = "assembly:/_PRO/Contracts/";
			public const string CONTRACTS_FILE_EXTENSION = ".contracts.json";
		}


		private readonly IPanelService panelService;
		private readonly WpfToolWindow<ContractBrowserControl> view;

		[PluginStartup]
		public ContractBrowser(IServiceManager manager)
		{
			var onlineService = manager.GetServiceInstance<IOnlineService>();
			var engineService = manager.GetServiceInstance<IEngineService>();
			var paramManager = Singleton<RuntimeParameterManager>.Instance;
			var settings = manager.GetServiceInstance<IEditorSettingsService>();

			// The setting is read as a resource ID and then converted to a local file path, so the
			// control receives a file-system path rather than the resource ID.
			var folderPath = settings.GetValueOrDefault(ContractSettings.NODE_PATH, ContractSettings.FOLDER_ATTRIBUTE_NAME, Defaults.CONTRACTS_FOLDER_PATH).AsResourceID();
			var localFolderPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(folderPath);
			var fileExtension = settings.GetValueOrDefault(ContractSettings.NODE_PATH, ContractSettings.EXTENSION_ATTRIBUTE_NAME, Defaults.CONTRACTS_FILE_EXTENSION);
			
			view = new WpfToolWindow<ContractBrowserControl>(new ContractBrowserControl(onlineService, Singleton<SelectionManager>.Instance, engineService, paramManager)
			{
				ContractsFolderPath = localFolderPath,
				ContractsFileExtension = fileExtension
			}, DOCK_KEY);
			
			panelService = manager.GetServiceInstance<IPanelService>();
			// The action is created only when the InitializationFinished event fires; this handler
			// is attached before the window is registered below.
			panelService.InitializationFinished += delegate
			{
				new DelegateAction(ACTION_NAME, ACTION_DESCRIPTION, ACTION_GOUP_NAME, (Condition)null, ShowView);
			};
			
			panelService.RegisterToolWindow(view);
		}
		[PluginShutdown]
		public void Shutdown()
		{
			// Disposes the tool window created in the constructor.
			view.Dispose();
		}
		private void ShowView(Action a)
		{
			panelService.ActivateDockWindow(DOCK_KEY);
		}

		/// <summary>
		/// The window persists its settings itself, using the caller's prefix.
		/// </summary>
		public void LoadSettings(string prefix, IUserSettings settings)
		{
			view.LoadSettings(prefix, settings);
		}

		public void SaveSettings(string prefix, IUserSettings settings)
		{
			view.SaveSettings(prefix, settings);
		}
	}
}
