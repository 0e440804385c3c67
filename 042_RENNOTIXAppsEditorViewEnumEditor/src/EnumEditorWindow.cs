/*
 * Docked editor for enum type resources. The label list view mirrors currentInstance's parallel
 * lists ItemNames, ItemDisplayNames and ItemValues index for index, so every add or move touches
 * all four together. Deprecation is kept by name in DeprecatedItemNames, so renames must update it
 * as well. Edits set dirty; New, Open and a successful save clear it, and New and Open first ask
 * through TrySave. Saving runs ValidateAndSave, then Save or SaveAs, then the source-control
 * prompt, then an XML write to the resource database.
 */
using System;
using System.Linq;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.Tools.Base;
using RENNOTIX.Base.SourceControl;

namespace RENNOTIX.Apps.Editor.View.EnumEditor
{
    public class EnumEditorWindow : DockWindow, IKeyboardShortcutScope
    {
        /// <summary>
        /// Root resource whose file path is the default folder for the open and save dialogs.
        /// </summary>
        private static readonly ResourceID ENUMTYPES_ROOTDIR_RESID = new ResourceID("assembly:/");

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupboxLabels;
        private System.Windows.Forms.TextBox textboxTypeName;
        private System.Windows.Forms.Label labelTypeName;
        private System.Windows.Forms.Button buttonUp;
        private System.Windows.Forms.Button buttonAddLabel;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Button buttonDown;
        private System.Windows.Forms.ToolStripButton tsbNew;
        private System.Windows.Forms.ToolStripButton tsbOpen;
        private System.Windows.Forms.ToolStripButton tsbSave;
        private System.Windows.Forms.ToolStrip toolstripActions;
        private System.Windows.Forms.ToolStripButton tsbSaveAs;
        private System.Windows.Forms.ListView listviewItems;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.Button buttonDeprecate;

        /// <summary>
        /// Null until New or Open; the labels group and both save buttons start disabled and are
        /// enabled only by EnableControls, which runs right after this is set.
        /// </summary>
        private EnumType currentInstance;
        /// <summary>
        /// An empty ResourceID (set by New) marks an enum that was never saved, so ValidateAndSave
        /// routes it to SaveAs.
        /// </summary>
        private ResourceID currentResourceID;

