/*
 * Shows a modal window that lists the loaded script's conversations as a checkbox tree, with
 * folders taken from each conversation's subfolder, and runs one of five actions on the checked
 * ones: Excel export, Word export, recording statistics, picking conversations for a search, or a
 * missing audio file report. A caller picks the action by calling one Init method, which sets
 * currentExportMode, shows or hides the option controls and builds the tree. BuildTreeView walks
 * the conversations in order; for each one, CreateFoldersAndSetSelectedNode first moves the shared
 * currentlyExportedNode cursor to the right folder, then a mode-specific method adds the node
 * under it. The action button collects the checked conversations and dispatches on the same mode,
 * and the Excel and Word exports close the window with DialogResult.OK when they succeed. The node
 * context menu can also generate missing conversation and line IDs, checking out or adding the
 * affected files in source control first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.ReportForAudioFiles;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Exporter
{
    public class ExportWindow : Form
    {
        private const string PROGRESSBAR_TEXT = "Exporting conversations...";

        /// <summary>
        /// Each value is a distinct power of two, so the options combine with |. AllowMultiSelect
        /// only affects the group box branch of InitLanguageSelectionUI, and ShowHighlightCheckbox
        /// only the drop-down branch.
        /// </summary>
        [Flags]
        private enum LanguageSelectorOptions
        {
            ShowDropDown = 1,
            ShowGroupBox = 2,
            AllowMultiSelect = 4,
            ShowHighlightCheckbox = 8
        }

        /// <summary>
        /// Set by the Init methods and read by BuildTreeView, ExportTreeView_AfterCheck and
        /// ExportSelectionButton_Click, so the mode decides both how nodes are built and what the
        /// action button does.
        /// </summary>
        private enum ExportMode
        {
            ExportToExcel,
            ExportToWord,
            RecordingStats,
            SpecificSearchLocation,
            ReportForAudioFiles
        }

        /// <summary>
        /// Starts as Excel, so the invalid-ID rule in ExportTreeView_AfterCheck is in force until
        /// an Init method picks another mode.
        /// </summary>
        private ExportMode currentExportMode = ExportMode.ExportToExcel;

        #region Designer

        private System.ComponentModel.IContainer components;
        private Button ExportSelectionButton;
        private Button cancelButton;
        private SaveFileDialog exportScriptToExcelDialog;
        private ImageList imageList1;
        private TreeView ExportTreeView;
        private Label lblTreeview;
        private ContextMenuStrip exportContextMenuStrip;
        private ToolStripMenuItem generateIDsToolStripMenuItem;
        private SaveFileDialog exportScriptToWordDialog;
        private ToolStripMenuItem expandAllToolStripMenuItem;
        private ToolStripMenuItem collapseAllToolStripMenuItem;
        private ToolStripMenuItem regenerateIDsToolStripMenuItem;
        private FlowLayoutPanel optionsFlowLayoutPanel;
        private GroupBox languageGroupBox;
        private CheckBox filterConversationsCheckBox;
        private CheckBox highlightRecordedLinesCheckBox;
        private ComboBox determineRecordedStateLanguageComboBox;
        private Label determineRecordedStateUsingLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Beyond layout, a few designer settings matter. The cancel button carries
        /// DialogResult.Cancel, so it closes the window when it is shown modally. The out-of-date
        /// filter checkbox starts hidden until InitExcelExport shows it. The image keys
        /// "ClosedFolder" and "Conversation" are the ones the tree-building code assigns to nodes.
        /// The tree's CheckBoxes flag and the per-node context menus are set later, by the
        /// tree-building code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportWindow));
            this.ExportSelectionButton = new Button();
            this.cancelButton = new Button();
            this.exportScriptToExcelDialog = new SaveFileDialog();
            this.imageList1 = new ImageList(this.components);
            this.ExportTreeView = new TreeView();
            this.lblTreeview = new Label();
            this.exportContextMenuStrip = new ContextMenuStrip(this.components);
            this.generateIDsToolStripMenuItem = new ToolStripMenuItem();
            this.regenerateIDsToolStripMenuItem = new ToolStripMenuItem();
            this.expandAllToolStripMenuItem = new ToolStripMenuItem();
            this.collapseAllToolStripMenuItem = new ToolStripMenuItem();
            this.exportScriptToWordDialog = new SaveFileDialog();
            this.optionsFlowLayoutPanel = new FlowLayoutPanel();
            this.languageGroupBox = new GroupBox();
            this.filterConversationsCheckBox = new CheckBox();
            this.highlightRecordedLinesCheckBox = new CheckBox();
            this.determineRecordedStateLanguageComboBox = new ComboBox();
            this.determineRecordedStateUsingLabel = new Label();
            this.exportContextMenuStrip.SuspendLayout();
            this.optionsFlowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ExportSelectionButton
            // 
            this.ExportSelectionButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ExportSelectionButton.Location = new Point(649, 469);
            this.ExportSelectionButton.Name = "ExportSelectionButton";
            this.ExportSelectionButton.Size = new Size(123, 30);
            this.ExportSelectionButton.TabIndex = 1;
            this.ExportSelectionButton.Text = "Export";
            this.ExportSelectionButton.UseVisualStyleBackColor = true;
            this.ExportSelectionButton.Click += new EventHandler(this.ExportSelectionButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(649, 505);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(123, 30);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // exportScriptToExcelDialog
            // 
            this.exportScriptToExcelDialog.DefaultExt = "xls";
            this.exportScriptToExcelDialog.Filter = "Excel files|*.xls";
            this.exportScriptToExcelDialog.Title = "Export To Excel";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "SolutionExplorer");
            this.imageList1.Images.SetKeyName(1, "ClosedFolder");
            this.imageList1.Images.SetKeyName(2, "OpenFolder");
            this.imageList1.Images.SetKeyName(3, "Conversation");
            this.imageList1.Images.SetKeyName(4, "OutOfSyncFile");
            this.imageList1.Images.SetKeyName(5, "OpenForEditFile");
            this.imageList1.Images.SetKeyName(6, "AddedFile");
            this.imageList1.Images.SetKeyName(7, "LocalFile");
            // 
            // ExportTreeView
            // 
            this.ExportTreeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ExportTreeView.ImageIndex = 0;
            this.ExportTreeView.ImageList = this.imageList1;
            this.ExportTreeView.Location = new Point(8, 32);
            this.ExportTreeView.Name = "ExportTreeView";
            this.ExportTreeView.SelectedImageIndex = 0;
            this.ExportTreeView.Size = new Size(634, 503);
            this.ExportTreeView.TabIndex = 4;
            this.ExportTreeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.ExportTreeView_NodeMouseClick);
            // 
            // lblTreeview
            // 
            this.lblTreeview.AutoSize = true;
            this.lblTreeview.Location = new Point(13, 10);
            this.lblTreeview.Name = "lblTreeview";
            this.lblTreeview.Size = new Size(147, 15);
            this.lblTreeview.TabIndex = 5;
            this.lblTreeview.Text = "Please select conversations:";
            // 
            // exportContextMenuStrip
            // 
            this.exportContextMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.generateIDsToolStripMenuItem,
                this.regenerateIDsToolStripMenuItem,
                this.expandAllToolStripMenuItem,
                this.collapseAllToolStripMenuItem});
            this.exportContextMenuStrip.Name = "exportContextMenuStrip";
            this.exportContextMenuStrip.Size = new Size(284, 92);
            // 
            // generateIDsToolStripMenuItem
            // 
            this.generateIDsToolStripMenuItem.Name = "generateIDsToolStripMenuItem";
            this.generateIDsToolStripMenuItem.Size = new Size(283, 22);
            this.generateIDsToolStripMenuItem.Text = "Generate IDs";
            this.generateIDsToolStripMenuItem.Click += new EventHandler(this.generateIDsToolStripMenuItem_Click);
            // 
            // regenerateIDsToolStripMenuItem
            // 
            this.regenerateIDsToolStripMenuItem.Name = "regenerateIDsToolStripMenuItem";
            this.regenerateIDsToolStripMenuItem.Size = new Size(283, 22);
            this.regenerateIDsToolStripMenuItem.Text = "Regenerate IDs (overwrite existing ones)";
            this.regenerateIDsToolStripMenuItem.Click += new EventHandler(this.regenerateIDsToolStripMenuItem_Click);
            // 
            // expandAllToolStripMenuItem
            // 
            this.expandAllToolStripMenuItem.Name = "expandAllToolStripMenuItem";
            this.expandAllToolStripMenuItem.Size = new Size(283, 22);
            this.expandAllToolStripMenuItem.Text = "Expand All";
            this.expandAllToolStripMenuItem.Click += new EventHandler(this.expandAllToolStripMenuItem_Click);
            // 
            // collapseAllToolStripMenuItem
            // 
            this.collapseAllToolStripMenuItem.Name = "collapseAllToolStripMenuItem";
            this.collapseAllToolStripMenuItem.Size = new Size(283, 22);
            this.collapseAllToolStripMenuItem.Text = "Collapse All";
            this.collapseAllToolStripMenuItem.Click += new EventHandler(this.collapseAllToolStripMenuItem_Click);
            // 
            // exportScriptToWordDialog
            // 
            this.exportScriptToWordDialog.DefaultExt = "doc";
            this.exportScriptToWordDialog.Filter = "Word files|*.doc";
            this.exportScriptToWordDialog.Title = "Export To Word";
            // 
            // optionsFlowLayoutPanel
            // 
            this.optionsFlowLayoutPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.optionsFlowLayoutPanel.BackColor = SystemColors.Control;
            this.optionsFlowLayoutPanel.Controls.Add(this.languageGroupBox);
            this.optionsFlowLayoutPanel.Controls.Add(this.filterConversationsCheckBox);
            this.optionsFlowLayoutPanel.Controls.Add(this.highlightRecordedLinesCheckBox);
            this.optionsFlowLayoutPanel.Controls.Add(this.determineRecordedStateUsingLabel);
            this.optionsFlowLayoutPanel.Controls.Add(this.determineRecordedStateLanguageComboBox);
            this.optionsFlowLayoutPanel.FlowDirection = FlowDirection.TopDown;
            this.optionsFlowLayoutPanel.Location = new Point(648, 32);
            this.optionsFlowLayoutPanel.Name = "optionsFlowLayoutPanel";
            this.optionsFlowLayoutPanel.Size = new Size(135, 423);
            this.optionsFlowLayoutPanel.TabIndex = 10;
            // 
            // languageGroupBox
            // 
            this.languageGroupBox.Anchor = AnchorStyles.None;
            this.languageGroupBox.Location = new Point(3, 3);
            this.languageGroupBox.Name = "languageGroupBox";
            this.languageGroupBox.Padding = new Padding(3, 3, 3, 6);
            this.languageGroupBox.Size = new Size(123, 236);
            this.languageGroupBox.TabIndex = 10;
            this.languageGroupBox.TabStop = false;
            this.languageGroupBox.Text = "Languages to include in text export";
            // 
            // filterConversationsCheckBox
            // 
            this.filterConversationsCheckBox.Location = new Point(3, 245);
            this.filterConversationsCheckBox.Name = "filterConversationsCheckBox";
            this.filterConversationsCheckBox.Size = new Size(121, 44);
            this.filterConversationsCheckBox.TabIndex = 13;
            this.filterConversationsCheckBox.Text = "Only export out of date conversations";
            this.filterConversationsCheckBox.UseVisualStyleBackColor = true;
            this.filterConversationsCheckBox.Visible = false;
            // 
            // highlightRecordedLinesCheckBox
            // 
            this.highlightRecordedLinesCheckBox.AutoSize = true;
            this.highlightRecordedLinesCheckBox.Location = new Point(3, 295);
            this.highlightRecordedLinesCheckBox.Name = "highlightRecordedLinesCheckBox";
            this.highlightRecordedLinesCheckBox.Size = new Size(123, 19);
            this.highlightRecordedLinesCheckBox.TabIndex = 12;
            this.highlightRecordedLinesCheckBox.Text = "Mark recorded lines";
            this.highlightRecordedLinesCheckBox.UseVisualStyleBackColor = true;
            this.highlightRecordedLinesCheckBox.CheckedChanged += new EventHandler(this.highlightRecordedLinesCheckBox_CheckedChanged);
            // 
            // determineRecordedStateLanguageComboBox
            // 
            this.determineRecordedStateLanguageComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.determineRecordedStateLanguageComboBox.FormattingEnabled = true;
            this.determineRecordedStateLanguageComboBox.Location = new Point(3, 350);
            this.determineRecordedStateLanguageComboBox.Name = "determineRecordedStateLanguageComboBox";
            this.determineRecordedStateLanguageComboBox.Size = new Size(124, 23);
            this.determineRecordedStateLanguageComboBox.TabIndex = 11;
            // 
            // determineRecordedStateUsingLabel
            // 
            this.determineRecordedStateUsingLabel.AutoSize = true;
            this.determineRecordedStateUsingLabel.Location = new Point(3, 317);
            this.determineRecordedStateUsingLabel.Name = "determineRecordedStateUsingLabel";
            this.determineRecordedStateUsingLabel.Size = new Size(114, 30);
            this.determineRecordedStateUsingLabel.TabIndex = 14;
            this.determineRecordedStateUsingLabel.Text = "Determine 'Recorded' state using:";
            // 
            // ExportWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 562);
            this.Controls.Add(this.optionsFlowLayoutPanel);
            this.Controls.Add(this.lblTreeview);
            this.Controls.Add(this.ExportTreeView);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.ExportSelectionButton);
            this.Font = new Font("Arial Unicode MS", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new Size(450, 550);
            this.Name = "ExportWindow";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Export To Excel";
            this.exportContextMenuStrip.ResumeLayout(false);
            this.optionsFlowLayoutPanel.ResumeLayout(false);
            this.optionsFlowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Member variables

        private MainForm mainForm;
        /// <summary>
        /// Read through the main form on every access, so it always reflects the script the main
        /// form holds at that moment.
        /// </summary>
        private ScriptModel LoadedScript { get { return mainForm.LoadedScript; } }
        /// <summary>
        /// Root of the tree, recreated by every BuildTreeView call. Folder creation and the export
        /// selection both start from it.
        /// </summary>
        private TreeNode conversationFolderNode;
        /// <summary>
        /// Cursor shared between two steps. CreateFoldersAndSetSelectedNode points it at a
        /// conversation's folder, then the *AddConversationNode methods add under it, so the folder
        /// step must run first for each conversation.
        /// </summary>
        private TreeNode currentlyExportedNode;
        /// <summary>
        /// Re-entrancy guard. It is set while ExportTreeView_AfterCheck changes a node's Checked
        /// state, so the nested AfterCheck that change raises returns at once.
        /// </summary>
        private bool suspendCheckEvent;

        /// <summary>
        /// Set by InitWordExport and handed to WordScriptExporter together with the character name
        /// below.
        /// </summary>
        private string wordExportActorName;
        private string wordExportCharacterName;
        /// <summary>
        /// Conversations that WordAddConversationNode shows pre-checked; when null, nothing starts
        /// checked.
        /// </summary>
        List<ConversationModel> wordExportSelectedConversations;

        /// <summary>
        /// The caller's own list, kept by reference. ExecuteSpecificSearchLocation overwrites its
        /// contents, so the caller reads the chosen conversations from it after the dialog closes.
        /// </summary>
        private List<ConversationModel> specificSearchConversations;

        #endregion

        #region Constructor

        public ExportWindow(MainForm mainForm)
        {
            this.mainForm = mainForm;
            this.InitializeComponent();
            // Subscribed after InitializeComponent, because that call is what creates
            // ExportTreeView.
            this.ExportTreeView.AfterCheck += ExportTreeView_AfterCheck;
        }

        private void ExportTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // In Excel mode a conversation without a valid own UniqueId can never stay checked;
            // otherwise the node's new state is copied to its whole subtree. Only the
            // conversation's own ID is tested, so conversations shown in orange for some invalid
            // line IDs can still be selected.
            TreeNode node = e.Node;
            if (suspendCheckEvent)
            {
                return;
            }

            this.suspendCheckEvent = true;
            ConversationModel conversation = node.Tag as ConversationModel;
            // Not allow Excel Conversation without Ids to be selected !
            if ((currentExportMode == ExportMode.ExportToExcel) && (conversation != null) && (conversation.UniqueId == Constants.InvalidId))
            {
                // Unchecking raises AfterCheck again for this node; the flag set above makes that
                // nested call return. The early return here also skips the propagation to
                // children.
                node.Checked = false;
                this.suspendCheckEvent = false;
                return;
            }
            // The flag is cleared before propagating, so children changed by
            // SetCheckedStateRecursive raise their own AfterCheck and pass through the Excel ID
            // rule. Checking a folder therefore leaves its conversations without IDs unchecked.
            this.suspendCheckEvent = false;

            // Set the same state to all child nodes
            SetCheckedStateRecursive(node, node.Checked);
        }

        #endregion

        #region TreeView building methods

        /**
         * This method builds the Treeview
         */
        private void BuildTreeView()
        {
            // The tree is built on a detached root first and attached to ExportTreeView only at
            // the end, inside BeginUpdate/EndUpdate. The root gets the context menu too, so its
            // commands work on the whole tree.
            this.conversationFolderNode = new TreeNode("conversations");
            this.conversationFolderNode.ImageKey = "ClosedFolder";
            this.conversationFolderNode.SelectedImageKey = "ClosedFolder";
            this.conversationFolderNode.ContextMenuStrip = this.exportContextMenuStrip;
            // Generate IDs is offered only in Excel mode. Regenerate IDs, Expand All and Collapse
            // All stay visible in every mode.
            this.generateIDsToolStripMenuItem.Visible = (currentExportMode == ExportMode.ExportToExcel);

            conversationFolderNode.Checked = false;
            currentlyExportedNode = conversationFolderNode;

            // Conversations are visited in the script's order, but the Sort call below reorders
            // the nodes alphabetically by text at every level, so the final layout does not depend
            // on this loop's order.
            foreach (ConversationModel conversation in mainForm.LoadedScript.Conversations)
            {
                CreateFoldersAndSetSelectedNode(conversation.Subfolder);

                // The mode only decides how a conversation node is labelled and whether it starts
                // checked.
                switch (currentExportMode)
                {
                    case ExportMode.ExportToExcel:
                        ExcelAddConversationNode(conversation);
                        break;
                    case ExportMode.ExportToWord:
                        WordAddConversationNode(conversation);
                        break;
                    case ExportMode.RecordingStats:
                        RecordingStatsAddConversationNode(conversation);
                        break;
                    case ExportMode.SpecificSearchLocation:
                        SpecificSearchLocationAddConversationNode(conversation);
                        break;
                    case ExportMode.ReportForAudioFiles:
                        ReportForAudioFilesAddConversationNode(conversation);
                        break;
                }
            }
            ExportTreeView.BeginUpdate();
            ExportTreeView.Nodes.Clear();
            // CheckBoxes is switched on before the root is attached, so every node shows a
            // checkbox.
            this.ExportTreeView.CheckBoxes = true;
            this.ExportTreeView.Nodes.Add(conversationFolderNode);
            this.ExportTreeView.Sort();
            this.ExportTreeView.EndUpdate();
            // Collapse(false) also collapses every descendant, so after Expand only the first
            // level under the root is open. EnsureVisibleOnCheckedNode then opens just the folders
            // that hold pre-checked conversations, as in Word mode.
            this.ExportTreeView.Nodes[0].Collapse(false);
            this.ExportTreeView.Nodes[0].Expand();
            this.EnsureVisibleOnCheckedNode(this.ExportTreeView.Nodes[0]);
        }

        private void EnsureVisibleOnCheckedNode(TreeNode node)
        {
            // Walks all descendants depth-first. EnsureVisible expands the ancestors of each
            // checked node, and the tree may scroll to it.
            foreach (TreeNode childnode in node.Nodes)
            {
                if (childnode.Checked)
                {
                    childnode.EnsureVisible();
                }
                this.EnsureVisibleOnCheckedNode(childnode);
            }
        }

        /**
         * Go through all the child nodes recursively
         */
        private void BuildSelectionListRecursive(TreeNode node, List<ConversationModel> conversations)
        {
            // Only checked nodes whose Tag is a ConversationModel are collected, so folders add
            // nothing themselves. The recursion also continues under unchecked nodes, so a checked
            // conversation inside an unchecked folder is still included. The list comes out in
            // depth-first pre-order, which is the sorted display order.
            foreach (TreeNode childNode in node.Nodes)
            {
                if (childNode.Checked)
                {
                    var conversation = childNode.Tag as ConversationModel;
                    if (conversation != null)
                    {
                        conversations.Add(conversation);
                    }
                }
                BuildSelectionListRecursive(childNode, conversations);
            }
        }

        /**
         * This method will create all the folders needed for the export.
         */
        private void CreateFoldersAndSetSelectedNode(string subFolder)
		{
			// Every call starts again at the root, so a conversation whose subfolder has no usable
			// folder part lands directly under it.
			currentlyExportedNode = conversationFolderNode;

			var pathSeparators = new[] { '\\' };
			// The search for the first backslash starts at index 2, so a separator in the first
			// two characters is ignored. Example: "ab\cd\ef" gives index 2, and the substring
			// "\cd\ef" splits into "", "cd" and "ef". The empty leading entry is skipped, so the
			// conversation goes under cd, then ef.
			int index = subFolder.IndexOfAny(pathSeparators, 2);
			// When there is no backslash at or after index 2, the conversation is placed under the
			// root.
			if (index == -1)
			{
				return;
			}

			string folders = subFolder.Substring(index);
			string[] folderList = folders.Split(pathSeparators);

			foreach (string folder in folderList)
			{
                if (!string.IsNullOrEmpty(folder))
                {
                    // Folder nodes are added with their name as the key, so Find matches them,
                    // among direct children only. Conversation nodes are added by text alone and
                    // have no name, so they never match here. A folder seen earlier is reused
                    // instead of duplicated.
                    if (currentlyExportedNode.Nodes.Find(folder, false).Length == 0)
                    {
                        currentlyExportedNode = currentlyExportedNode.Nodes.Add(folder, folder);
                        currentlyExportedNode.ImageKey = "ClosedFolder";
                        currentlyExportedNode.SelectedImageKey = "ClosedFolder";
                        currentlyExportedNode.ContextMenuStrip = this.exportContextMenuStrip;
                        generateIDsToolStripMenuItem.Visible = (currentExportMode == ExportMode.ExportToExcel);
                        currentlyExportedNode.Checked = false;
                    }
                    else
                    {
                        currentlyExportedNode = currentlyExportedNode.Nodes.Find(folder, false)[0];
                    }
                }
			}
		}

        /**
         * Go through all the child nodes recursively and set their checked state.
         */
        private void SetCheckedStateRecursive(TreeNode node, bool checkedState)
        {
            // Gives every descendant the same value. Called from AfterCheck, where each assignment
            // can raise AfterCheck again for that child.
            foreach (TreeNode childNode in node.Nodes)
            {
                childNode.Checked = checkedState;
                SetCheckedStateRecursive(childNode, checkedState);
            }
        }

        private void ExportTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Selecting the node on right-click matters because every context menu command acts on
            // SelectedNode. Without this, the commands would work on the node selected before
            // rather than the one clicked.
            if (e.Button == MouseButtons.Right)
            {
                ExportTreeView.SelectedNode = e.Node;
            }
        }
        #endregion

        #region Events

        /**
         * Run the action of the current mode on the selected conversations
         */
        private void ExportSelectionButton_Click(object sender, EventArgs e)
        {
            List<ConversationModel> conversationsSelectionList = new List<ConversationModel>();
            // The selection comes from the tree built for the current mode. An empty selection is
            // passed on to the action without any check here.
            BuildSelectionListRecursive(conversationFolderNode, conversationsSelectionList);

            if (currentExportMode == ExportMode.ExportToExcel)
            {
                ExportListConversationToExcel(conversationsSelectionList);
            }
            else if (currentExportMode == ExportMode.ExportToWord)
            {
                ExportListConversationToWord(conversationsSelectionList);
            }
            else if (currentExportMode == ExportMode.RecordingStats)
            {
                ExecuteRecordingStats(conversationsSelectionList);
            }
            else if (currentExportMode == ExportMode.SpecificSearchLocation)
            {
                ExecuteSpecificSearchLocation(conversationsSelectionList);
            }
            else if (currentExportMode == ExportMode.ReportForAudioFiles)
            {
                CreateReportForAudioFiles(conversationsSelectionList);
            }
        }

        private void highlightRecordedLinesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            UpdateLanguageComboBoxEnabledState();
        }

        private void UpdateLanguageComboBoxEnabledState()
        {
            // Visible reads false while the form itself is not yet shown. When this runs from
            // InitLanguageSelectionUI before display, it takes the else branch and enables the
            // combo, which is why InitWordExport disables it again explicitly. Once the form is
            // shown, the combo follows the highlight checkbox. In modes without that checkbox the
            // combo stays enabled, which recording statistics needs in order to pick a language.
            if (highlightRecordedLinesCheckBox.Visible && highlightRecordedLinesCheckBox.Enabled)
            {
                determineRecordedStateLanguageComboBox.Enabled = highlightRecordedLinesCheckBox.Checked;
            }
            else
            {
                determineRecordedStateLanguageComboBox.Enabled = true;
            }
        }

        private void expandAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Acts on the node picked by the right-click in ExportTreeView_NodeMouseClick.
            ExportTreeView.SelectedNode.ExpandAll();
        }

        private void collapseAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // With false, the descendants are collapsed as well, not only the node.
            ExportTreeView.SelectedNode.Collapse(false);
        }

        #endregion

        #region Excel Export methods

        public void InitExcelExport()
        {
            // Excel mode shows no language controls, only the out-of-date filter, which
            // ExportToExcelSheetWithProgressBar copies into the exporter options.
            Text = "Export to Excel";
            ExportSelectionButton.Text = "Export Selection";
            currentExportMode = ExportMode.ExportToExcel;
            this.languageGroupBox.Hide();
            this.HideDetermineRecordedStateLanguageControls();
            this.highlightRecordedLinesCheckBox.Hide();
            this.filterConversationsCheckBox.Show();
            // Initialize the treeview
            if (mainForm.LoadedScript != null)
            {
                BuildTreeView();
            }
        }

        /**
         * Add a node to the tree
         */
        private TreeNode ExcelAddConversationNode(ConversationModel conversation)
        {
            // In Excel mode every node starts unchecked; the branches differ only in colour and
            // label.
            TreeNode conversationNode = currentlyExportedNode.Nodes.Add(conversation.Name);
            conversationNode.ImageKey = "Conversation";
            conversationNode.SelectedImageKey = "Conversation";
            conversationNode.Tag = conversation;
            conversationNode.EnsureVisible();
            conversationNode.ContextMenuStrip = this.exportContextMenuStrip;

            // invalidIdCnt is filled only when the UniqueId test passes, because &&
            // short-circuits. For a conversation with an invalid own ID it stays 0, and the last
            // branch marks the node red.
            int invalidIdCnt = 0;
            // Not allow Excel conversation without Ids to be selected
            if (conversation.UniqueId != Constants.InvalidId && !conversation.ContainsLinesWithInvalidId(out invalidIdCnt))
            {
                conversationNode.Checked = false;
            }
            else if (conversation.UniqueId != Constants.InvalidId && invalidIdCnt != 0)
            {
                conversationNode.Checked = false;
                // The conversation's own ID is valid but ContainsLinesWithInvalidId reported
                // invalid lines. AfterCheck only tests the conversation's own ID, so this orange
                // node can still be checked.
                conversationNode.ForeColor = Color.FromKnownColor(KnownColor.Orange);
                conversationNode.Text += " (contains some invalid Ids)";
            }
            else
            {
                conversationNode.Checked = false;
                // The label is rebuilt from the name, and AfterCheck refuses to check this node in
                // Excel mode.
                conversationNode.ForeColor = Color.FromKnownColor(KnownColor.Red);
                conversationNode.Text = conversation.Name + " (Invalid Id)";
            }
            return conversationNode;
        }

        /**
         * This method exports all the selected conversations into an excel file
         */
        private void ExportListConversationToExcel(List<ConversationModel> conversations)
        {
            // Sanity check.. this should be an impossible (or very rare) case, but let's not take any chance
            // to produce Excel sheets having missing timestamps
            bool dirtyingNecessary = false;
            // |= evaluates its right side every time, so every selected conversation gets its
            // translations marked even after one has already returned true.
            foreach (var conversation in conversations)
                dirtyingNecessary |= conversation.MarkTranslationsWithoutTimestampsAsDirty();

            // If anything had to be marked, the export is abandoned and the window closed, so the
            // user can save the touched items before exporting again.
            if (dirtyingNecessary)
            {
                Notification.ShowError("There were items without last modified information. These items were touched as exporting needs these timestamps. Please save your project before continuing.");
                this.Close();
                return;
            }

            // Cancelling the file dialog exports nothing and leaves this window open.
            if (exportScriptToExcelDialog.ShowDialog() == DialogResult.OK)
            {
                ExportToExcelSheetWithProgressBar(conversations);
            }
        }

        private void ExportToExcelSheetWithProgressBar(List<ConversationModel> conversations)
        {
            this.Cursor = Cursors.WaitCursor;

            var options = new ExcelScriptExporterOptions()
            {
                ExportOnlyOutOfDateLines = this.filterConversationsCheckBox.Checked
            };

            var exporter = new ExcelScriptExporter(exportScriptToExcelDialog.FileName, options);
            string errorMsg = string.Empty;
            System.ComponentModel.BackgroundWorker worker = null;
            // The handler captures worker before it has a value. Work assigns it from its sender
            // on entry, before ExportConversations can report any progress.
            exporter.ExportProgressInPercentChanged += (s, e) => worker.ReportProgress(exporter.ExportProgressInPercent);

            MainForm.AsyncWorkerData data = new MainForm.AsyncWorkerData
            {
                Work = (sender, args) =>
                {
                    worker = (System.ComponentModel.BackgroundWorker)sender;
                    // errorMsg is written here and read by OnCompletionAction; an empty message
                    // counts as success.
                    exporter.ExportConversations(conversations, out errorMsg);
                },
                OnCompletionAction =
                    () =>
                    {
                        if (string.IsNullOrEmpty(errorMsg))
                        {
                            // Setting DialogResult closes the window when it is shown modally. On
                            // error the window stays open for another attempt.
                            DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            NotifyUserOfError(errorMsg);
                        }
                        // The cursor set at the start of this method is restored here, in the
                        // completion action, rather than after the call below.
                        this.Cursor = Cursors.Default;
                    }
            };
            MainForm.mainForm.RunAsyncWithProgress(data);
        }

        private void GenerateIDsInternal (List<ConversationModel> conversations, bool bForce)
        {
            // Shared by both context menu commands. With bForce false only missing IDs are filled;
            // with true every line ID is replaced.
            GenerateIds(conversations, bForce);
            this.Cursor = Cursors.WaitCursor;
            this.Cursor = Cursors.Default;
        }

        private void generateIDsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<ConversationModel> conversationsSelectionList = new List<ConversationModel>();
            // Unlike the export selection, ID generation ignores check marks. It takes every
            // conversation under the right-clicked node, the node itself included.
            BuildIdGenerationListRecursive(this.ExportTreeView.SelectedNode, conversationsSelectionList);
            GenerateIDsInternal (conversationsSelectionList, false);
        }

        private void regenerateIDsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<ConversationModel> conversationsSelectionList = new List<ConversationModel>();
            BuildIdGenerationListRecursive(this.ExportTreeView.SelectedNode, conversationsSelectionList);

            // Counts the line IDs a forced run would overwrite. Example: two conversations whose
            // lines already hold 5 and 2 IDs give "7 Dialog IDs are going to be replaced". With
            // none, no question is asked.
            int dirContainCncnt = conversationsSelectionList.SelectMany(conv => conv.DialogItems)
                                                .Where(dial => dial.UniqueId != Constants.InvalidId).Count();
            if (dirContainCncnt > 0 &&
                (MessageBox.Show(string.Format("{0} Dialog IDs are going to be replaced. Are you sure ?", dirContainCncnt), 
                                 "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No))
            {
                return;
            }
            GenerateIDsInternal(conversationsSelectionList, true);
        }

        /**
         * Generates the missing IDs (or all IDs when forced) of the given conversations.
         */
        private void GenerateIds(List<ConversationModel> conversations, bool bForce)
        {
            // Generation needs a source control connection, because the affected files are checked
            // out or added before any ID changes.
            if (!FileManager.IsConnected)
            {
                MessageBox.Show("You can't generate IDs when you are not connected to Perforce. Please connect to Perforce and try again!",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            this.Cursor = Cursors.WaitCursor;
            int convCnt = 0;
            int dialogCnt = 0;
            Dictionary<string, ConversationModel> conversationsDict;
            if (bForce)
            {
                // Forced: every selected conversation and all its lines count. The FullPath keys
                // double as the file names for the source control steps below.
                conversationsDict = conversations.ToDictionary(c => c.FullPath, c => c);
                dialogCnt = conversations.SelectMany(c => c.DialogItems).Count();
                convCnt = conversations.Count;
            }
            else
            {
                // Not forced: only conversations whose own ID or any line ID is invalid are kept,
                // and only invalid lines are counted. Example: A, fully valid, and B, with an
                // invalid own ID and 3 invalid lines, give convCnt 1 and dialogCnt 3.
                conversationsDict = conversations.Where(c => c.UniqueId == Constants.InvalidId || c.DialogItems.Any(dial => dial.UniqueId == Constants.InvalidId))
                                                    .ToDictionary(c => c.FullPath, c => c);
                dialogCnt = conversations.SelectMany(c => c.DialogItems.Where(dial => dial.UniqueId == Constants.InvalidId)).Count();
                convCnt = conversationsDict.Count();
            }

            // With nothing to update, the user is told so and no source control call is made.
            if (convCnt == 0 && dialogCnt == 0)
            {
                this.Cursor = Cursors.Default;
                MessageBox.Show("All IDs are up-to-date!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Refreshes the cached file states before the batch data below is gathered and read.
            mainForm.SolutionExplorer.FlushCacheAndRefreshPerforce();

            // Ask the user to open the necessary files
            string fileOpenQuestionBox = "Those files will be open for edit to update their IDs :" + Environment.NewLine;
            string fileAddQuestionBox = "Those files will be open for add to update their IDs :" + Environment.NewLine;
            int cntAddSeeHowManyToIgnore = 0;
            int cntCheckoutToSeeHowManyToIgnore = 0;

            string rootPath = mainForm.LoadedScript.ConversationsFolderPath;
            var batchData = FileManager.CollectBatchData(rootPath);
            // Calling FileManager.FileExistsInPerforce and FileManager.IsOpenForEdit etc... for each file is not efficient at all.
            // As it takes a little time each time.
            // So gather the states of all files in a batch
            foreach (string fName in conversationsDict.Keys)
            {
                // A file needs a checkout when it is tracked and not yet open for edit or add, and
                // an add when it is not tracked. The two tests exclude each other, so a file lands
                // in at most one list.
                if (FileManager.FileExistsInPerforceBatch(fName, batchData) &&
                    !(FileManager.IsOpenForEditBatch(fName, batchData) || FileManager.IsOpenForAddBatch(fName, batchData)))
                {
                    // Each prompt names at most 10 files, and "..." is appended only when the
                    // count exceeds 10. With 11 files to check out, 10 names are listed, then
                    // "...".
                    if (cntCheckoutToSeeHowManyToIgnore < 10)
                    {
                        fileOpenQuestionBox += fName + Environment.NewLine;
                    }
                    cntCheckoutToSeeHowManyToIgnore++;
                }
                if (!FileManager.FileExistsInPerforceBatch(fName, batchData))
                {
                    if (cntAddSeeHowManyToIgnore < 10)
                    {
                        fileAddQuestionBox += fName + Environment.NewLine;
                    }
                    cntAddSeeHowManyToIgnore++;
                }
            }
            if (cntCheckoutToSeeHowManyToIgnore > 10)
            {
                fileOpenQuestionBox += "...\n";
            }
            if (cntAddSeeHowManyToIgnore > 10)
            {
                fileAddQuestionBox += "...\n";
            }
            fileOpenQuestionBox += "Click OK to Continue, or Cancel to abort.";
            fileAddQuestionBox += "Click OK to Continue, or Cancel to abort.";

            // Cancelling here aborts before any file has been checked out, added or changed.
            if ((cntCheckoutToSeeHowManyToIgnore != 0)
                    && (MessageBox.Show(fileOpenQuestionBox, "Information", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.Cancel))
            {
                this.Cursor = Cursors.Default;
                return;
            }
            foreach (string fName in conversationsDict.Keys)
            {
                // Checkout a file for edit only if it exists in Perforce and is not open for edit or add yet.
                if (FileManager.FileExistsInPerforce(fName) && !(FileManager.IsOpenForEdit(fName) || FileManager.IsOpenForAdd(fName)))
                {
                    FileManager.CheckoutFile(fName);
                }
            }
            // Ask the user to open the necessary files
            if ((cntAddSeeHowManyToIgnore != 0)
                && (MessageBox.Show(fileAddQuestionBox, "Information", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.Cancel))
            {
                // Files checked out by the loop above stay checked out after this cancel; the
                // refresh lets the solution explorer show their new state.
                mainForm.SolutionExplorer.FlushCacheAndRefreshPerforce();
                this.Cursor = Cursors.Default;
                return;
            }
            foreach (string fName in conversationsDict.Keys)
            {
                // Add the file only if it does not already exist.
                if (!FileManager.FileExistsInPerforce(fName))
                {
                    FileManager.AddFile(fName);
                }
            }

            // A conversation's own ID is replaced only when it is invalid, even when forced. Line
            // IDs are replaced when invalid or when bForce is set, each with a fresh Guid.
            foreach (var conv in conversationsDict.Values)
            {
                if (conv.UniqueId == Constants.InvalidId)
                {
                    conv.UniqueId = Guid.NewGuid();
                }
                for (int i = 0; i < conv.DialogItemCount; i++)
                {
                    if (conv[i].UniqueId == Constants.InvalidId || bForce)
                    {
                        conv[i].UniqueId = Guid.NewGuid();
                    }
                }
                // Flags the conversation as changed, so the save below includes its new IDs.
                conv.Modified = true;
            }

            // Saves the script, then refreshes the cached file states so the opened and added
            // files show up.
            mainForm.SaveScriptAsync();
            mainForm.SolutionExplorer.FlushCacheAndRefreshPerforce();

            this.Cursor = Cursors.Default;
            MessageBox.Show("All IDs were updated successfully. Please, don't forget to submit your files in Perforce!",
                            "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /**
         * Go through all the child nodes recursively
         */
        private void BuildIdGenerationListRecursive(TreeNode node, List<ConversationModel> conversations)
        {
            // Includes the starting node itself when it is a conversation. Right-clicking a
            // conversation therefore selects just that one, while a folder yields every
            // conversation below it.
            var conversation = node.Tag as ConversationModel;
            if (conversation != null)
            {
                conversations.Add(conversation);
            }

            foreach (TreeNode childNode in node.Nodes)
            {
                BuildIdGenerationListRecursive(childNode, conversations);
            }
        }

        /**
         * This is used to refresh the colors of the Nodes based on the contained Ids
         */
        private void RefreshExportNodesRecursive(TreeNode node)
        {
            // Recolours only conversations with a valid own ID: black with the plain name when all
            // lines are valid, orange and unchecked when some line IDs are invalid. Folders, and
            // red nodes of conversations still without an ID, are left as they are. invalidIdCnt
            // follows the same short-circuit as in ExcelAddConversationNode.
            var conversation = node.Tag as ConversationModel;
            int invalidIdCnt = 0;
            if ((conversation != null) && (conversation.UniqueId != Constants.InvalidId) && !conversation.ContainsLinesWithInvalidId(out invalidIdCnt))
            {
                node.ForeColor = Color.FromKnownColor(KnownColor.Black);
                node.Text = conversation.Name;
            }
            else if ((conversation != null) && (conversation.UniqueId != Constants.InvalidId) && invalidIdCnt != 0)
            {
                node.Checked = false;
                node.ForeColor = Color.FromKnownColor(KnownColor.Orange);
                node.Text = conversation.Name + " (contains some invalid Ids)";
            }

            foreach (TreeNode childNode in node.Nodes)
            {
                RefreshExportNodesRecursive(childNode);
            }
        }

        #endregion

        #region Word export methods

        private void HideDetermineRecordedStateLanguageControls()
        {
            this.determineRecordedStateUsingLabel.Hide();
            this.determineRecordedStateLanguageComboBox.Hide();
        }

        /**
         * Show the controls choosing the language that determines the recorded state
         */
        public void ShowDetermineRecordedStateLanguageControls()
        {
            this.determineRecordedStateUsingLabel.Show();
            this.determineRecordedStateLanguageComboBox.Show();
        }

        private void InitLanguageSelectionUI(LanguageSelectorOptions options)
        {
            // Every language control is hidden first, so each mode starts from the same state and
            // shows only what its flags ask for.
            this.languageGroupBox.Hide();
            this.HideDetermineRecordedStateLanguageControls();
            this.highlightRecordedLinesCheckBox.Hide();

            if (options.HasFlag(LanguageSelectorOptions.ShowDropDown))
            {
                this.ShowDetermineRecordedStateLanguageControls();
                // The combo holds language display names, the SupportedLanguages values, not
                // codes; ExecuteRecordingStats maps the chosen name back to a code.
                determineRecordedStateLanguageComboBox.Items.Clear();
                foreach (var language in mainForm.LoadedScript.SupportedLanguages)
                {
                    determineRecordedStateLanguageComboBox.Items.Add(language.Value);
                }
                // Preselects the active language, matched by name.
                determineRecordedStateLanguageComboBox.SelectedItem = Settings.ActiveLanguageName;

                if (options.HasFlag(LanguageSelectorOptions.ShowHighlightCheckbox))
                {
                    this.highlightRecordedLinesCheckBox.Visible = true;
                }

                UpdateLanguageComboBoxEnabledState();
            }

            if (options.HasFlag(LanguageSelectorOptions.ShowGroupBox))
            {
                this.languageGroupBox.Show();
                // The old controls are removed, so a second call does not stack a new set on top
                // of them.
                this.languageGroupBox.Controls.Clear();

                // Each language gets one control placed 28 pixels below the previous one, starting
                // at 40: the first at 40, the second at 68, the third at 96.
                int top = 40;
                int offset = 0;
                Control last = null;
                // Fill the group box with all available languages
                // The first language is always selected
                foreach (var language in mainForm.LoadedScript.SupportedLanguages)
                {
                    string languageName = language.Value;
                    string languageCode = language.Key;

                    if (options.HasFlag(LanguageSelectorOptions.AllowMultiSelect))
                    {
                        last = new CheckBox();
                        // The first language in SupportedLanguages' enumeration order starts
                        // checked.
                        if (language.Key == mainForm.LoadedScript.SupportedLanguages.First().Key)
                        {
                            ((CheckBox)last).Checked = true;
                        }
                    }
                    else
                    {
                        // RadioButton does not derive from CheckBox, and the language readers look
                        // only for CheckBox controls. Both modes that read this group box
                        // therefore pass AllowMultiSelect.
                        last = new RadioButton();
                        if (language.Key == mainForm.LoadedScript.SupportedLanguages.First().Key)
                        {
                            ((RadioButton)last).Checked = true;
                        }
                    }
                    last.Name = "radioButton" + languageName;
                    last.Text = languageName;
                    last.Top = top;
                    last.Left = 6;
                    // The Tag holds the language code, which the Word export and the audio report
                    // read back.
                    last.Tag = languageCode;
                    languageGroupBox.Controls.Add(last);
                    top = top + 28;
                    offset++;
                }
                if (last != null)
                {
                    // Shrinks or grows the box so it ends just below its last control. Height
                    // minus DisplayRectangle.Bottom is the space the box reserves under its
                    // display area, so a last control ending at 124 with an 8-pixel margin gives a
                    // box 132 high.
                    languageGroupBox.Height = last.Bottom + languageGroupBox.Height - languageGroupBox.DisplayRectangle.Bottom;
                }
            }
        }

        public void InitWordExport(string actorName, string characterName, List<ConversationModel> selectedConversations)
        {
            this.Text = "Export to Word";
            wordExportActorName = actorName;
            wordExportCharacterName = characterName;
            // Kept for WordAddConversationNode, which pre-checks these conversations while the
            // tree is built.
            wordExportSelectedConversations = selectedConversations;

            ExportSelectionButton.Text = "Export Selection";
            currentExportMode = ExportMode.ExportToWord;
            InitLanguageSelectionUI(LanguageSelectorOptions.ShowDropDown | LanguageSelectorOptions.ShowGroupBox | LanguageSelectorOptions.AllowMultiSelect | LanguageSelectorOptions.ShowHighlightCheckbox);
            // Highlighting starts off, and the combo stays disabled until the box is ticked,
            // because the enabled state set during InitLanguageSelectionUI does not reflect the
            // checkbox yet.
            this.highlightRecordedLinesCheckBox.Checked = false;
            this.determineRecordedStateLanguageComboBox.Enabled = false;

            // Initialize the treeview
            if (mainForm.LoadedScript != null)
            {
                BuildTreeView();
            }
        }

        /**
         * Add a node to the tree
         */
        private TreeNode WordAddConversationNode(ConversationModel conversation)
        {
            TreeNode conversationNode = currentlyExportedNode.Nodes.Add(conversation.Name);
            conversationNode.ImageKey = "Conversation";
            conversationNode.SelectedImageKey = "Conversation";
            conversationNode.Tag = conversation;
            conversationNode.EnsureVisible();
            conversationNode.ContextMenuStrip = this.exportContextMenuStrip;

            // Contains uses ConversationModel's equality to find preselected conversations.
            if ((wordExportSelectedConversations != null) && wordExportSelectedConversations.Contains(conversation))
            {
                conversationNode.Checked = true;
            }
            else
            {
                conversationNode.Checked = false;
            }
            return conversationNode;
        }

        /**
         * This method exports all the selected conversations into a Word file
         */
        private void ExportListConversationToWord(List<ConversationModel> conversations)
        {
            // Get a list of "enabled" languages (multiple languages possible)
            IEnumerable<string> languages = languageGroupBox.Controls
                .OfType<CheckBox>()
                .Where(cb => cb.Checked)
                .Select(cb => (string)cb.Tag);

            // Check if we have a valid selection..
            if (EnumerableUtil.IsEmpty(languages))
            {
                // The languages are the Tag codes of the checked CheckBoxes in the group box. With
                // none checked, the user is told and no file dialog opens.
                NotifyUserOfError("Please select at least one language before exporting!");
                return;
            }

            // Cancelling the file dialog leaves this window open without exporting.
            if (exportScriptToWordDialog.ShowDialog() == DialogResult.OK)
            {
                ExportToWordDocumentWithProgressBar(conversations, languages, exportScriptToWordDialog.FileName);
            }
        }

        private void ExportToWordDocumentWithProgressBar(List<ConversationModel> conversations, IEnumerable<string> languages, string exportFilePath)
        {
            this.Cursor = Cursors.WaitCursor;

            string highlightedLangCode = null;
            // Highlighting applies only when the checkbox is both visible and checked; otherwise
            // the exporter gets null.
            if (this.highlightRecordedLinesCheckBox.Visible && this.highlightRecordedLinesCheckBox.Checked)
            {
                // Takes the combo's selected item, which holds a SupportedLanguages value as
                // filled in by InitLanguageSelectionUI.
                highlightedLangCode = determineRecordedStateLanguageComboBox.SelectedItem.ToString();
            }

            System.ComponentModel.BackgroundWorker worker = null;
            bool success = false;
            string errorMessage = string.Empty;

            var exporter = new WordScriptExporter(LoadedScript, exportFilePath, wordExportActorName, wordExportCharacterName, highlightedLangCode, languages);
            exporter.ExportProgressInPercentChanged += (s, e) => worker.ReportProgress(exporter.ExportProgressInPercent);

            MainForm.AsyncWorkerData data = new MainForm.AsyncWorkerData
            {
                Work = (sender, args) =>
                {
                    worker = (System.ComponentModel.BackgroundWorker)sender;
                    // success decides the completion branch, and errorMessage is shown in the
                    // error text.
                    success = exporter.ExportConversations(conversations, out errorMessage);
                },
                OnCompletionAction =
                    () =>
                    {
                        if (success)
                        {
                            DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            // The {0} in this text receives errorMessage through the string.Format
                            // call in NotifyUserOfError.
                            NotifyUserOfError("There was a problem exporting to this Word file! Please be sure that the file is not currently opened or read-only and export again.\n\n({0})", errorMessage);
                        }
                        this.Cursor = Cursors.Default;
                    }
            };
            MainForm.mainForm.RunAsyncWithProgress(data);
        }

        private static void NotifyUserOfError(string format, params string[] args)
        {
            // The first argument is always treated as a format string, even when a call passes
            // only a message, and args fill its placeholders.
            string msg = string.Format(format, args);
            MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion

        #region Recording Stats methods

        public void InitRecordingStats()
        {
            Text = "Recording Stats";
            ExportSelectionButton.Text = "Execute";
            currentExportMode = ExportMode.RecordingStats;
            // Uses only the drop-down, with no group box and no highlight checkbox, so
            // UpdateLanguageComboBoxEnabledState leaves the combo enabled for choosing the
            // statistics language.
            InitLanguageSelectionUI(LanguageSelectorOptions.ShowDropDown);

            // Initialize the treeview
            if (mainForm.LoadedScript != null)
            {
                BuildTreeView();
            }
        }

        /**
         * Add a node to the tree
         */
        private TreeNode RecordingStatsAddConversationNode(ConversationModel conversation)
        {
            TreeNode conversationNode = currentlyExportedNode.Nodes.Add(conversation.Name);
            conversationNode.ImageKey = "Conversation";
            conversationNode.SelectedImageKey = "Conversation";
            conversationNode.Tag = conversation;
            conversationNode.EnsureVisible();
            conversationNode.ContextMenuStrip = this.exportContextMenuStrip;
            conversationNode.Checked = false; // We don't want this window to have any conversations pre-checked        
            return conversationNode;
        }

        /**
         * This method executes the gather/compute/display of recording stats
         */
        private async void ExecuteRecordingStats(List<ConversationModel> conversations)
        {
            // Produce the mandatory language code from the currently user selected parameters
            string languageName = determineRecordedStateLanguageComboBox.SelectedItem.ToString();
            // Maps the chosen display name back to its code. First throws if no language has that
            // name.
            var kvp = LoadedScript.SupportedLanguages.First(x => x.Value == languageName);
            string languageCode = kvp.Key;

            // Besides the chosen language, the collector also receives the script's default
            // language code.
            StatisticsCollectorPerActorAndCharacter statsCollector = new StatisticsCollectorPerActorAndCharacter(LoadedScript, conversations, languageCode, languageName, LoadedScript.DefaultLanguageCode);

            // The form is disabled while collection runs, so the selection cannot change and the
            // button cannot start a second run. Being async void, the click handler returns to the
            // UI at the await.
            Enabled = false;
            using (WaitCursor cursor = WaitCursor.Show(this))
            {
                await statsCollector.RunAsync();
            }
            Enabled = true;

            Core.Statistics.StatisticsTextUIDisplayer displayer = new Core.Statistics.StatisticsTextUIDisplayer(statsCollector);
            // The statistics open in their own modal window once collection finishes.
            displayer.ShowDialog();
        }

        #endregion

        #region Specific search location export methods

        public void InitSpecificSearchLocation(List<ConversationModel> conversations)
        {
            Text = "Choose some conversation to look in";
            ExportSelectionButton.Text = "Select";
            currentExportMode = ExportMode.SpecificSearchLocation;
            // Search mode hides the language group box and the drop-down, since only the
            // conversation selection is returned.
            languageGroupBox.Hide();
            this.HideDetermineRecordedStateLanguageControls();

            // Initialize the treeview
            specificSearchConversations = conversations;
            if (mainForm.LoadedScript != null)
            {
                BuildTreeView();
            }
        }

        /**
         * Add a node to the tree
         */
        private TreeNode SpecificSearchLocationAddConversationNode(ConversationModel conversation)
        {
            TreeNode conversationNode = currentlyExportedNode.Nodes.Add(conversation.Name);
            conversationNode.ImageKey = "Conversation";
            conversationNode.SelectedImageKey = "Conversation";
            conversationNode.Tag = conversation;
            conversationNode.EnsureVisible();
            conversationNode.ContextMenuStrip = this.exportContextMenuStrip;
            conversationNode.Checked = false; // We don't want this window to have any conversations pre-checked        
            return conversationNode;
        }

        private void ExecuteSpecificSearchLocation(List<ConversationModel> conversations)
        {
            // Refills the caller's list in place rather than replacing the reference, so the
            // caller's own variable sees the chosen conversations.
            specificSearchConversations.Clear();
            specificSearchConversations.AddRange(conversations.ToArray());

            // Closing with OK tells the caller the list now holds the selection.
            DialogResult = DialogResult.OK;
        }

        #endregion

        #region Report For Audio files methods

        public void InitReportForAudioFiles(string actorName, string characterName, List<ConversationModel> selectedConversations)
        {
            Text = "Find Missing Sound Files";
            ExportSelectionButton.Text = "Find";
            currentExportMode = ExportMode.ReportForAudioFiles;
            // A checkbox per language, with the first one checked; no drop-down is shown.
            InitLanguageSelectionUI(LanguageSelectorOptions.ShowGroupBox | LanguageSelectorOptions.AllowMultiSelect);

            // Initialize the treeview
            if (mainForm.LoadedScript != null)
            {
                BuildTreeView();
            }
        }

        /**
         * Add a node to the tree
         */
        private TreeNode ReportForAudioFilesAddConversationNode(ConversationModel conversation)
        {
            TreeNode conversationNode = currentlyExportedNode.Nodes.Add(conversation.Name);
            conversationNode.ImageKey = "Conversation";
            conversationNode.SelectedImageKey = "Conversation";
            conversationNode.Tag = conversation;
            conversationNode.EnsureVisible();
            conversationNode.ContextMenuStrip = this.exportContextMenuStrip;
            conversationNode.Checked = false; // We don't want this window to have any conversations pre-checked
            return conversationNode;
        }

        /**
         * This method opens the audio files report for the selected conversations and languages.
         */
        private void CreateReportForAudioFiles(List<ConversationModel> conversations)
        {
            // Get a list of selected languages
            string selectedLanguages = string.Empty;
            // Checked language codes are joined with commas, each new one placed in front. Boxes
            // for en, fr and de checked in that control order give "de,fr,en".
            foreach (Control control in languageGroupBox.Controls)
            {
                var checkBox = control as CheckBox;
                if (checkBox != null && checkBox.Checked)
                {
                    if (string.IsNullOrEmpty(selectedLanguages))
                    {
                        selectedLanguages = (string)control.Tag;
                    }
                    else
                    {
                        selectedLanguages = (string)control.Tag + "," + selectedLanguages;
                    }
                }
            }

            // Check if we have a valid selection..
            if (string.IsNullOrEmpty(selectedLanguages))
            {
                MessageBox.Show("Please select at least one language before creating report!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Show the report window
            ReportForAudioFilesWindow frm = new ReportForAudioFilesWindow(conversations, selectedLanguages, mainForm.LoadedScript);
            // The report opens modally, owned by this window, which stays open afterwards.
            frm.ShowDialog(this);
        }
        #endregion

    }
}
