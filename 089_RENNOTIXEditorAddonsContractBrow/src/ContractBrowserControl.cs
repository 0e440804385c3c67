/*
 * Fetches contracts from the online service, lists them and saves a chosen one into the project's
 * contracts folder, reporting progress and problems in the bottom status line. Clicking Fetch
 * Contracts shows them in the grid as view models. The raw contracts are kept in the list's Tag in
 * the same order, so Save To Project can map the selected row back to its contract. Saving does
 * nothing until a fetch has succeeded. The tool-window Show, Hide and settings hooks do nothing
 * here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.Model.RuntimeParameters;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Online;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Selection;

namespace RENNOTIX.Editor.Addons.ContractBrowser
{
	/// <summary>
	/// Lists the contracts the online service fetches, shows the issues of the fetch, and saves a
	/// chosen contract as a file into the project's contracts folder.
	/// </summary>
	public class ContractBrowserControl : UserControl, IWpfToolWindow
	{
		private readonly IOnlineService onlineService;
		private readonly SelectionManager selectionManager;
		private readonly IEngineService engineService;
		private readonly RuntimeParameterManager parameterManager;

		private readonly ListView contractList = new ListView();
		private readonly TextBlock status = new TextBlock { TextWrapping = TextWrapping.Wrap };

		public ContractBrowserControl(IOnlineService onlineService, SelectionManager selectionManager, IEngineService engineService, RuntimeParameterManager parameterManager)
		{
			this.onlineService = onlineService;
			this.selectionManager = selectionManager;
			this.engineService = engineService;
			this.parameterManager = parameterManager;

			var refreshButton = new Button { Content = "Fetch Contracts" };
			refreshButton.Click += (sender, e) => FetchContracts();
			var saveButton = new Button { Content = "Save To Project" };
			saveButton.Click += (sender, e) => SaveSelectedContract();
			var toolBar = new ToolBar();
			toolBar.Items.Add(refreshButton);
			toolBar.Items.Add(saveButton);

			var view = new GridView();
			foreach (string property in new[] { "Title", "Description", "ScenePath", "CreatorUserId", "CreationTimestamp", "Id" })
			{
				view.Columns.Add(new GridViewColumn { Header = property, DisplayMemberBinding = new Binding(property) });
			}
			contractList.View = view;

			var panel = new DockPanel();
			DockPanel.SetDock(toolBar, Dock.Top);
			DockPanel.SetDock(status, Dock.Bottom);
			panel.Children.Add(toolBar);
			panel.Children.Add(status);
			panel.Children.Add(contractList);
			Content = panel;
		}

		/// <summary>
		/// Folder that Save To Project writes into; it must be set before saving, because
		/// Path.Combine throws on a null part.
		/// </summary>
		public string ContractsFolderPath { get; set; }

		/// <summary>
		/// Passed to FriendlyFileNameFrom when the saved file's name is built.
		/// </summary>
		public string ContractsFileExtension { get; set; }

		public string Title
		{
			get { return "Contract Browser"; }
		}

		/// <summary>
		/// The status is set before the await, so the user sees the wait. Because the click handler
		/// starts this on the WPF UI thread, the code after the await resumes there and may update
		/// the controls.
		/// </summary>
		private async void FetchContracts()
		{
			if (!onlineService.IsConnected)
			{
				status.Text = "Not connected to the online service.";
				return;
			}

			status.Text = "Fetching contracts...";
			var result = await onlineService.FetchContracts();
			if (result.HasFailed)
			{
				// A failed fetch leaves the grid as it was and shows each issue on its own line; a
				// null Information gives an empty status.
				status.Text = string.Join(Environment.NewLine, (result.Information ?? Enumerable.Empty<ContractIssue>()).Select(issue => issue.ToString()));
				return;
			}

			// The payload is materialised once, so the view models and the Tag list share one
			// order and row i of the grid is contracts[i].
			List<LegacyContract> contracts = result.Payload.ToList();
			contractList.ItemsSource = contracts.Select(contract => new ContractViewModel(contract)).ToList();
			contractList.Tag = contracts;
			// Issues of a partly failed fetch are shown below the contracts that did load.
			IEnumerable<ContractIssue> issues = result.Information ?? Enumerable.Empty<ContractIssue>();
			// For example, three contracts and the issues A and B give "3 contract(s). A B".
			status.Text = string.Format("{0} contract(s). ", contracts.Count) + string.Join(" ", issues.Select(issue => issue.ToString()));
		}

		private void SaveSelectedContract()
		{
			// The cast gives null before any successful fetch, and no row selected gives -1;
			// either way nothing is saved.
			var contracts = contractList.Tag as List<LegacyContract>;
			if (contracts == null || contractList.SelectedIndex < 0)
			{
				return;
			}

			// The lookup by index holds because the grid is not sorted and its ItemsSource is
			// built from this same list.
			LegacyContract contract = contracts[contractList.SelectedIndex];
			string filePath = Path.Combine(ContractsFolderPath, LegacyContract.FriendlyFileNameFrom(contract, ContractsFileExtension));
			VoidResult written = LegacyContract.WriteContractToFile(contract, filePath);
			// On failure the write result's Information is shown in place of the saved path.
			status.Text = written.HasSucceeded ? "Saved " + filePath : written.Information.ToString();
		}

		public void Show()
		{
		}

		public void Hide()
		{
		}

		public void LoadSettings(string prefix, IUserSettings settings)
		{
		}

		public void SaveSettings(string prefix, IUserSettings settings)
		{
		}

		public void Dispose()
		{
		}
	}
}