        /// <summary>
        /// True while there are unsaved edits; it decides whether New and Open prompt to save
        /// first.
        /// </summary>
        private bool dirty;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EnumEditorWindow));
            this.groupboxLabels = new System.Windows.Forms.GroupBox();
            this.buttonDeprecate = new System.Windows.Forms.Button();
            this.listviewItems = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.buttonDown = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.buttonUp = new System.Windows.Forms.Button();
            this.buttonAddLabel = new System.Windows.Forms.Button();
            this.textboxTypeName = new System.Windows.Forms.TextBox();
            this.labelTypeName = new System.Windows.Forms.Label();
            this.tsbNew = new System.Windows.Forms.ToolStripButton();
            this.tsbOpen = new System.Windows.Forms.ToolStripButton();
            this.tsbSave = new System.Windows.Forms.ToolStripButton();
            this.toolstripActions = new System.Windows.Forms.ToolStrip();
            this.tsbSaveAs = new System.Windows.Forms.ToolStripButton();
            this.groupboxLabels.SuspendLayout();
            this.toolstripActions.SuspendLayout();
            this.SuspendLayout();
            //
            // groupboxLabels
            //
            this.groupboxLabels.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupboxLabels.Controls.Add(this.buttonDeprecate);
            this.groupboxLabels.Controls.Add(this.listviewItems);
            this.groupboxLabels.Controls.Add(this.buttonDown);
            this.groupboxLabels.Controls.Add(this.buttonUp);
            this.groupboxLabels.Controls.Add(this.buttonAddLabel);
            this.groupboxLabels.Enabled = false;
            this.groupboxLabels.Location = new System.Drawing.Point(6, 54);
            this.groupboxLabels.Name = "groupboxLabels";
            this.groupboxLabels.Size = new System.Drawing.Size(378, 400);
            this.groupboxLabels.TabIndex = 2;
            this.groupboxLabels.TabStop = false;
            this.groupboxLabels.Text = "Labels";
            //
            // buttonDeprecate
            //
            this.buttonDeprecate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeprecate.Location = new System.Drawing.Point(297, 368);
            this.buttonDeprecate.Name = "buttonDeprecate";
            this.buttonDeprecate.Size = new System.Drawing.Size(75, 23);
            this.buttonDeprecate.TabIndex = 5;
            this.buttonDeprecate.Text = "Deprecate";
            this.buttonDeprecate.UseVisualStyleBackColor = true;
            this.buttonDeprecate.Click += new System.EventHandler(this.buttonDeprecate_Click);
            //
            // listviewItems
            //
            this.listviewItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName});
            this.colName.Text = "Name";
            this.colName.Width = 100;
            this.listviewItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listviewItems.FullRowSelect = true;
            this.listviewItems.GridLines = true;
            this.listviewItems.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listviewItems.HideSelection = false;
            this.listviewItems.LabelEdit = true;
            this.listviewItems.LabelWrap = false;
            this.listviewItems.Location = new System.Drawing.Point(6, 19);
            this.listviewItems.MultiSelect = false;
            this.listviewItems.Name = "listviewItems";
            this.listviewItems.ShowGroups = false;
            this.listviewItems.Size = new System.Drawing.Size(366, 343);
            this.listviewItems.TabIndex = 1;
            this.listviewItems.UseCompatibleStateImageBehavior = false;
            this.listviewItems.View = System.Windows.Forms.View.Details;
            this.listviewItems.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listviewItems_AfterLabelEdit);
            this.listviewItems.SelectedIndexChanged += new System.EventHandler(this.listviewItems_SelectedIndexChanged);
            this.listviewItems.Resize += new System.EventHandler(this.listviewItems_Resize);
            //
            // buttonDown
            //
            this.buttonDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonDown.ImageIndex = 0;
            this.buttonDown.ImageList = this.imageList;
            this.buttonDown.Location = new System.Drawing.Point(70, 368);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(26, 23);
            this.buttonDown.TabIndex = 4;
            this.buttonDown.UseVisualStyleBackColor = true;
            this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
            //
            // imageList
            //
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList.Images.SetKeyName(0, "BuilderDialog_movedown.bmp");
            this.imageList.Images.SetKeyName(1, "BuilderDialog_moveup.bmp");
            //
            // buttonUp
            //
            this.buttonUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonUp.ImageIndex = 1;
            this.buttonUp.ImageList = this.imageList;
            this.buttonUp.Location = new System.Drawing.Point(38, 368);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(26, 23);
            this.buttonUp.TabIndex = 3;
            this.buttonUp.UseVisualStyleBackColor = true;
            this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
            //
            // buttonAddLabel
            //
            this.buttonAddLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonAddLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonAddLabel.Location = new System.Drawing.Point(6, 368);
            this.buttonAddLabel.Name = "buttonAddLabel";
            this.buttonAddLabel.Size = new System.Drawing.Size(26, 23);
            this.buttonAddLabel.TabIndex = 2;
            this.buttonAddLabel.Text = "+";
            this.buttonAddLabel.UseVisualStyleBackColor = true;
            this.buttonAddLabel.Click += new System.EventHandler(this.buttonAddLabel_Click);
            //
            // textboxTypeName
            //
            this.textboxTypeName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textboxTypeName.Enabled = false;
            this.textboxTypeName.Location = new System.Drawing.Point(74, 28);
            this.textboxTypeName.Name = "textboxTypeName";
            this.textboxTypeName.Size = new System.Drawing.Size(310, 20);
            this.textboxTypeName.TabIndex = 0;
            //
            // labelTypeName
            //
            this.labelTypeName.AutoSize = true;
            this.labelTypeName.Enabled = false;
            this.labelTypeName.Location = new System.Drawing.Point(3, 31);
            this.labelTypeName.Name = "labelTypeName";
            this.labelTypeName.Size = new System.Drawing.Size(65, 13);
            this.labelTypeName.TabIndex = 4;
            this.labelTypeName.Text = "Type Name:";
            //
            // tsbNew
            //
            this.tsbNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbNew.Image = global::RENNOTIX.Apps.Editor.View.EnumEditor.Properties.Resources.New;
            this.tsbNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbNew.Name = "tsbNew";
            this.tsbNew.Size = new System.Drawing.Size(23, 22);
            this.tsbNew.Text = "New...";
            this.tsbNew.Click += new System.EventHandler(this.tsbNew_Click);
            //
            // tsbOpen
            //
            this.tsbOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbOpen.Image = global::RENNOTIX.Apps.Editor.View.EnumEditor.Properties.Resources.Open;
            this.tsbOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOpen.Name = "tsbOpen";
            this.tsbOpen.Size = new System.Drawing.Size(23, 22);
            this.tsbOpen.Text = "Open...";
            this.tsbOpen.Click += new System.EventHandler(this.tsbOpen_Click);
            //
            // tsbSave
            //
            this.tsbSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSave.Enabled = false;
            this.tsbSave.Image = global::RENNOTIX.Apps.Editor.View.EnumEditor.Properties.Resources.Save;
            this.tsbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSave.Name = "tsbSave";
            this.tsbSave.Size = new System.Drawing.Size(23, 22);
            this.tsbSave.Text = "Save...";
            this.tsbSave.Click += new System.EventHandler(this.tsbSave_Click);
            //
            // toolstripActions
            //
            this.toolstripActions.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolstripActions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbNew,
            this.tsbOpen,
            this.tsbSave,
            this.tsbSaveAs});
            this.toolstripActions.Location = new System.Drawing.Point(0, 0);
            this.toolstripActions.Name = "toolstripActions";
            this.toolstripActions.Size = new System.Drawing.Size(387, 25);
            this.toolstripActions.TabIndex = 5;
            //
            // tsbSaveAs
            //
            this.tsbSaveAs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSaveAs.Enabled = false;
            this.tsbSaveAs.Image = global::RENNOTIX.Apps.Editor.View.EnumEditor.Properties.Resources.SaveAs;
            this.tsbSaveAs.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveAs.Name = "tsbSaveAs";
            this.tsbSaveAs.Size = new System.Drawing.Size(23, 22);
            this.tsbSaveAs.Text = "Save As...";
            this.tsbSaveAs.Click += new System.EventHandler(this.tsbSaveAs_Click);
            //
            // EnumEditorWindow
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolstripActions);
            this.Controls.Add(this.labelTypeName);
            this.Controls.Add(this.textboxTypeName);
            this.Controls.Add(this.groupboxLabels);
            this.Name = "EnumEditorWindow";
            this.Size = new System.Drawing.Size(387, 460);
            this.Text = "Enum Editor";
            this.groupboxLabels.ResumeLayout(false);
            this.toolstripActions.ResumeLayout(false);
            this.toolstripActions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public EnumEditorWindow()
        {
            InitializeComponent();
            dirty = false;
        }

        #region Implementation of IKeyboardShortcutScope

        /// <summary>
        /// F2 begins an in-place rename of the selected label; any other key returns false so it
        /// counts as unhandled.
        /// </summary>
        public bool HandleShortcutKey(Keys keys)
        {
            switch (keys)
            {
                case Keys.F2:
                    TryEditSelectedLabel();
                    break;
                default:
                    return false;
            }

            return true;
        }

        public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
        {
            return HandleShortcutKey(keys);
        }

        /// <summary>
        /// Only key-down events are advertised in SupportedEvents, and key-up is never handled.
        /// </summary>
        public bool HandleShortcutKeyUp(Keys keys)
        {
            return false;
        }

        public KeyboardShortcutScopeEventType SupportedEvents
        {
            get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
        }

        #endregion

        private void buttonAddLabel_Click(object sender, EventArgs e)
        {
            // The new value is one past the current maximum, or 0 for an empty enum. Example:
            // values {0, 1, 5} give 6, so values are not reused even after labels are moved.
            uint nextValue = currentInstance.ItemValues.IsEmpty() ? 0 : currentInstance.ItemValues.Max() + 1;

            // An empty entry goes into each parallel list so indices stay aligned with the list
            // view. The edit that opens next refuses to leave the name empty.
            currentInstance.ItemNames.Add(string.Empty);
            currentInstance.ItemDisplayNames.Add(string.Empty);
            currentInstance.ItemValues.Add(nextValue);

            ListViewItem listViewItem = new ListViewItem();
            listviewItems.Items.Add(listViewItem);
            listViewItem.BeginEdit();

            dirty = true;
        }

        private void buttonUp_Click(object sender, EventArgs e)
        {
            MoveSelectedItemRelative(-1);
        }

        private void buttonDown_Click(object sender, EventArgs e)
        {
            MoveSelectedItemRelative(1);
        }

        private void buttonDeprecate_Click(object sender, EventArgs e)
        {
            if (!listviewItems.SelectedItems.IsEmpty())
            {
                ListViewItem item = listviewItems.SelectedItems[0];

                // Toggles the state by name: a deprecated label is reactivated with default
                // colours, otherwise it is greyed and its name is added to the list.
                if (currentInstance.DeprecatedItemNames.Contains(currentInstance.ItemNames[item.Index]))
                {
                    // reactivate label
                    item.BackColor = SystemColors.Window;
                    item.ForeColor = SystemColors.WindowText;
                    currentInstance.DeprecatedItemNames.Remove(currentInstance.ItemNames[item.Index]);
                }
                else
                {
                    // deprecate label
                    SetDeprecatedColors(item);
                    currentInstance.DeprecatedItemNames.Add(currentInstance.ItemNames[item.Index]);
                }

                UpdateDeprecateButton();
                dirty = true;
            }
        }

        private void listviewItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateDeprecateButton();
        }

        private void listviewItems_Resize(object sender, EventArgs e)
        {
            // Stretches the single column to the full width of the list.
            listviewItems.Columns[0].Width = listviewItems.Width;
        }

        private void tsbNew_Click(object sender, EventArgs e)
        {
            // prompt to save dirty state
            if (dirty && !TrySave()) { return; }

            // Starts a blank enum with an empty name and empty lists.
            currentInstance = new EnumType("", new System.Collections.Generic.List<string>(), 
                new System.Collections.Generic.List<uint>(), 
                new System.Collections.Generic.List<string>(),
                true, true);
            currentResourceID = new ResourceID();

            listviewItems.Items.Clear();
            textboxTypeName.Text = "";

            EnableControls();
            dirty = false;
        }

        private void tsbOpen_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Title = "Open Enum Type";
                openFileDialog.ValidateNames = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.CheckFileExists = true;
                openFileDialog.Filter = "Enum Types (*.enumtype)|*.enumtype";
                openFileDialog.FilterIndex = 0;
                // The dialog opens in the root folder, or in the folder of the loaded enum when
                // one has a resource ID.
                openFileDialog.InitialDirectory =
                    Singleton<ResourceDatabase>.Instance.
                    ConvertResourceIDToFilePath(ENUMTYPES_ROOTDIR_RESID);


                if (currentInstance != null && currentResourceID != null &&
                    !currentResourceID.IsEmpty)
                {
                    openFileDialog.InitialDirectory =
                        Path.GetDirectoryName(
                        Singleton<ResourceDatabase>.Instance.
                        ConvertResourceIDToFilePath(currentResourceID));
                }

                if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // prompt to save dirty state
                    if (dirty && !TrySave()) { return; }

                    // The lowercased path is used both for the extension check and for the
                    // resource ID conversion.
                    string lowerFileName = openFileDialog.FileName.ToLowerInvariant();
                    if (lowerFileName.EndsWith(".enumtype"))
                    {
                        SetCurrentInstance(Singleton<ResourceDatabase>.Instance.
                            ConvertFilePathToResourceID(lowerFileName));
                    }
                    else
                    {
                        Dialog.ShowError(this, "Unsupported fileformat");
                    }
                }
            }
        }

        private void listviewItems_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // WinForms passes a null Label when the text was not changed. Both typing an empty
            // name and leaving a freshly added empty label untouched are rejected, and editing
            // restarts.
            if ((e.Label != null && e.Label == string.Empty) ||
                (e.Label == null && listviewItems.Items[e.Item].Text == string.Empty))
            {
                HandleLabelError("Label names must not be empty!", e);
            }
            else if (e.Label != null)
            {
                // label was changed
                if (currentInstance.ItemNames.Contains(e.Label))
                {
                    HandleLabelError("Label names must be unique!", e);
                }
                else
                {
                    // Deprecation is stored by name, so a rename must rewrite the matching entry
                    // or the label would lose its deprecated state.
                    if (currentInstance.DeprecatedItemNames.Contains(currentInstance.ItemNames[e.Item]))
                    {
                        int deprecatedIndex = currentInstance.DeprecatedItemNames.IndexOf(currentInstance.ItemNames[e.Item]);
                        currentInstance.DeprecatedItemNames[deprecatedIndex] = e.Label;
                    }

                    currentInstance.ItemNames[e.Item] = e.Label;
                    // The display name is always set to the same text as the name.
                    currentInstance.ItemDisplayNames[e.Item] = e.Label;
                    dirty = true;
                }
            }
        }

        private void tsbSave_Click(object sender, EventArgs e)
        {
            ValidateAndSave();
        }

        private void tsbSaveAs_Click(object sender, EventArgs e)
        {
            // Save As validates first and always asks for a path, even when the enum already has
            // one.
            if (ValidateInput())
            {
                SaveAs();
            }
        }

        private void TryEditSelectedLabel()
        {
            if (!listviewItems.SelectedItems.IsEmpty())
            {
                listviewItems.SelectedItems[0].BeginEdit();
            }
        }

        private void HandleLabelError(string message, LabelEditEventArgs e)
        {
            Dialog.ShowError(message);
            // Cancelling reverts the list item text, and the edit is reopened immediately so the
            // user has to enter a valid name.
            e.CancelEdit = true;
            listviewItems.Items[e.Item].BeginEdit();
        }

        private void SetDeprecatedColors(ListViewItem item)
        {
            item.BackColor = Color.LightGray;
            item.ForeColor = Color.Gray;
        }

        private void UpdateDeprecateButton()
        {
            // With nothing selected, the button keeps its previous text.
            if (!listviewItems.SelectedItems.IsEmpty())
            {
                ListViewItem selectedItem = listviewItems.SelectedItems[0];

                if (currentInstance.DeprecatedItemNames.Contains(currentInstance.ItemNames[selectedItem.Index]))
                {
                    // can reactivate label
                    buttonDeprecate.Text = "Reactivate";
                }
                else
                {
                    // can deprecate label
                    buttonDeprecate.Text = "Deprecate";
                }
            }
        }

        private bool ValidateInput()
        {
            // Checks the list view texts, not ItemNames; uniqueness is enforced during label
            // editing, not here.
            if (listviewItems.Items.IsEmpty())
            {
                Dialog.ShowError("Enum must contain at least one label!");
                return false;
            }

            foreach (ListViewItem item in listviewItems.Items)
            {
                if (item.Text == null || item.Text == string.Empty)
                {
                    Dialog.ShowError("Enum label names must not be empty!");
                    return false;
                }
            }

            return true;
        }

        private void MoveSelectedItemRelative(int moveBy)
        {
            if (!listviewItems.SelectedItems.IsEmpty())
            {
                ListViewItem selectedItem = listviewItems.SelectedItems[0];
                int currIndex = selectedItem.Index;
                // -1 moves up and +1 moves down. Example: the first item moving up targets -1, and
                // MoveListItem ignores it. The deprecated list needs no move because it is keyed
                // by name.
                int targetIndex = currIndex + moveBy;

                MoveListItem(listviewItems.Items, currIndex, targetIndex);
                MoveListItem(currentInstance.ItemNames, currIndex, targetIndex);
                MoveListItem(currentInstance.ItemDisplayNames, currIndex, targetIndex);
                MoveListItem(currentInstance.ItemValues, currIndex, targetIndex);
 
                dirty = true;
            }
        }
        private void MoveListItem(IList list, int oldIndex, int newIndex)
        {
            // Check whether not out of bounds
            if ((newIndex > -1) && (newIndex < list.Count))
            {
                // Do the Remove/Insert
                object oldValue = list[oldIndex];
                // Remove, then insert at the target. Example: [A,B,C] moving index 1 to 2 gives
                // [A,C] and then [A,C,B].
                list.RemoveAt(oldIndex);
                list.Insert(newIndex, oldValue);
            }
        }

        /// <summary>
        /// The type-name box is left disabled; the name is taken from the file name chosen in
        /// SaveAs.
        /// </summary>
        private void EnableControls()
        {
            labelTypeName.Enabled = true;
            groupboxLabels.Enabled = true;
            tsbSave.Enabled = true;
            tsbSaveAs.Enabled = true;
        }

        private void UpdateControls()
        {
            // Rebuilds the list from the model and reapplies the grey colours to deprecated names.
            textboxTypeName.Text = currentInstance.Name;
            listviewItems.Items.Clear();
            foreach (string itemName in currentInstance.ItemNames)
            {
                ListViewItem item = new ListViewItem(itemName);
                listviewItems.Items.Add(item);

                if (currentInstance.DeprecatedItemNames.Contains(itemName))
                {
                    SetDeprecatedColors(item);
                }
            }
        }

        private void SetCurrentInstance(ResourceID resourceID)
        {
            currentResourceID = resourceID;
            currentInstance = DynamicType.LoadTypeInfo(resourceID) as EnumType;

            // Opening also runs the source-control check, so the user may be asked to check out
            // the enum right away.
            UpdateSourceControlStatus();
            UpdateControls();
            EnableControls();

            dirty = false;
        }

        private bool TrySave()
        {
            DialogQuestion question =
                new DialogQuestion("Saving",
                    "Do you want to save your changes to the current enum?",
                    DialogQuestion.YesNoCancel,
                    DialogQuestion.Yes);
            // Ask returns a button index, which is mapped back to the button constant. Yes returns
            // the save result, so a failed save or cancelled Save As also aborts the caller; No
            // proceeds without saving; Cancel aborts.
            switch (question.Buttons[Dialog.Ask(this, question)])
            {
                case DialogQuestion.Yes:
                    return ValidateAndSave();
                case DialogQuestion.No:
                    return true;
                case DialogQuestion.Cancel:
                    return false;
            }

            // Reached only if the chosen button is not Yes, No or Cancel.
            G2Debug.Fail("Unhandled DialogResult!");
            return false;
        }

        private bool ValidateAndSave()
        {
            if (ValidateInput())
            {
                // A known resource is saved in place; otherwise the user is asked for a path.
                if (currentResourceID != null && !currentResourceID.IsEmpty)
                {
                    return Save();
                }
                return SaveAs();
            }
            return false;
        }

        private bool SaveAs()
        {
            using (var saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Title = "Save Enum Type";
                saveFileDialog.ValidateNames = true;
                saveFileDialog.CheckPathExists = true;
                saveFileDialog.Filter = "Enum Types (*.enumtype)|*.enumtype";
                saveFileDialog.FilterIndex = 0;
                saveFileDialog.InitialDirectory =
                    Singleton<ResourceDatabase>.Instance.
                    ConvertResourceIDToFilePath(ENUMTYPES_ROOTDIR_RESID);


                if (currentInstance != null && currentResourceID != null &&
                    !currentResourceID.IsEmpty)
                {
                    saveFileDialog.InitialDirectory =
                        Path.GetDirectoryName(
                        Singleton<ResourceDatabase>.Instance.
                        ConvertResourceIDToFilePath(currentResourceID));
                }

                if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    string lowerFileName = saveFileDialog.FileName.ToLowerInvariant();
                    if (lowerFileName.EndsWith(".enumtype"))
                    {
                        // The resource ID and Name are set before writing. Name comes from the
                        // lowercased file name, e.g. "...\Colors.enumtype" gives "colors", and
                        // UpdateControls then shows it.
                        currentResourceID =
                            Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(lowerFileName);
                        currentInstance.Name = Path.GetFileNameWithoutExtension(lowerFileName);

                        bool result = Save();
                        if (result) { UpdateControls(); }
                        return result;
                    }
                    // The filter offers only .enumtype, but a typed name with another extension
                    // ends here and returns false.
                    Dialog.ShowError(this, "Unsupported fileformat");
                }
            }

            return false;
        }

        private bool Save()
        {
            // The source-control prompt runs before the write so a check-out can happen first.
            UpdateSourceControlStatus();

            bool result = SerializeCurrentInstance();
            // Dirty is cleared only when the write succeeds.
            dirty = !result;

            return result;
        }

        private void UpdateSourceControlStatus()
        {
            // Nothing is asked when the resource is already in our change list. Otherwise, when
            // isUnderSC is true, the out flag chooses between offering a check-out and offering to
            // add the enum.
            if (!ResourceSourceControl.GetStatus(SourceControl.Instance, currentResourceID).inOurChangeList)
            {
                bool isInSourceControlButNotChecked;
                bool isUnderSC = ResourceSourceControl.IsUnderSourceControl(SourceControl.Instance, currentResourceID, out isInSourceControlButNotChecked);
                if (isUnderSC)
                {
                    if (isInSourceControlButNotChecked)
                    {
                        DialogQuestion question = new DialogQuestion("Source Control", "Do you want to check out the enum?", DialogQuestion.YesNo, DialogQuestion.Yes);
                        if (question.Buttons[Dialog.Ask(this, question)] == DialogQuestion.Yes)
                        {
                            ResourceSourceControl.CheckOutWithUserErrors(SourceControl.Instance, currentResourceID);
                        }
                    }
                    else
                    {
                        DialogQuestion question = new DialogQuestion("Source Control", "Do you want to add the enum to source control?", DialogQuestion.YesNo, DialogQuestion.Yes);
                        if (question.Buttons[Dialog.Ask(this, question)] == DialogQuestion.Yes)
                        {
                            ResourceSourceControl.AddToSourceControl(SourceControl.Instance, currentResourceID);
                        }
                    }
                }
            }
        }

        private bool SerializeCurrentInstance()
        {
            try
            {
                // Any exception from creating the resource or serializing is caught; the user sees
                // an error and false is returned, so dirty stays true.
                using (Stream outStream = Singleton<ResourceDatabase>.Instance.CreateResource(currentResourceID))
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.OmitXmlDeclaration = true;
                    settings.NewLineOnAttributes = true;

                    XmlWriter writer = XmlWriter.Create(outStream, settings);
                    // The enum is written with declared type object under a root element named
                    // "root".
                    G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(object), currentInstance, "root", writer);

                    // Pushes the writer's buffered output into the stream before the using block
                    // disposes it.
                    writer.Flush();

                    return true;
                }
            }
            catch (Exception)
            {
                Dialog.ShowError("Error writing to file!");
            }

            return false;
        }
    }
}
