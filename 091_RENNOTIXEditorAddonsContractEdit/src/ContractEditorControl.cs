/*
 * Lists the contract files found under the folder that ContractsFolderPathId resolves to, shows
 * the load issues of the selected one, and opens it in an external editor. Show reloads the list,
 * so each time the window is shown the folder is scanned and every file is deserialised again.
 * Selecting a contract fills the issue list. A double-click or Open In Editor builds a command
 * line from editorSetting and starts the process. LoadSettings and SaveSettings keep the
 * executable path and argument format under keys made from the host's prefix and the two
 * constants.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.Addons.ContractEditor.ViewModels;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Online;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Threading;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;

namespace RENNOTIX.Editor.Addons.ContractEditor
{
	/// <summary>
	/// Lists the contract files of the project's contracts folder with their load issues, and
	/// opens the chosen one in the external editor of the user's Setting, at its first issue.
	/// </summary>
	public class ContractEditorControl : UserControl, IWpfToolWindow
	{
		/// <summary>
		/// Each key is the host's prefix followed by this text, in both LoadSettings and
		/// SaveSettings.
		/// </summary>
		private const string EXECUTABLE_SETTING = "ContractEditor.ExecutablePath";
		private const string ARGUMENTS_SETTING = "ContractEditor.ArgumentFormat";

		private readonly ISourceControlService sourceControlService;
		private readonly IUserSettingsService userSettingsService;
		private readonly SelectionManager selectionManager;
		private readonly ResourceDatabase resourceDatabase;
		/// <summary>
		/// Created lazily by the first load and then shared by every view model built later.
		/// </summary>
		private CrossThreadInvoker mainThreadInvoker;

		private readonly ListView contractList = new ListView();
		private readonly ListBox issueList = new ListBox { MaxHeight = 120 };
		private readonly TextBlock status = new TextBlock();
		/// <summary>
		/// Holds the fallback until LoadSettings reads a pair that Setting.Create accepts.
		/// </summary>
		private Setting editorSetting = Setting.FALLBACK_SETTING;

		public ContractEditorControl(ISourceControlService sourceControlService, IUserSettingsService userSettingsService, SelectionManager selectionManager, ResourceDatabase resourceDatabase)
		{
			this.sourceControlService = sourceControlService;
			this.userSettingsService = userSettingsService;
			this.selectionManager = selectionManager;
			this.resourceDatabase = resourceDatabase;

			var reloadButton = new Button { Content = "Reload" };
			reloadButton.Click += (sender, e) => LoadContracts();
			var openButton = new Button { Content = "Open In Editor" };
			openButton.Click += (sender, e) => OpenSelectedContract();
			var toolBar = new ToolBar();
			toolBar.Items.Add(reloadButton);
			toolBar.Items.Add(openButton);

			var view = new GridView();
			view.Columns.Add(new GridViewColumn { Header = "Title", DisplayMemberBinding = new Binding("Contract.Metadata.Title") });
			view.Columns.Add(new GridViewColumn { Header = "Scene", DisplayMemberBinding = new Binding("Contract.Metadata.ScenePath") });
			view.Columns.Add(new GridViewColumn { Header = "Issues", DisplayMemberBinding = new Binding("HasIssues") });
			view.Columns.Add(new GridViewColumn { Header = "File", DisplayMemberBinding = new Binding("Contract.EditData.ContractFilePath") });
			contractList.View = view;
			// The issues are copied with ToList, so the issue list shows a snapshot taken when the
			// selection changes.
			contractList.SelectionChanged += (sender, e) =>
			{
				var selected = contractList.SelectedItem as ContractViewModel;
				issueList.ItemsSource = selected == null ? null : selected.Issues.ToList();
			};
			contractList.MouseDoubleClick += (sender, e) => OpenSelectedContract();

			var panel = new DockPanel();
			DockPanel.SetDock(toolBar, Dock.Top);
			DockPanel.SetDock(status, Dock.Bottom);
			// Both status and issueList dock at the bottom. Status is added first, so it sits
			// lowest, with the issue list above it, and contractList, added last, fills the space
			// that is left.
			DockPanel.SetDock(issueList, Dock.Bottom);
			panel.Children.Add(toolBar);
			panel.Children.Add(status);
			panel.Children.Add(issueList);
			panel.Children.Add(contractList);
			Content = panel;
		}

		public ResourceID ContractsFolderPathId { get; set; }

		public string ContractsFileExtension { get; set; }

		public string Title
		{
			get { return "Contract Editor"; }
		}

		private void LoadContracts()
		{
			// Made on first load, on the UI thread, whose context the view models notify on.
			if (mainThreadInvoker == null)
			{
				mainThreadInvoker = new CrossThreadInvoker(CrossThreadInvoker.InvocationMode.INVOKE_ASYNCHRONOUSLY);
			}
			// The resource id is turned into a file path here on each load, so a changed
			// ContractsFolderPathId takes effect at the next Reload or Show.
			string folder = resourceDatabase.ConvertResourceIDToFilePath(ContractsFolderPathId);
			if (!Directory.Exists(folder))
			{
				contractList.ItemsSource = null;
				status.Text = "Contracts folder not found: " + folder;
				return;
			}

			// With the extension ".x" the pattern is "*.x", searched through all subfolders. Paths
			// are sorted case-insensitively, so the order stays the same from one load to the
			// next. Each file is deserialised synchronously on the UI thread.
			List<ContractViewModel> contracts = Directory.GetFiles(folder, "*" + ContractsFileExtension, SearchOption.AllDirectories)
				.OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
				.Select(path => new ContractViewModel(LegacyContract.DeserializeFile(path), mainThreadInvoker))
				.ToList();
			contractList.ItemsSource = contracts;
			// For example, five files of which two have issues give "5 contract(s), 2 with
			// issues."
			status.Text = string.Format("{0} contract(s), {1} with issues.", contracts.Count, contracts.Count(contract => contract.HasIssues));
		}

		private void OpenSelectedContract()
		{
			var selected = contractList.SelectedItem as ContractViewModel;
			if (selected == null)
			{
				return;
			}

			// The editor opens at the first issue, if there is one, else at the start of the file.
			ContractIssue firstIssue = selected.Issues.FirstOrDefault();
			int line = firstIssue != null ? firstIssue.LineNumber : 1;
			int position = firstIssue != null ? firstIssue.Position : 1;
			string arguments = Setting.GenerateArgumentString(editorSetting.ArgumentFormat, selected.Contract.EditData.ContractFilePath, line, position);
			try
			{
				// With UseShellExecute false, ExecutablePath must name a program, not a document.
				// Start failures, such as a missing file, end up in the status line.
				Process.Start(new ProcessStartInfo(editorSetting.ExecutablePath, arguments) { UseShellExecute = false });
			}
			catch (Exception ex)
			{
				status.Text = ex.Message;
			}
		}

		public void Show()
		{
			LoadContracts();
		}

		public void Hide()
		{
		}

		/// <summary>
		/// The external editor is read from the user's settings; an invalid one keeps the fallback.
		/// </summary>
		public void LoadSettings(string prefix, IUserSettings settings)
		{
			string executable;
			string arguments;
			// Both keys must be present; if either is missing, editorSetting keeps whatever value
			// it had before.
			if (settings.TryGetSetting(prefix + EXECUTABLE_SETTING, out executable) && settings.TryGetSetting(prefix + ARGUMENTS_SETTING, out arguments))
			{
				var setting = Setting.Create(executable, arguments);
				// An invalid pair resets the setting to the fallback and shows why in the status
				// line.
				editorSetting = setting.HasSucceeded ? setting.Payload : Setting.FALLBACK_SETTING;
				if (setting.HasFailed)
				{
					status.Text = setting.Information.ToString();
				}
			}
		}

		public void SaveSettings(string prefix, IUserSettings settings)
		{
			// Whatever editorSetting holds is written, including the fallback when nothing valid
			// was loaded.
			settings.SetUserSetting(prefix + EXECUTABLE_SETTING, editorSetting.ExecutablePath);
			settings.SetUserSetting(prefix + ARGUMENTS_SETTING, editorSetting.ArgumentFormat);
		}

		public void Dispose()
		{
		}
	}
}
