/*
 * Builds the Sweet main window and holds the one loaded script that its menus, plug-ins and
 * dialogs work on. Opening a project goes through CloseProject, loads a ScriptModel, then hands it
 * to the project tree and every plug-in; closing undoes those steps and clears LoadedScript, which
 * the dialog helpers check before showing anything. Long jobs run through RunAsyncWithProgress,
 * which disables the window until a BackgroundWorker finishes, and the tool bar applies font
 * styles to whichever text box SetToolBarStates last reported.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL.ConversationScriptWriterView;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Exporter;
using RENNOTIX.Apps.Sweet.SweetDLL.Plugin;
using RENNOTIX.Apps.Sweet.SweetDLL.SearchView;
using RENNOTIX.Apps.Sweet.WinFormsUI.Docking;

namespace RENNOTIX.Apps.Sweet.SweetDLL
{
	/// <summary>
	/// The Sweet main window: the project tree docked on the left, conversation views on the right,
	/// menus (with one entry per plug-in), a tool bar for the script page and a status bar.
	/// </summary>
	public class MainForm : Form
	{
		/// <summary>
		/// The main window of this process; set when it is made.
		/// </summary>
		public static MainForm mainForm;

		/// <summary>
		/// A job for RunAsyncWithProgress: the work (run on a BackgroundWorker that reports
		/// progress) and how the progress window looks.
		/// </summary>
		public class AsyncWorkerData
		{
			public DoWorkEventHandler Work;
			public ProgressBarStyle Style = ProgressBarStyle.Marquee;
			public string Text = string.Empty;
			public int Maximum = 100;
			public bool CanCancel;
			public string CancelButtonText = "Cancel";
			public Action CancelAction;
			/// <summary>Run on the UI thread when the work has finished.</summary>
			public Action OnCompletionAction;
		}

		readonly DockPanel explorerDockPanel = new DockPanel();
		readonly DockPanel documentDockPanel = new DockPanel();
		readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel();
		readonly ToolStripButton boldButton = new ToolStripButton("B") { CheckOnClick = true };
		readonly ToolStripButton italicButton = new ToolStripButton("I") { CheckOnClick = true };
		readonly ToolStripButton underlineButton = new ToolStripButton("U") { CheckOnClick = true };
		readonly ToolStripMenuItem pluginsMenu = new ToolStripMenuItem("&Plug-ins");
		RichTextBox toolBarTextBox;
		ConversationSearcher searcher;
		SearchListView findResults;

		public MainForm()
		{
			// The static field points at the last MainForm constructed.
			mainForm = this;
			PluginArguments = ReadPluginArguments(Environment.GetCommandLineArgs());
			Text = "Sweet";
			Size = new Size(1200, 800);

			var split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
			// Applied once the window has its size; with Panel1 fixed, the explorer then keeps its
			// 300 pixels when the window is resized.
			Load += (s, e) => split.SplitterDistance = 300;
			explorerDockPanel.Dock = DockStyle.Fill;
			documentDockPanel.Dock = DockStyle.Fill;
			split.Panel1.Controls.Add(explorerDockPanel);
			split.Panel2.Controls.Add(documentDockPanel);
			Controls.Add(split);

			var toolBar = new ToolStrip();
			toolBar.Items.AddRange(new ToolStripItem[] { boldButton, italicButton, underlineButton });
			// All three buttons rebuild the style from all three checked states, so one handler
			// serves each.
			boldButton.Click += (s, e) => ApplyFontStyle();
			italicButton.Click += (s, e) => ApplyFontStyle();
			underlineButton.Click += (s, e) => ApplyFontStyle();
			Controls.Add(toolBar);

			var statusBar = new StatusStrip();
			statusBar.Items.Add(statusLabel);
			Controls.Add(statusBar);

			var fileMenu = new ToolStripMenuItem("&File");
			fileMenu.DropDownItems.Add("&Open Project...", null, (s, e) => OpenProjectWithDialog());
			fileMenu.DropDownItems.Add("&Save", null, (s, e) => SaveScriptAsync());
			fileMenu.DropDownItems.Add("&Close Project", null, (s, e) => CloseProject());
			fileMenu.DropDownItems.Add("E&xit", null, (s, e) => Close());
			var editMenu = new ToolStripMenuItem("&Edit");
			// Undo and redo act on the conversation of the active view and do nothing when none is
			// active.
			editMenu.DropDownItems.Add("&Undo", null, (s, e) => { if (ViewManager.ActiveConversation != null) ViewManager.ActiveConversation.Undo(); });
			editMenu.DropDownItems.Add("&Redo", null, (s, e) => { if (ViewManager.ActiveConversation != null) ViewManager.ActiveConversation.Redo(); });
			editMenu.DropDownItems.Add("&Find in Conversations...", null, (s, e) => FindInConversations());
			var toolsMenu = new ToolStripMenuItem("&Tools");
			toolsMenu.DropDownItems.Add("&Actor Database...", null, (s, e) => ShowActorDatabase());
			toolsMenu.DropDownItems.Add("Export to &Excel...", null, (s, e) => ShowExportWindow(window => window.InitExcelExport()));
			toolsMenu.DropDownItems.Add("Export to &Word per Actor...", null, (s, e) => ShowDialogForScript(new WordExportPerActor(this)));
			toolsMenu.DropDownItems.Add("Export to Word per &Character...", null, (s, e) => ShowDialogForScript(new WordExportPerCharacter(this)));
			toolsMenu.DropDownItems.Add("&Recording Stats...", null, (s, e) => ShowExportWindow(window => window.InitRecordingStats()));
			toolsMenu.DropDownItems.Add("Find &Missing Sound Files...", null, (s, e) => ShowExportWindow(window => window.InitReportForAudioFiles(null, null, null)));
			foreach (var plugin in SweetPluginFactory.Plugins)
			{
				// Each menu item captures its own plug-in host and shows the plug-in's description
				// as its tooltip.
				var host = plugin;
				var item = pluginsMenu.DropDownItems.Add(host.Name, null, (s, e) => RunPlugin(host));
				item.ToolTipText = host.Description;
			}
			var menu = new MenuStrip();
			menu.Items.AddRange(new ToolStripItem[] { fileMenu, editMenu, toolsMenu, pluginsMenu });
			MainMenuStrip = menu;
			// In WinForms later-added controls dock first, so the menu sits above the tool bar and
			// the fill split takes the space that is left.
			Controls.Add(menu);

			// The view manager is made before the explorer because the explorer is built on it;
			// CurrentViewChanged keeps the tree selection in step with the active view.
			ViewManager = new ViewManager.ViewManager(this, documentDockPanel);
			ViewManager.CurrentViewChanged += CurrentViewChanged;
			SolutionExplorer = new SolutionExplorer.SolutionExplorer(ViewManager);
			SolutionExplorer.TabText = "Project";
			SolutionExplorer.Show(explorerDockPanel);
		}

		public ScriptModel LoadedScript { get; private set; }

		/// <summary>
		/// The arguments handed to argument plug-ins run from the menu: one entry for each
		/// <c>-pluginArg="/name=value"</c> of the command line.
		/// </summary>
		public StringDictionary PluginArguments { get; private set; }

		/// <summary>
		/// Example: -pluginArg="/lang=de" becomes the pair lang=de, stored as key lang with value
		/// de. Surrounding quotes and leading slashes are trimmed; a pair without '=' or with an
		/// empty name (equals at 0) is skipped, a repeated name keeps the last value, and
		/// StringDictionary keys are case-insensitive.
		/// </summary>
		static StringDictionary ReadPluginArguments(string[] commandLine)
		{
			const string option = "-pluginArg=";
			var arguments = new StringDictionary();
			foreach (var arg in commandLine)
			{
				if (!arg.StartsWith(option, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				string pair = arg.Substring(option.Length).Trim('"').TrimStart('/');
				int equals = pair.IndexOf('=');
				if (equals > 0)
				{
					arguments[pair.Substring(0, equals)] = pair.Substring(equals + 1);
				}
			}
			return arguments;
		}

		void RunPlugin(SweetPluginHost host)
		{
			// Only plug-ins that take arguments receive the command-line pairs before running.
			var argumentPlugin = host.CastToArgumentPlugin();
			if (argumentPlugin != null)
			{
				argumentPlugin.SetArguments(PluginArguments);
			}
			host.Execute();
		}

		/// <summary>
		/// Shows a dialog that works on the loaded script; without a project it is not shown.
		/// </summary>
		void ShowDialogForScript(Form dialog)
		{
			// The dialog is disposed even when no project is loaded and it is never shown.
			using (dialog)
			{
				if (LoadedScript != null)
				{
					dialog.ShowDialog(this);
				}
			}
		}

		void ShowExportWindow(Action<ExportWindow> init)
		{
			var window = new ExportWindow(this);
			init(window);
			ShowDialogForScript(window);
		}

		void ShowActorDatabase()
		{
			// Without a project the window is made but not initialised; ShowDialogForScript then
			// disposes it without showing it.
			var window = new ActorDatabase.ActorDBWindow();
			if (LoadedScript != null)
			{
				window.Init(LoadedScript);
			}
			ShowDialogForScript(window);
		}

		/// <summary>
		/// Searches the translations of the conversations chosen in the export window for a text and
		/// lists the lines found in the "Find Results" tab.
		/// </summary>
		void FindInConversations()
		{
			// Handed to the export window below and later given to the searcher as its custom
			// selection.
			var conversations = new List<ConversationModel>();
			using (var window = new ExportWindow(this))
			{
				window.InitSpecificSearchLocation(conversations);
				if (LoadedScript == null || window.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
			}
			// No existing names are passed, so the dialog only refuses empty text.
			using (var dialog = new NameDialog.NameDialog(new string[0]) { Text = "Find what" })
			{
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				// The searcher and its result tab are made on first use and reused; CloseProject
				// drops the tab, so the next search makes both again.
				if (findResults == null)
				{
					searcher = new ConversationSearcher(this);
					findResults = new SearchListView(this, searcher);
				}
				searcher.SearchString = dialog.NewName;
				searcher.ConversationType = "Custom selection";
				searcher.SpecificSearchConversations = conversations;
				searcher.ColumnsName.Clear();
				searcher.ColumnsName.AddRange(LoadedScript.SupportedLanguages.Values);
				// Columns are named after the script's languages; the tab is re-initialised after
				// they are set and before Search runs.
				findResults.Uninit();
				findResults.Init();
				findResults.Show(documentDockPanel);
				searcher.Search();
			}
		}

		public ViewManager.ViewManager ViewManager { get; private set; }

		public SolutionExplorer.SolutionExplorer SolutionExplorer { get; private set; }

		/// <summary>
		/// Closes any open project and opens the .sweet project file at path; load issues are shown.
		/// </summary>
		public void OpenProject(string path)
		{
			// Closing first means a failed load leaves no project open: LoadedScript stays null.
			CloseProject();
			var issues = new ErrorList();
			try
			{
				// Only IO, XML and access errors are turned into issues; any other exception from
				// loading propagates to the caller.
				LoadedScript = new ScriptModel(path, issues);
			}
			catch (Exception e) when (e is IOException || e is System.Xml.XmlException || e is UnauthorizedAccessException)
			{
				issues.Add("Unable to open " + path + ": " + e.Message);
			}
			if (LoadedScript != null)
			{
				SolutionExplorer.Setup(LoadedScript);
				foreach (var plugin in SweetPluginFactory.Plugins)
				{
					plugin.SetScript(LoadedScript);
				}
				Text = "Sweet - " + LoadedScript.Name;
				SetStatusBarText("Opened " + path);
			}
			// Issues are shown whether or not the script loaded, covering both load problems and
			// an open failure.
			issues.ShowIfNonEmpty("There were issues loading " + path);
		}

		public void CloseProject()
		{
			if (LoadedScript == null)
			{
				return;
			}
			// Views close before the tree and the plug-ins let go of the script, and LoadedScript
			// is cleared last.
			ViewManager.CloseAllViews();
			if (findResults != null)
			{
				findResults.Close();
				findResults = null;
			}
			SolutionExplorer.Teardown();
			foreach (var plugin in SweetPluginFactory.Plugins)
			{
				plugin.SetScript(null);
			}
			LoadedScript = null;
			Text = "Sweet";
		}

		void OpenProjectWithDialog()
		{
			using (var dialog = new OpenFileDialog { Filter = "Sweet project (*" + Constants.SweetSolutionFileExtension + ")|*" + Constants.SweetSolutionFileExtension })
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					OpenProject(dialog.FileName);
				}
			}
		}

		/// <summary>
		/// Writes the project file and the modified conversations in the background.
		/// </summary>
		public Task SaveScriptAsync()
		{
			if (LoadedScript == null)
			{
				// Without a project an already completed task is returned, so callers can await
				// the result either way.
				return Task.FromResult(0);
			}
			SetStatusBarText("Saving...");
			var task = LoadedScript.SaveToFileAsync(null);
			// The continuation runs on the caller's synchronization context, so this must be
			// called from the UI thread for the status label update; a fault shows the innermost
			// exception's message.
			task.ContinueWith(t => SetStatusBarText(t.IsFaulted ? "Save failed: " + t.Exception.GetBaseException().Message : "Saved"),
				TaskScheduler.FromCurrentSynchronizationContext());
			return task;
		}

		public void SetStatusBarText(string text)
		{
			statusLabel.Text = text;
		}

		/// <summary>
		/// Shows the font style of the text box the script page is editing on the tool bar.
		/// </summary>
		public void SetToolBarStates(DialogItemScriptWriterView di, RichTextBox tb, Font selectedFont)
		{
			// The text box is remembered for ApplyFontStyle; a null font leaves all three buttons
			// unchecked.
			toolBarTextBox = tb;
			bool hasFont = selectedFont != null;
			boldButton.Checked = hasFont && selectedFont.Bold;
			italicButton.Checked = hasFont && selectedFont.Italic;
			underlineButton.Checked = hasFont && selectedFont.Underline;
		}

		void ApplyFontStyle()
		{
			// RichTextBox reports a null SelectionFont when the selection mixes fonts, and the
			// style is then left alone.
			if (toolBarTextBox == null || toolBarTextBox.SelectionFont == null)
			{
				return;
			}
			// Regular is zero, so it drops out of the OR: bold and underline checked gives Bold |
			// Underline.
			var style = (boldButton.Checked ? FontStyle.Bold : FontStyle.Regular)
				| (italicButton.Checked ? FontStyle.Italic : FontStyle.Regular)
				| (underlineButton.Checked ? FontStyle.Underline : FontStyle.Regular);
			toolBarTextBox.SelectionFont = new Font(toolBarTextBox.SelectionFont, style);
		}

		/// <summary>
		/// Selects the conversation of the current view (or the one given as sender) in the project tree.
		/// </summary>
		public void CurrentViewChanged(object sender, EventArgs e)
		{
			// Nothing is selected while there is no conversation or the tree has no root node.
			var conversation = sender as ConversationModel ?? ViewManager.ActiveConversation;
			if (conversation != null && SolutionExplorer.RootTreeNode != null)
			{
				SolutionExplorer.ChangeCurrentNode(conversation, SolutionExplorer.RootTreeNode.Nodes);
			}
		}

		public void RefreshSolutionExplorerForOneFile(string fullPath)
		{
			SolutionExplorer.RefreshP4IconForOneFile(fullPath);
		}

		public void RunAsyncWithProgress(DoWorkEventHandler work, ProgressBarStyle style, string text, int maximum,
			bool canCancel = false, string cancelButtonText = "Cancel", Action cancelAction = null, Action onCompletionAction = null)
		{
			RunAsyncWithProgress(new AsyncWorkerData
			{
				Work = work,
				Style = style,
				Text = text,
				Maximum = maximum,
				CanCancel = canCancel,
				CancelButtonText = cancelButtonText,
				CancelAction = cancelAction,
				OnCompletionAction = onCompletionAction,
			});
		}

		/// <summary>
		/// Runs the work on a BackgroundWorker while a modal progress window shows its progress;
		/// the main window is disabled meanwhile.
		/// </summary>
		public void RunAsyncWithProgress(AsyncWorkerData data)
		{
			var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = data.CanCancel };
			var progressForm = new ProgressBarForm { Text = data.Text };
			progressForm.ProgressBar.Style = data.Style;
			// The maximum is at least 1, so a zero or negative Maximum still gives a usable bar.
			progressForm.ProgressBar.Maximum = Math.Max(1, data.Maximum);
			if (data.CanCancel)
			{
				progressForm.AddCancelButton(data.CancelButtonText);
			}
			progressForm.CancelClicked += (s, e) =>
			{
				// CancelAsync only sets CancellationPending; the work itself must check it and
				// stop.
				worker.CancelAsync();
				if (data.CancelAction != null)
				{
					data.CancelAction();
				}
			};
			worker.DoWork += data.Work;
			// When the worker is started from the UI thread, its progress and completion events
			// run on that thread and may touch the forms.
			worker.ProgressChanged += (s, e) => progressForm.SetProgress(e.ProgressPercentage);
			worker.RunWorkerCompleted += (s, e) =>
			{
				progressForm.Close();
				// The window is enabled again before any error box or completion action, so both
				// run with it usable; an exception thrown by the work arrives here as e.Error.
				Enabled = true;
				if (e.Error != null)
				{
					MessageBox.Show(this, e.Error.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				if (data.OnCompletionAction != null)
				{
					data.OnCompletionAction();
				}
			};
			// Disabling the main window while the progress window is shown non-modally keeps the
			// user out until completion.
			Enabled = false;
			progressForm.Show(this);
			worker.RunWorkerAsync();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (LoadedScript != null && LoadedScript.NeedsToBeSaved)
			{
				// Cancel keeps the window open, Yes saves synchronously before closing, and No
				// closes without saving.
				var answer = MessageBox.Show(this, "Save changes to " + LoadedScript.Name + "?", "Sweet", MessageBoxButtons.YesNoCancel);
				if (answer == DialogResult.Cancel)
				{
					e.Cancel = true;
					return;
				}
				if (answer == DialogResult.Yes)
				{
					LoadedScript.SaveToFile(null, 0);
				}
			}
			base.OnFormClosing(e);
		}
	}
}
