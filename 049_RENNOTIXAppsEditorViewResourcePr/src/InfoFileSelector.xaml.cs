/*
 * A WPF control that lets the user choose where resource profiling data comes from: nowhere, the
 * live editor, a build from BuildList filtered by scene, or custom files given as a
 * semicolon-separated list. The choice is published through the SnapshotSelection dependency
 * property as an ISnapshotSelection, and two shared instances stand for "none" and "live". On
 * Loaded, the radio buttons and inputs are set from the incoming selection. Only after that do the
 * change handlers of the radio buttons, combo boxes and text box run UpdateBuildPath, which
 * rebuilds the selection and writes it back when it differs.
 */
namespace RENNOTIX.Apps.Editor.View.ResourceProfiler;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.WPF.UIUtility;
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Forms = System.Windows.Forms;

/// <summary>
/// Interaction logic for InfoFileSelector.xaml
/// </summary>
internal sealed partial class InfoFileSelector : UserControl
{
    #region Constants
    private const string LIVE_BUILD_PATH = "(Live)";
    #endregion
    #region Statics
    /// <summary>
    /// These instances are recognised by reference in the Is… helpers, so callers must pass these
    /// exact objects rather than new ones.
    /// </summary>
    public static readonly ISnapshotSelection NO_SNAPSHOT_SELECTION   = new EmptySnapshotSelection();    
    public static readonly ISnapshotSelection LIVE_SNAPSHOT_SELECTION = new LiveSnapshotSelection();

    #endregion
    #region Fields
    public static readonly DependencyProperty HeaderProperty            = DependencyProperty.Register("Header",            typeof(string),            typeof(InfoFileSelector));
    public static readonly DependencyProperty BuildListProperty         = DependencyProperty.Register("BuildList",         typeof(BuildList),         typeof(InfoFileSelector));
    public static readonly DependencyProperty SnapshotSelectionProperty = DependencyProperty.Register("SnapshotSelection", typeof(ISnapshotSelection), typeof(InfoFileSelector));
    #endregion
    #region Fields
    /// <summary>
    /// False until Loaded finishes, so UpdateBuildPath ignores the change events raised while the
    /// controls are being set from the incoming selection.
    /// </summary>
    private bool guiInitializedFromBuildPath;
    #endregion
    #region Construction
    public InfoFileSelector()
    {
        InitializeComponent();
        AutoComplete.SetShellAutoCompletion(fileNameTextBox, AutoComplete.AutoCompleteFlags.FileSystem);
    }
    #endregion
    #region Static Methods
    public static bool IsNoSnapshotSelection(ISnapshotSelection snapshotSelection)
    {
        // Uses reference equality with the shared instance.
        return snapshotSelection == InfoFileSelector.NO_SNAPSHOT_SELECTION;
    }

    public static bool IsLiveSnapshotSelection(ISnapshotSelection snapshotSelection)
    {
        return snapshotSelection == InfoFileSelector.LIVE_SNAPSHOT_SELECTION;
    }

    public static bool IsInvalidSnapshotSelection(ISnapshotSelection snapshotSelection)
    {
        // Uses a type test, so any InvalidSnapshotSelection instance counts, whatever its paths.
        return snapshotSelection is InvalidSnapshotSelection;
    }
    #endregion
    #region Public Properties
    public string Header
    {
        get { return (string)GetValue(HeaderProperty); }
        set { SetValue(HeaderProperty, value); }
    }

    public BuildList BuildList
    {
        get { return (BuildList)GetValue(BuildListProperty); }
        set { SetValue(BuildListProperty, value); }
    }

    public ISnapshotSelection SnapshotSelection
    {
        get { return (ISnapshotSelection)GetValue(SnapshotSelectionProperty); }
        set { SetValue(SnapshotSelectionProperty, value); }
    }
    #endregion
    #region Implementation
    private class EmptySnapshotSelection : ISnapshotSelection
    {
        public IEnumerable<string> Paths
        {
            get { return new string[0]; }
        }
    }

