using System.ComponentModel;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SceneSearchEngine;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Editor.SceneSearchService
{
    public sealed partial class SceneSearchWindow : DockWindow, IKeyboardShortcutScope
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        private Button clearButton;
        private Button saveSetupButton;
        private ComboBox setupNameCombo;
        private GroupBox locationsGroupBox;
        private SplitContainer splitContainer1;
        private TabControl panesTabControl;
        private TabPage simpleTabPage;
        private TabPage advancedTabPage;
        private TabPage expressionTabPage;
        private Panel panel1;
        private Panel panel2;
        private Button removeLocationsButton;
        private Button loadLocationsFromListButton;
        private Button addFolderButton;
        private Button addCurrentSceneButton;
        private ComboBox targetWindowCombo;
        private Button findButton;
        private SimplePane simplePane;
        private ExpressionPane expressionPane;
        private AdvancedPane advancedPane;
        private ListView locationsListView;
        private ColumnHeader locationColumnHeader;
        private Button addFilesButton;
        private ToolTip toolTip1;
        private ImageList locationsImageList;
        private Button deleteSetupButton;
        private Label label1;
        private CheckBox deepSearchCheckbox;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                DisposableUtil.DisposeAndNull(ref folderDialog);
                DisposableUtil.DisposeAndNull(ref openFileDialog);
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SceneSearchWindow));
            this.locationsImageList = new System.Windows.Forms.ImageList(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.setupNameCombo = new System.Windows.Forms.ComboBox();
            this.saveSetupButton = new System.Windows.Forms.Button();
            this.deleteSetupButton = new System.Windows.Forms.Button();
            this.addFilesButton = new System.Windows.Forms.Button();
            this.removeLocationsButton = new System.Windows.Forms.Button();
            this.loadLocationsFromListButton = new System.Windows.Forms.Button();
            this.addFolderButton = new System.Windows.Forms.Button();
            this.addCurrentSceneButton = new System.Windows.Forms.Button();
            this.clearButton = new System.Windows.Forms.Button();
            this.findButton = new System.Windows.Forms.Button();
            this.targetWindowCombo = new System.Windows.Forms.ComboBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panesTabControl = new System.Windows.Forms.TabControl();
            this.simpleTabPage = new System.Windows.Forms.TabPage();
            this.simplePane = new RENNOTIX.Editor.SceneSearchService.SimplePane();
            this.advancedTabPage = new System.Windows.Forms.TabPage();
            this.advancedPane = new RENNOTIX.Editor.SceneSearchService.AdvancedPane();
            this.expressionTabPage = new System.Windows.Forms.TabPage();
            this.expressionPane = new RENNOTIX.Editor.SceneSearchService.ExpressionPane();
            this.locationsGroupBox = new System.Windows.Forms.GroupBox();
            this.locationsListView = new System.Windows.Forms.ListView();
            this.locationColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.deepSearchCheckbox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panesTabControl.SuspendLayout();
            this.simpleTabPage.SuspendLayout();
            this.advancedTabPage.SuspendLayout();
            this.expressionTabPage.SuspendLayout();
            this.locationsGroupBox.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // locationsImageList
            // 
            this.locationsImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("locationsImageList.ImageStream")));
            this.locationsImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.locationsImageList.Images.SetKeyName(0, "CurrentScene");
            this.locationsImageList.Images.SetKeyName(1, "File");
            this.locationsImageList.Images.SetKeyName(2, "Folder");
            this.locationsImageList.Images.SetKeyName(3, "Include");
            // 
            // setupNameCombo
            // 
            this.setupNameCombo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.setupNameCombo.FormattingEnabled = true;
            this.setupNameCombo.Location = new System.Drawing.Point(5, 17);
            this.setupNameCombo.Name = "setupNameCombo";
            this.setupNameCombo.Size = new System.Drawing.Size(168, 21);
            this.setupNameCombo.Sorted = true;
            this.setupNameCombo.TabIndex = 0;
            this.toolTip1.SetToolTip(this.setupNameCombo, "Select a saved search or enter a new name for the current search");
            this.setupNameCombo.SelectedIndexChanged += new System.EventHandler(this.SetupNameComboSelectedIndexChanged);
            this.setupNameCombo.TextChanged += new System.EventHandler(this.SetupNameComboTextChanged);
            // 
            // saveSetupButton
            // 
            this.saveSetupButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.saveSetupButton.Enabled = false;
            this.saveSetupButton.Image = ((System.Drawing.Image)(resources.GetObject("saveSetupButton.Image")));
            this.saveSetupButton.Location = new System.Drawing.Point(177, 16);
            this.saveSetupButton.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.saveSetupButton.Name = "saveSetupButton";
            this.saveSetupButton.Size = new System.Drawing.Size(25, 23);
            this.saveSetupButton.TabIndex = 1;
            this.saveSetupButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.saveSetupButton, "Save Search");
            this.saveSetupButton.UseVisualStyleBackColor = true;
            this.saveSetupButton.Click += new System.EventHandler(this.SaveSetupButtonClick);
            // 
            // deleteSetupButton
            // 
            this.deleteSetupButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.deleteSetupButton.Enabled = false;
            this.deleteSetupButton.Image = ((System.Drawing.Image)(resources.GetObject("deleteSetupButton.Image")));
            this.deleteSetupButton.Location = new System.Drawing.Point(204, 16);
            this.deleteSetupButton.Name = "deleteSetupButton";
            this.deleteSetupButton.Size = new System.Drawing.Size(25, 23);
            this.deleteSetupButton.TabIndex = 2;
            this.deleteSetupButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.deleteSetupButton, "Delete current saved serach");
            this.deleteSetupButton.UseVisualStyleBackColor = true;
            this.deleteSetupButton.Click += new System.EventHandler(this.DeleteSetupButtonClick);
            // 
            // addFilesButton
            // 
            this.addFilesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.addFilesButton.Image = ((System.Drawing.Image)(resources.GetObject("addFilesButton.Image")));
            this.addFilesButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.addFilesButton.Location = new System.Drawing.Point(236, 6);
            this.addFilesButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.addFilesButton.Name = "addFilesButton";
            this.addFilesButton.Size = new System.Drawing.Size(107, 23);
            this.addFilesButton.TabIndex = 2;
            this.addFilesButton.Text = "Add files";
            this.toolTip1.SetToolTip(this.addFilesButton, "Add specific files from disc to search in");
            this.addFilesButton.UseVisualStyleBackColor = true;
            this.addFilesButton.Click += new System.EventHandler(this.AddFilesButtonClick);
            // 
            // removeLocationsButton
            // 
            this.removeLocationsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.removeLocationsButton.Enabled = false;
            this.removeLocationsButton.Image = ((System.Drawing.Image)(resources.GetObject("removeLocationsButton.Image")));
            this.removeLocationsButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.removeLocationsButton.Location = new System.Drawing.Point(352, 6);
            this.removeLocationsButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.removeLocationsButton.Name = "removeLocationsButton";
            this.removeLocationsButton.Size = new System.Drawing.Size(107, 23);
            this.removeLocationsButton.TabIndex = 3;
            this.removeLocationsButton.Text = "Remove";
            this.toolTip1.SetToolTip(this.removeLocationsButton, "Remove selected from search locations");
            this.removeLocationsButton.UseVisualStyleBackColor = true;
            this.removeLocationsButton.Click += new System.EventHandler(this.RemoveLocationsButtonClick);
            // 
            // loadLocationsFromListButton
            // 
            this.loadLocationsFromListButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.loadLocationsFromListButton.Location = new System.Drawing.Point(468, 6);
            this.loadLocationsFromListButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.loadLocationsFromListButton.Name = "loadLocationsFromListButton";
            this.loadLocationsFromListButton.Size = new System.Drawing.Size(117, 23);
            this.loadLocationsFromListButton.TabIndex = 4;
            this.loadLocationsFromListButton.Text = "Load from text file";
            this.toolTip1.SetToolTip(this.loadLocationsFromListButton, "Load list of resourceids from text file");
            this.loadLocationsFromListButton.UseVisualStyleBackColor = true;
            this.loadLocationsFromListButton.Click += new System.EventHandler(this.LoadLocationsFromListButtonClick);
            // 
            // addFolderButton
            // 
            this.addFolderButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.addFolderButton.Image = ((System.Drawing.Image)(resources.GetObject("addFolderButton.Image")));
            this.addFolderButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.addFolderButton.Location = new System.Drawing.Point(120, 6);
            this.addFolderButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.addFolderButton.Name = "addFolderButton";
            this.addFolderButton.Size = new System.Drawing.Size(107, 23);
            this.addFolderButton.TabIndex = 1;
            this.addFolderButton.Text = "Add folder";
            this.toolTip1.SetToolTip(this.addFolderButton, "Add specific folders from disc to search in");
            this.addFolderButton.UseVisualStyleBackColor = true;
            this.addFolderButton.Click += new System.EventHandler(this.AddFolderButtonClick);
            // 
            // addCurrentSceneButton
            // 
            this.addCurrentSceneButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.addCurrentSceneButton.Image = ((System.Drawing.Image)(resources.GetObject("addCurrentSceneButton.Image")));
            this.addCurrentSceneButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.addCurrentSceneButton.Location = new System.Drawing.Point(4, 6);
            this.addCurrentSceneButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.addCurrentSceneButton.Name = "addCurrentSceneButton";
            this.addCurrentSceneButton.Size = new System.Drawing.Size(107, 23);
            this.addCurrentSceneButton.TabIndex = 0;
            this.addCurrentSceneButton.Text = "Current scene";
            this.toolTip1.SetToolTip(this.addCurrentSceneButton, "Current loaded scene will part of the search");
            this.addCurrentSceneButton.UseVisualStyleBackColor = true;
            this.addCurrentSceneButton.Click += new System.EventHandler(this.AddCurrentSceneButtonClick);
            // 
            // clearButton
            // 
            this.clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.clearButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.clearButton.Location = new System.Drawing.Point(4, 45);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(107, 23);
            this.clearButton.TabIndex = 3;
            this.clearButton.Text = "Clear All";
            this.clearButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.clearButton, "Clears all fields in the Search view");
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.ClearButtonClick);
            // 
            // findButton
            // 
            this.findButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.findButton.Image = global::RENNOTIX.Editor.SceneSearchService.Properties.Resources.FindIcon;
            this.findButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.findButton.Location = new System.Drawing.Point(355, 45);
            this.findButton.Name = "findButton";
            this.findButton.Size = new System.Drawing.Size(107, 23);
            this.findButton.TabIndex = 5;
            this.findButton.Text = "&Search";
            this.findButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.findButton, "Start a search");
            this.findButton.Click += new System.EventHandler(this.FindButtonClick);
            // 
            // targetWindowCombo
            // 
            this.targetWindowCombo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.targetWindowCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.targetWindowCombo.FormattingEnabled = true;
            this.targetWindowCombo.Location = new System.Drawing.Point(238, 46);
            this.targetWindowCombo.Name = "targetWindowCombo";
            this.targetWindowCombo.Size = new System.Drawing.Size(107, 21);
            this.targetWindowCombo.TabIndex = 4;
            this.toolTip1.SetToolTip(this.targetWindowCombo, "List to output search to");
            this.targetWindowCombo.SelectedIndexChanged += new System.EventHandler(this.targetWindowCombo_SelectedIndexChanged);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.panesTabControl);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.locationsGroupBox);
            this.splitContainer1.Panel2.Controls.Add(this.panel1);
            this.splitContainer1.Panel2.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.splitContainer1.Size = new System.Drawing.Size(475, 440);
            this.splitContainer1.SplitterDistance = 192;
            this.splitContainer1.TabIndex = 5;
            this.splitContainer1.TabStop = false;
            // 
            // panesTabControl
            // 
            this.panesTabControl.Controls.Add(this.simpleTabPage);
            this.panesTabControl.Controls.Add(this.advancedTabPage);
            this.panesTabControl.Controls.Add(this.expressionTabPage);
            this.panesTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panesTabControl.Location = new System.Drawing.Point(0, 0);
            this.panesTabControl.Name = "panesTabControl";
            this.panesTabControl.SelectedIndex = 0;
            this.panesTabControl.Size = new System.Drawing.Size(475, 192);
            this.panesTabControl.TabIndex = 0;
            this.panesTabControl.SelectedIndexChanged += new System.EventHandler(this.panesTabControl_SelectedIndexChanged);
            // 
            // simpleTabPage
            // 
            this.simpleTabPage.Controls.Add(this.simplePane);
            this.simpleTabPage.Location = new System.Drawing.Point(4, 22);
            this.simpleTabPage.Name = "simpleTabPage";
            this.simpleTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.simpleTabPage.Size = new System.Drawing.Size(467, 166);
            this.simpleTabPage.TabIndex = 0;
            this.simpleTabPage.Text = "Simple";
            this.simpleTabPage.UseVisualStyleBackColor = true;
            // 
            // simplePane
            // 
            this.simplePane.AutoScroll = true;
            this.simplePane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.simplePane.Location = new System.Drawing.Point(3, 3);
            this.simplePane.Name = "simplePane";
            this.simplePane.Padding = new System.Windows.Forms.Padding(8);
            this.simplePane.Size = new System.Drawing.Size(461, 160);
            this.simplePane.TabIndex = 0;
            // 
            // advancedTabPage
            // 
            this.advancedTabPage.Controls.Add(this.advancedPane);
            this.advancedTabPage.Location = new System.Drawing.Point(4, 22);
            this.advancedTabPage.Name = "advancedTabPage";
            this.advancedTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.advancedTabPage.Size = new System.Drawing.Size(467, 166);
            this.advancedTabPage.TabIndex = 1;
            this.advancedTabPage.Text = "Advanced";
            this.advancedTabPage.UseVisualStyleBackColor = true;
            // 
            // advancedPane
            // 
            this.advancedPane.AutoScroll = true;
            this.advancedPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.advancedPane.Location = new System.Drawing.Point(3, 3);
            this.advancedPane.Name = "advancedPane";
            this.advancedPane.Size = new System.Drawing.Size(461, 160);
            this.advancedPane.TabIndex = 1;
            // 
            // expressionTabPage
            // 
            this.expressionTabPage.Controls.Add(this.expressionPane);
            this.expressionTabPage.Location = new System.Drawing.Point(4, 22);
            this.expressionTabPage.Name = "expressionTabPage";
            this.expressionTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.expressionTabPage.Size = new System.Drawing.Size(467, 166);
            this.expressionTabPage.TabIndex = 2;
            this.expressionTabPage.Text = "Expression";
            this.expressionTabPage.UseVisualStyleBackColor = true;
            // 
            // expressionPane
            // 
            this.expressionPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.expressionPane.Location = new System.Drawing.Point(3, 3);
            this.expressionPane.Name = "expressionPane";
            this.expressionPane.Padding = new System.Windows.Forms.Padding(2);
            this.expressionPane.Size = new System.Drawing.Size(461, 160);
            this.expressionPane.TabIndex = 2;
            // 
            // locationsGroupBox
            // 
            this.locationsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.locationsGroupBox.Controls.Add(this.locationsListView);
            this.locationsGroupBox.Controls.Add(this.panel2);
            this.locationsGroupBox.Location = new System.Drawing.Point(2, 0);
            this.locationsGroupBox.Name = "locationsGroupBox";
            this.locationsGroupBox.Size = new System.Drawing.Size(469, 163);
            this.locationsGroupBox.TabIndex = 0;
            this.locationsGroupBox.TabStop = false;
            this.locationsGroupBox.Text = "Search locations";
            // 
            // locationsListView
            // 
            this.locationsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.locationColumnHeader});
            this.locationsListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.locationsListView.FullRowSelect = true;
            this.locationsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.locationsListView.HideSelection = false;
            this.locationsListView.Location = new System.Drawing.Point(3, 16);
            this.locationsListView.Name = "locationsListView";
            this.locationsListView.ShowItemToolTips = true;
            this.locationsListView.Size = new System.Drawing.Size(463, 110);
            this.locationsListView.SmallImageList = this.locationsImageList;
            this.locationsListView.TabIndex = 0;
            this.locationsListView.UseCompatibleStateImageBehavior = false;
            this.locationsListView.View = System.Windows.Forms.View.Details;
            this.locationsListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.LocationsListViewItemSelectionChanged);
            this.locationsListView.SizeChanged += new System.EventHandler(this.locationsListView_SizeChanged);
            // 
            // locationColumnHeader
            // 
            this.locationColumnHeader.Text = "Location";
            this.locationColumnHeader.Width = 300;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.addFilesButton);
            this.panel2.Controls.Add(this.removeLocationsButton);
            this.panel2.Controls.Add(this.loadLocationsFromListButton);
            this.panel2.Controls.Add(this.addFolderButton);
            this.panel2.Controls.Add(this.addCurrentSceneButton);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(3, 126);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(463, 34);
            this.panel2.TabIndex = 0;
            this.panel2.TabStop = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.deepSearchCheckbox);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.setupNameCombo);
            this.panel1.Controls.Add(this.saveSetupButton);
            this.panel1.Controls.Add(this.clearButton);
            this.panel1.Controls.Add(this.deleteSetupButton);
            this.panel1.Controls.Add(this.findButton);
            this.panel1.Controls.Add(this.targetWindowCombo);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(4, 169);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(467, 75);
            this.panel1.TabIndex = 1;
            this.panel1.TabStop = true;
            // 
            // deepSearchCheckbox
            // 
            this.deepSearchCheckbox.AutoSize = true;
            this.deepSearchCheckbox.Location = new System.Drawing.Point(238, 16);
            this.deepSearchCheckbox.Name = "deepSearchCheckbox";
            this.deepSearchCheckbox.Size = new System.Drawing.Size(147, 17);
            this.deepSearchCheckbox.TabIndex = 7;
            this.deepSearchCheckbox.Text = "Deep Search (Templates)";
            this.deepSearchCheckbox.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 2);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(69, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Save Search";
            // 
            // SceneSearchWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.splitContainer1);
            this.DoubleBuffered = true;
            this.Location = new System.Drawing.Point(50, 50);
            this.Name = "SceneSearchWindow";
            this.Size = new System.Drawing.Size(475, 440);
            this.Text = "Scene Search Window";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panesTabControl.ResumeLayout(false);
            this.simpleTabPage.ResumeLayout(false);
            this.advancedTabPage.ResumeLayout(false);
            this.expressionTabPage.ResumeLayout(false);
            this.locationsGroupBox.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
