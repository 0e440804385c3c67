/*
 * Places a brick graph view model over a WinForms GraphControl inside a WPF tool window and
 * connects both to the editor's DOM service. Show starts following the editor: it looks up the
 * service, subscribes to document and scene changes, and hands over the current scene. Hide only
 * unsubscribes. The tool bar's check boxes and buttons forward to the view model, graph selection
 * drives the highlighting of connections, and every rebuild refreshes the counts text. Dispose
 * hides the window, detaches the two handlers the constructor attached, and disposes the view
 * model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Apps.Editor.View.BrickGraph
{
    /// <summary>
    /// The brick graph tool window: a WPF tool bar (search, filters, rebuild) above the WinForms
    /// graph control, showing the bricks of the current scene.
    /// </summary>
    public partial class BrickGraphWindow : UserControl, IWpfToolWindow
    {
        /// <summary>
        /// The fixed pixel height that SetupWinForms gives the WPF host, so the tool bar has to fit
        /// in it.
        /// </summary>
        private const int TOOLBAR_HEIGHT = 28;

        private readonly GraphControl graphControl;
        private readonly BrickGraphViewModel viewModel;
        private IDOMService domService;

        public BrickGraphWindow(GraphControl graphControl_)
        {
            graphControl = graphControl_;
            // Created before InitializeComponent because the XAML event handlers below dereference
            // viewModel, and they could run while the controls are being initialised.
            viewModel = new BrickGraphViewModel(graphControl);

            InitializeComponent();

            graphControl.SelectionChanged += OnGraphSelectionChanged;
            viewModel.RebuiltHandler += UpdateCounts;
        }

        /// <summary>
        /// The graph control is WinForms: it goes straight into the tool window below the WPF
        /// host, which keeps only the height of the tool bar.
        /// </summary>
        public void SetupWinForms(WpfToolWindow<BrickGraphWindow> toolWindow)
        {
            toolWindow.HostControl.Dock = System.Windows.Forms.DockStyle.Top;
            toolWindow.HostControl.Height = TOOLBAR_HEIGHT;

            graphControl.Dock = System.Windows.Forms.DockStyle.Fill;
            toolWindow.Controls.Add(graphControl);
            // Fill docking is laid out last, after the tool bar took its place at the top.
            graphControl.BringToFront();
        }

        #region IWpfToolWindow implementation

        public string Title
        {
            get { return "Brick Graph"; }
        }

        public void Show()
        {
            // Show and Hide are meant to alternate: each Show adds these handlers once more, and
            // only Hide takes them off.
            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            domService.CurrentDocumentChanged += OnCurrentDocumentChanged;
            domService.SceneChanged += OnSceneChanged;

            viewModel.Show();
            // The current scene is handed over right away, because the two events report only
            // later changes.
            viewModel.SetScene(domService.CurrentScene);
        }

        public void Hide()
        {
            // The null check turns Hide into a no-op when Show never ran or Hide has already run,
            // which lets Dispose call it unconditionally.
            if (domService != null)
            {
                domService.CurrentDocumentChanged -= OnCurrentDocumentChanged;
                domService.SceneChanged -= OnSceneChanged;
                domService = null;
            }
        }

        public void Dispose()
        {
            Hide();
            graphControl.SelectionChanged -= OnGraphSelectionChanged;
            viewModel.RebuiltHandler -= UpdateCounts;
            viewModel.Dispose();
        }

        /// <summary>
        /// Only settings that are present are applied; a missing key leaves the check box as it
        /// was. The values are written to the check boxes, not to the view model, so they reach the
        /// view model through the change handlers below.
        /// </summary>
        public void LoadSettings(string prefix, IUserSettings settings)
        {
            bool value;
            if (settings.TryGetSetting(prefix + "ShowGlobalBricks", out value))
                ShowGlobalBricksCheckBox.IsChecked = value;
            if (settings.TryGetSetting(prefix + "FilterTestBricks", out value))
                FilterTestBricksCheckBox.IsChecked = value;
            if (settings.TryGetSetting(prefix + "FilterCommonGlobalReferences", out value))
                FilterCommonGlobalReferencesCheckBox.IsChecked = value;
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
            // Saves the view model's values rather than the check boxes', under the same prefixed
            // keys that LoadSettings reads.
            settings.SetUserSetting(prefix + "ShowGlobalBricks", viewModel.ShowGlobalBricks);
            settings.SetUserSetting(prefix + "FilterTestBricks", viewModel.FilterTestBricks);
            settings.SetUserSetting(prefix + "FilterCommonGlobalReferences", viewModel.FilterCommonGlobalReferences);
        }

        #endregion

        #region Event handlers

        private void OnCurrentDocumentChanged(IEntityDocument newCurrentDocument)
        {
            // A missing document passes a null scene to the view model.
            viewModel.SetScene(newCurrentDocument != null ? newCurrentDocument.SceneEntity : null);
        }

        private void OnSceneChanged(Scene currentScene)
        {
            viewModel.SetScene(currentScene);
        }

        /* The connections into and out of the selected bricks are highlighted. */
        private void OnGraphSelectionChanged(object sender, System.EventArgs e)
        {
            // BeginUpdate and EndUpdate wrap the reset and every highlight, so the control takes
            // them as one update. ToList snapshots the selection before the loop. With two bricks
            // selected, for example, the old highlights are cleared once and then the connections
            // into and out of both bricks are highlighted.
            graphControl.BeginUpdate();
            viewModel.ResetHighlights();
            foreach (var element in graphControl.SelectedElements.ToList())
            {
                viewModel.HighlightConnectionsTo(element);
                viewModel.HighlightConnectionsFrom(element);
            }
            graphControl.EndUpdate();
        }

        private void UpdateCounts()
        {
            // Runs after every rebuild through RebuiltHandler and produces text such as "12 scene
            // bricks, 3 global bricks".
            CountsTextBlock.Text = string.Format("{0} scene bricks, {1} global bricks", viewModel.NumSceneBricks, viewModel.NumGlobalBricks);
        }

        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.SearchBricks(SearchTextBox.Text);
        }

        private void ShowGlobalBricks_OnChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, and "== true" maps the indeterminate null to false.
            // The comparison skips the set when the view model already holds the value. The two
            // handlers below follow the same pattern.
            bool value = ShowGlobalBricksCheckBox.IsChecked == true;
            if (viewModel.ShowGlobalBricks != value)
                viewModel.ShowGlobalBricks = value;
        }

        private void FilterTestBricks_OnChanged(object sender, RoutedEventArgs e)
        {
            bool value = FilterTestBricksCheckBox.IsChecked == true;
            if (viewModel.FilterTestBricks != value)
                viewModel.FilterTestBricks = value;
        }

        private void FilterCommonGlobalReferences_OnChanged(object sender, RoutedEventArgs e)
        {
            bool value = FilterCommonGlobalReferencesCheckBox.IsChecked == true;
            if (viewModel.FilterCommonGlobalReferences != value)
                viewModel.FilterCommonGlobalReferences = value;
        }

        private void Rebuild_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.Rebuild();
        }

        private void ResetPositions_OnClick(object sender, RoutedEventArgs e)
        {
            // Positions are reset first, and the following Rebuild is what shows the result.
            viewModel.ResetPositions();
            viewModel.Rebuild();
        }

        #endregion
    }
}
