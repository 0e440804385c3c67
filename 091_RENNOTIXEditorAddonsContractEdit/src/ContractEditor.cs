/*
 * Hosts the contract editor as a dockable tool window plugin. The constructor reads the contracts
 * folder and file extension from editor settings, falling back to Defaults. It then builds a
 * ContractEditorControl with the source control, user settings, selection and resource services
 * and registers its window with the panel service. Once panels finish initializing, an action is
 * created that activates that window by DOCK_KEY. User settings and shutdown are forwarded to the
 * view.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Editor.Addons.ContractEditor
{
	[PluginDependency(typeof(IUserSettingsService))]
	[PluginDependency(typeof(IEditorSettingsService))]
	[PluginDependency(typeof(IPanelService))]
	[PluginDependency(typeof(ISourceControlService))]
	[PluginService(Description = "Contract Editor", Version = "1.0.0.0")]
	public class ContractEditor : IPlugin, IUserCustomizable
	{
		#region Inner Types

		/// <summary>
		/// Node and attribute names that locate the contract configuration in editor settings.
		/// </summary>
		private static class ContractSettings
		{
			public const string NODE_PATH = "Contracts";
			public const string FOLDER_ATTRIBUTE_NAME = "FolderPath";
			public const string EXTENSION_ATTRIBUTE_NAME = "FileExtension";
		}

		/// <summary>
		/// Values used when editor settings have no entry for the folder or the extension.
		/// </summary>
		private static class Defaults
		{
			public const string CONTRACTS_FOLDER_PATH = "assembly:/_PRO/Contracts/";
			public const string CONTRACTS_FILE_EXTENSION = ".contracts.json";
		}
		#endregion

		/// <summary>
		/// Shared by the window passed to RegisterToolWindow and by ShowView, so both must keep
		/// using this same key for activation to reach the registered window.
		/// </summary>
		private const string DOCK_KEY = "DockKey_ContractEditor";
		private const string ACTION_NAME = "Tools.ContractEditor";
		private const string ACTION_DESCRIPTION = "Contract Editor";
		private const string ACTION_GOUP_NAME = "Tools.GameSpecific";

		
		private readonly IPanelService panelService;
		private readonly IUserSettingsService userSettingsService;
		private readonly Apps.Editor.View.WpfToolWindow.WpfToolWindow<ContractEditorControl> view;

		[PluginStartup]
		public ContractEditor(IServiceManager manager)
		{
			var sourceControlService = manager.GetServiceInstance<ISourceControlService>();
			var editorSettings = manager.GetServiceInstance<IEditorSettingsService>();

			// Each lookup reads one attribute under the Contracts node, and a missing value yields
			// the matching Defaults constant.
			var folderPath = editorSettings.GetValueOrDefault(ContractSettings.NODE_PATH, ContractSettings.FOLDER_ATTRIBUTE_NAME, Defaults.CONTRACTS_FOLDER_PATH);
			var extension = editorSettings.GetValueOrDefault(ContractSettings.NODE_PATH, ContractSettings.EXTENSION_ATTRIBUTE_NAME, Defaults.CONTRACTS_FILE_EXTENSION);
			this.userSettingsService = manager.GetServiceInstance<IUserSettingsService>();

			this.view = new Apps.Editor.View.WpfToolWindow.WpfToolWindow<ContractEditorControl>(
				new ContractEditorControl(sourceControlService, userSettingsService, SelectionManager.Instance, ResourceDatabase.Instance)
				{
					ContractsFolderPathId = folderPath.AsResourceID(),
					ContractsFileExtension = extension
				}, DOCK_KEY);

			this.panelService = manager.GetServiceInstance<IPanelService>();
			// The menu action is created only after the panel service reports that initialization
			// has finished.
			this.panelService.InitializationFinished += () =>
			{
				new DelegateAction(ACTION_NAME, ACTION_DESCRIPTION, ACTION_GOUP_NAME, null, () => ShowView());
			};

			this.panelService.RegisterToolWindow(this.view);
		}

		[PluginShutdown]
		public void Shutdown()
		{
			// Disposing the tool window on plugin shutdown ends the lifetime of the hosted editor
			// control.
			this.view.Dispose();
		}

		private void ShowView()
		{
			this.panelService.ActivateDockWindow(DOCK_KEY);
		}

		/// <summary>
		/// Pass the caller's prefix straight to the window so its stored settings stay under that
		/// prefix.
		/// </summary>
		public void LoadSettings(string prefix, RENNOTIX.Editor.Services.IUserSettings settings)
		{
			this.view.LoadSettings(prefix, settings);
		}

		public void SaveSettings(string prefix, RENNOTIX.Editor.Services.IUserSettings settings)
		{
			this.view.SaveSettings(prefix, settings);
		}
	}
}