    private class LiveSnapshotSelection : ISnapshotSelection
    {
        public IEnumerable<string> Paths
        {
            // The live selection reports the single path "(Live)".
            get { return new string[] { LIVE_BUILD_PATH }; }
        }
    }
    #endregion
    #region File Paths
    public static IEnumerable<string> GetPaths(string text)
    {
        // Empty entries are dropped, so "a.info;;b.info" gives two paths and an empty string gives
        // none.
        return text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
    }
    #endregion

    private void infoFileSelector_Loaded(object sender, RoutedEventArgs e)
    {
        ISnapshotSelection snapshotSelection = SnapshotSelection;

        if(!IsNoSnapshotSelection(snapshotSelection))
        {
            BuildInfo buildInfo;
            // A build is restored only if it is a BuildInfo still present in BuildList; any other
            // selection falls through to the live check and then to custom, where its paths are
            // joined back into the text box.
            if ((buildInfo = snapshotSelection as BuildInfo) != null && BuildList != null && this.BuildList.Builds.Contains(buildInfo))
            {
                this.nightlyBuildRadioButton.IsChecked = true;
                // The scene is set before the build because changing the scene refreshes the
                // filtered view that supplies the build list.
                this.nighlyBuildSceneComboBox.SelectedItem = SceneName.GetResourceIDFromSceneName(buildInfo.SceneName);
                this.nighlyBuildComboBox.SelectedItem = buildInfo;
            }
            else if (IsLiveSnapshotSelection(snapshotSelection))
            {
                this.liveRadioButton.IsChecked = true;
            }
            else
            {
                this.customRadioButton.IsChecked    = true;
                this.fileNameTextBox.Text           = StringUtil.Join(";", snapshotSelection.Paths);
            }
        }
        else
        {
            this.noneRadioButton.IsChecked = true;
        }

        // Set last, so the handlers triggered by the assignments above return early and do not
        // overwrite SnapshotSelection.
        guiInitializedFromBuildPath = true;
    }


    private void viewSource_Filter(object sender, FilterEventArgs e)
    {
        BuildInfo buildInfo = (BuildInfo)e.Item;

        ResourceID sceneResourceID;
        // With no scene selected, every build is hidden.
        if ((sceneResourceID = (ResourceID)this.nighlyBuildSceneComboBox.SelectedItem) == null)
        {
            e.Accepted = false;
            return;
        }

        // A build is shown only when its scene name matches the name derived from the selected
        // scene's resource ID.
        e.Accepted = buildInfo.SceneName == SceneName.GetSceneNameFromResourceID(sceneResourceID);
    }

    private void browseButton_Click(object sender, RoutedEventArgs e)
    {
        using(Forms.OpenFileDialog dialog = new Forms.OpenFileDialog())
        {
            dialog.CheckPathExists                  = true;
            dialog.CheckFileExists                  = true;
            dialog.SupportMultiDottedExtensions     = true;
            dialog.Multiselect                      = true;
            dialog.Filter                           = "Resource graph (*.info;*.info.gz)|*.info;*.info.gz|Memory tracker snapshot (*.mtsnapshot;*.mtsnapshot.gz)|*.mtsnapshot;*.mtsnapshot.gz";
            // FilterIndex is one-based, so 2 preselects the memory tracker snapshot filter.
            dialog.FilterIndex                      = 2;
            dialog.Title                            = "Select resource profiling information document...";
            // dialog_FileOk validates the chosen files and can keep the dialog open.
            dialog.FileOk                           += dialog_FileOk;
            if (dialog.ShowDialog(new OwnerWindowAdapter(this)) == Forms.DialogResult.Cancel)
                return;

            // Writing the text raises TextChanged, which updates the selection through
            // UpdateBuildPath.
            this.fileNameTextBox.Text = StringUtil.Join(";", dialog.FileNames);
        }
    }

    private void dialog_FileOk(object sender, CancelEventArgs e)
    {
        Forms.OpenFileDialog openFileDialog = (Forms.OpenFileDialog)sender;
        ValidationResult validationResult;
        // Only the validation result is used here; the selection itself is built later by
        // UpdateBuildPath from the text box.
        SnapshotSelectionConverter.CreateCustomSelection(openFileDialog.FileNames, out validationResult);
        if(!validationResult.IsValid)
        {
            Forms.MessageBox.Show(new OwnerWindowAdapter(this), validationResult.ErrorContent.ToString(), "Warning", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Exclamation);
            // Cancelling FileOk keeps the dialog open so the user can pick other files.
            e.Cancel = true;
        }
    }

    #region Event Handler SelectNightlyBuild.

    /// <summary>
    /// Make sure that the combo box always has a selection unless it's empty.
    /// </summary>
    private void nighlyBuildComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (this.nighlyBuildComboBox.SelectedIndex == -1 && this.nighlyBuildComboBox.Items.Count > 0)
            this.nighlyBuildComboBox.SelectedIndex = 0;
        // Runs after the default is applied, so the published selection follows the corrected
        // index.
        UpdateBuildPath();
    }

    private void nighlyBuildSceneComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Applies the same first-item default as the build combo box before the view is
        // re-filtered for the new scene.
        if (this.nighlyBuildComboBox.SelectedIndex == -1 && this.nighlyBuildComboBox.Items.Count > 0)
            this.nighlyBuildComboBox.SelectedIndex = 0;
        // Refresh re-runs viewSource_Filter so that only builds of the newly chosen scene are
        // listed.
        CollectionViewSource viewSource = (CollectionViewSource)(this.Resources["viewSource"]);
        if (viewSource.View != null)
            viewSource.View.Refresh();
    }
    #endregion

    #region Event Handlers.
    private void liveRadioButton_Checked(object sender, RoutedEventArgs e)
    {
        UpdateBuildPath();
    }

    private void nightlyBuildRadioButton_Checked(object sender, RoutedEventArgs e)
    {
        UpdateBuildPath();
    }

    private void customRadioButton_Checked(object sender, RoutedEventArgs e)
    {
        UpdateBuildPath();
    }

    private void noneRadioButton_Checked(object sender, RoutedEventArgs e)
    {
        UpdateBuildPath();
    }

    private void fileNameTextBox_TextChanged(object sender, EventArgs e)
    {
        UpdateBuildPath();
    }
    #endregion

    #region Helpers.
    private IEnumerable<string> GetPaths()
    {
        return GetPaths(fileNameTextBox.Text);
    }

    private void UpdateBuildPath()
    {
        if(!guiInitializedFromBuildPath)
            return;

        // Starts from the current value, so when no branch applies (for example, build mode with
        // no build selected) the selection is left unchanged.
        ISnapshotSelection snapshotSelection = SnapshotSelection;

        ValidationResult validationResult;

        if(this.liveRadioButton.IsChecked==true)
        {
            snapshotSelection = LIVE_SNAPSHOT_SELECTION;
        }
        else if(this.nightlyBuildRadioButton.IsChecked == true && nighlyBuildComboBox.SelectedItem != null)
        {
            snapshotSelection = (BuildInfo)nighlyBuildComboBox.SelectedItem;
        }
        else if(customRadioButton.IsChecked == true)
        {
            // The selection is taken whatever the validation outcome; the label only shows or
            // hides the error text.
            snapshotSelection = SnapshotSelectionConverter.CreateCustomSelection(GetPaths(), out validationResult);
            
            if (validationResult.IsValid)
            {
                customValidationLabel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                customValidationLabel.Content = validationResult.ErrorContent;
                customValidationLabel.Visibility = System.Windows.Visibility.Visible;
            }

        }
        else if(noneRadioButton.IsChecked == true)
        {
            snapshotSelection = InfoFileSelector.NO_SNAPSHOT_SELECTION;
        }

        // Assigned only on change, so listeners are not notified for an identical selection.
        if(this.SnapshotSelection != snapshotSelection)
            this.SnapshotSelection = snapshotSelection;
    }
    #endregion
}
