namespace RENNOTIX.Apps.Sweet.SweetDLL.SolutionExplorer
{
    partial class FolderPropertiesWindow
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.nameLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.OKButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.templateTextBox = new System.Windows.Forms.TextBox();
            this.templateLabel = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.propertiesTab = new System.Windows.Forms.TabPage();
            this.soundDefinitionsGroupBox = new System.Windows.Forms.GroupBox();
            this.soundDefinitionsFallbackStateLabel = new System.Windows.Forms.Label();
            this.soundDefinitionsCheckBox = new System.Windows.Forms.CheckBox();
            this.fallbackSoundDefinitionComboBox = new System.Windows.Forms.ComboBox();
            this.fallbackSoundDefinitionNotFoundAlertIcon = new System.Windows.Forms.PictureBox();
            this.fallbackSoundDefinitionLabel = new System.Windows.Forms.Label();
            this.ralbetroGroupBox = new System.Windows.Forms.GroupBox();
            this.ralbetroObjectTypeComboBox = new System.Windows.Forms.ComboBox();
            this.ralbetroObjectTypeLabel = new System.Windows.Forms.Label();
            this.playEventCheckBox = new System.Windows.Forms.CheckBox();
            this.actorMixerCheckBox = new System.Windows.Forms.CheckBox();
            this.templateTab = new System.Windows.Forms.TabPage();
            this.characterClassesGroupBox = new System.Windows.Forms.GroupBox();
            this.characterClassesListBox = new System.Windows.Forms.ListBox();
            this.deleteCharacterClassButton = new System.Windows.Forms.Button();
            this.addCharacterClassButton = new System.Windows.Forms.Button();
            this.targetAddRemoveExplanationLabel = new System.Windows.Forms.Label();
            this.templateTargetsListBox = new System.Windows.Forms.ListBox();
            this.templateTargetsLabel = new System.Windows.Forms.Label();
            this.characterClassesTab = new System.Windows.Forms.TabPage();
            this.characterClassesSelectionControl = new CharacterClassesSelectionControl();
            this.fallbackSoundDefinitionNotFoundAlertIconToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.statisticsControl = new StatisticsControl();
            this.tabControl.SuspendLayout();
            this.propertiesTab.SuspendLayout();
            this.soundDefinitionsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fallbackSoundDefinitionNotFoundAlertIcon)).BeginInit();
            this.ralbetroGroupBox.SuspendLayout();
            this.templateTab.SuspendLayout();
            this.characterClassesGroupBox.SuspendLayout();
            this.characterClassesTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(0, 3);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(35, 15);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Name";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.nameTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.nameTextBox.Location = new System.Drawing.Point(3, 21);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.ReadOnly = true;
            this.nameTextBox.Size = new System.Drawing.Size(452, 22);
            this.nameTextBox.TabIndex = 1;
            // 
            // OKButton
            // 
            this.OKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OKButton.Location = new System.Drawing.Point(322, 385);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 27);
            this.OKButton.TabIndex = 3;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(403, 385);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 27);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // templateTextBox
            // 
            this.templateTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.templateTextBox.Enabled = false;
            this.templateTextBox.Location = new System.Drawing.Point(3, 21);
            this.templateTextBox.Name = "templateTextBox";
            this.templateTextBox.Size = new System.Drawing.Size(452, 22);
            this.templateTextBox.TabIndex = 10;
            // 
            // templateLabel
            // 
            this.templateLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.templateLabel.AutoSize = true;
            this.templateLabel.Location = new System.Drawing.Point(4, 3);
            this.templateLabel.Name = "templateLabel";
            this.templateLabel.Size = new System.Drawing.Size(77, 15);
            this.templateLabel.TabIndex = 9;
            this.templateLabel.Text = "Template Root";
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.propertiesTab);
            this.tabControl.Controls.Add(this.templateTab);
            this.tabControl.Controls.Add(this.characterClassesTab);
            this.tabControl.Location = new System.Drawing.Point(12, 12);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(466, 367);
            this.tabControl.TabIndex = 11;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // propertiesTab
            // 
            this.propertiesTab.BackColor = System.Drawing.SystemColors.Control;
            this.propertiesTab.Controls.Add(this.statisticsControl);
            this.propertiesTab.Controls.Add(this.soundDefinitionsGroupBox);
            this.propertiesTab.Controls.Add(this.ralbetroGroupBox);
            this.propertiesTab.Controls.Add(this.nameTextBox);
            this.propertiesTab.Controls.Add(this.nameLabel);
            this.propertiesTab.Location = new System.Drawing.Point(4, 24);
            this.propertiesTab.Name = "propertiesTab";
            this.propertiesTab.Padding = new System.Windows.Forms.Padding(3);
            this.propertiesTab.Size = new System.Drawing.Size(458, 339);
            this.propertiesTab.TabIndex = 0;
            this.propertiesTab.Text = "Properties";
            // 
            // soundDefinitionsGroupBox
            // 
            this.soundDefinitionsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.soundDefinitionsGroupBox.AutoSize = true;
            this.soundDefinitionsGroupBox.Controls.Add(this.soundDefinitionsFallbackStateLabel);
            this.soundDefinitionsGroupBox.Controls.Add(this.soundDefinitionsCheckBox);
            this.soundDefinitionsGroupBox.Controls.Add(this.fallbackSoundDefinitionComboBox);
            this.soundDefinitionsGroupBox.Controls.Add(this.fallbackSoundDefinitionNotFoundAlertIcon);
            this.soundDefinitionsGroupBox.Controls.Add(this.fallbackSoundDefinitionLabel);
            this.soundDefinitionsGroupBox.Location = new System.Drawing.Point(3, 170);
            this.soundDefinitionsGroupBox.Name = "soundDefinitionsGroupBox";
            this.soundDefinitionsGroupBox.Size = new System.Drawing.Size(452, 112);
            this.soundDefinitionsGroupBox.TabIndex = 20;
            this.soundDefinitionsGroupBox.TabStop = false;
            this.soundDefinitionsGroupBox.Text = "Sound Definitions";
            // 
            // soundDefinitionsFallbackStateLabel
            // 
            this.soundDefinitionsFallbackStateLabel.AutoSize = true;
            this.soundDefinitionsFallbackStateLabel.Location = new System.Drawing.Point(3, 79);
            this.soundDefinitionsFallbackStateLabel.Name = "soundDefinitionsFallbackStateLabel";
            this.soundDefinitionsFallbackStateLabel.Size = new System.Drawing.Size(108, 15);
            this.soundDefinitionsFallbackStateLabel.TabIndex = 19;
            this.soundDefinitionsFallbackStateLabel.Text = "No sound definitions.";
            // 
            // soundDefinitionsCheckBox
            // 
            this.soundDefinitionsCheckBox.AutoSize = true;
            this.soundDefinitionsCheckBox.Location = new System.Drawing.Point(6, 21);
            this.soundDefinitionsCheckBox.Name = "soundDefinitionsCheckBox";
            this.soundDefinitionsCheckBox.Size = new System.Drawing.Size(110, 19);
            this.soundDefinitionsCheckBox.TabIndex = 14;
            this.soundDefinitionsCheckBox.Text = "Sound Definitions";
            this.soundDefinitionsCheckBox.UseVisualStyleBackColor = true;
            this.soundDefinitionsCheckBox.CheckedChanged += new System.EventHandler(this.soundDefinitionsCheckBox_CheckedChanged);
            // 
            // fallbackSoundDefinitionComboBox
            // 
            this.fallbackSoundDefinitionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fallbackSoundDefinitionComboBox.FormattingEnabled = true;
            this.fallbackSoundDefinitionComboBox.Location = new System.Drawing.Point(57, 43);
            this.fallbackSoundDefinitionComboBox.Name = "fallbackSoundDefinitionComboBox";
            this.fallbackSoundDefinitionComboBox.Size = new System.Drawing.Size(254, 23);
            this.fallbackSoundDefinitionComboBox.TabIndex = 16;
            this.fallbackSoundDefinitionComboBox.SelectedIndexChanged += new System.EventHandler(this.fallbackSoundDefinitionComboBox_SelectedIndexChanged);
            // 
            // fallbackSoundDefinitionNotFoundAlertIcon
            // 
            this.fallbackSoundDefinitionNotFoundAlertIcon.Location = new System.Drawing.Point(317, 43);
            this.fallbackSoundDefinitionNotFoundAlertIcon.Name = "fallbackSoundDefinitionNotFoundAlertIcon";
            this.fallbackSoundDefinitionNotFoundAlertIcon.Size = new System.Drawing.Size(18, 20);
            this.fallbackSoundDefinitionNotFoundAlertIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.fallbackSoundDefinitionNotFoundAlertIcon.TabIndex = 18;
            this.fallbackSoundDefinitionNotFoundAlertIcon.TabStop = false;
            this.fallbackSoundDefinitionNotFoundAlertIconToolTip.SetToolTip(this.fallbackSoundDefinitionNotFoundAlertIcon, "A Parent Sound Definition was set but Sweet was unable to find the Sound Definition that it referenced.");
            // 
            // fallbackSoundDefinitionLabel
            // 
            this.fallbackSoundDefinitionLabel.AutoSize = true;
            this.fallbackSoundDefinitionLabel.Location = new System.Drawing.Point(3, 47);
            this.fallbackSoundDefinitionLabel.Name = "fallbackSoundDefinitionLabel";
            this.fallbackSoundDefinitionLabel.Size = new System.Drawing.Size(48, 15);
            this.fallbackSoundDefinitionLabel.TabIndex = 15;
            this.fallbackSoundDefinitionLabel.Text = "Fallback";
            this.fallbackSoundDefinitionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // ralbetroGroupBox
            // 
            this.ralbetroGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.ralbetroGroupBox.AutoSize = true;
            this.ralbetroGroupBox.Controls.Add(this.ralbetroObjectTypeComboBox);
            this.ralbetroGroupBox.Controls.Add(this.ralbetroObjectTypeLabel);
            this.ralbetroGroupBox.Controls.Add(this.playEventCheckBox);
            this.ralbetroGroupBox.Controls.Add(this.actorMixerCheckBox);
            this.ralbetroGroupBox.Location = new System.Drawing.Point(3, 49);
            this.ralbetroGroupBox.Name = "ralbetroGroupBox";
            this.ralbetroGroupBox.Size = new System.Drawing.Size(452, 115);
            this.ralbetroGroupBox.TabIndex = 19;
            this.ralbetroGroupBox.TabStop = false;
            this.ralbetroGroupBox.Text = "Ralbetro";
            // 
            // ralbetroObjectTypeComboBox
            // 
            this.ralbetroObjectTypeComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.ralbetroObjectTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ralbetroObjectTypeComboBox.FormattingEnabled = true;
            this.ralbetroObjectTypeComboBox.Location = new System.Drawing.Point(79, 21);
            this.ralbetroObjectTypeComboBox.Name = "ralbetroObjectTypeComboBox";
            this.ralbetroObjectTypeComboBox.Size = new System.Drawing.Size(188, 23);
            this.ralbetroObjectTypeComboBox.TabIndex = 10;
            this.ralbetroObjectTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.ralbetroObjectTypeComboBox_SelectedIndexChanged);
            // 
            // ralbetroObjectTypeLabel
            // 
            this.ralbetroObjectTypeLabel.AutoSize = true;
            this.ralbetroObjectTypeLabel.Location = new System.Drawing.Point(6, 24);
            this.ralbetroObjectTypeLabel.Name = "ralbetroObjectTypeLabel";
            this.ralbetroObjectTypeLabel.Size = new System.Drawing.Size(67, 15);
            this.ralbetroObjectTypeLabel.TabIndex = 9;
            this.ralbetroObjectTypeLabel.Text = "Object Type";
            // 
            // playEventCheckBox
            // 
            this.playEventCheckBox.AutoSize = true;
            this.playEventCheckBox.Location = new System.Drawing.Point(9, 75);
            this.playEventCheckBox.Name = "playEventCheckBox";
            this.playEventCheckBox.Size = new System.Drawing.Size(78, 19);
            this.playEventCheckBox.TabIndex = 13;
            this.playEventCheckBox.Text = "Play Event";
            this.playEventCheckBox.UseVisualStyleBackColor = true;
            this.playEventCheckBox.CheckedChanged += new System.EventHandler(this.playEventCheckBox_CheckedChanged);
            // 
            // actorMixerCheckBox
            // 
            this.actorMixerCheckBox.AutoSize = true;
            this.actorMixerCheckBox.Location = new System.Drawing.Point(9, 50);
            this.actorMixerCheckBox.Name = "actorMixerCheckBox";
            this.actorMixerCheckBox.Size = new System.Drawing.Size(83, 19);
            this.actorMixerCheckBox.TabIndex = 12;
            this.actorMixerCheckBox.Text = "Actor-Mixer";
            this.actorMixerCheckBox.UseVisualStyleBackColor = true;
            // 
            // templateTab
            // 
            this.templateTab.BackColor = System.Drawing.SystemColors.Control;
            this.templateTab.Controls.Add(this.characterClassesGroupBox);
            this.templateTab.Controls.Add(this.targetAddRemoveExplanationLabel);
            this.templateTab.Controls.Add(this.templateTargetsListBox);
            this.templateTab.Controls.Add(this.templateTargetsLabel);
            this.templateTab.Controls.Add(this.templateLabel);
            this.templateTab.Controls.Add(this.templateTextBox);
            this.templateTab.Location = new System.Drawing.Point(4, 24);
            this.templateTab.Name = "templateTab";
            this.templateTab.Size = new System.Drawing.Size(458, 339);
            this.templateTab.TabIndex = 1;
            this.templateTab.Text = "Template";
            // 
            // characterClassesGroupBox
            // 
            this.characterClassesGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.characterClassesGroupBox.Controls.Add(this.characterClassesListBox);
            this.characterClassesGroupBox.Controls.Add(this.deleteCharacterClassButton);
            this.characterClassesGroupBox.Controls.Add(this.addCharacterClassButton);
            this.characterClassesGroupBox.Location = new System.Drawing.Point(3, 180);
            this.characterClassesGroupBox.Name = "characterClassesGroupBox";
            this.characterClassesGroupBox.Size = new System.Drawing.Size(452, 159);
            this.characterClassesGroupBox.TabIndex = 14;
            this.characterClassesGroupBox.TabStop = false;
            this.characterClassesGroupBox.Text = "Character Classes";
            // 
            // characterClassesListBox
            // 
            this.characterClassesListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.characterClassesListBox.FormattingEnabled = true;
            this.characterClassesListBox.ItemHeight = 15;
            this.characterClassesListBox.Location = new System.Drawing.Point(4, 22);
            this.characterClassesListBox.Name = "characterClassesListBox";
            this.characterClassesListBox.ScrollAlwaysVisible = true;
            this.characterClassesListBox.Size = new System.Drawing.Size(359, 124);
            this.characterClassesListBox.TabIndex = 3;
            this.characterClassesListBox.SelectedIndexChanged += new System.EventHandler(this.characterClassesListBox_SelectedIndexChanged);
            // 
            // deleteCharacterClassButton
            // 
            this.deleteCharacterClassButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.deleteCharacterClassButton.Location = new System.Drawing.Point(371, 51);
            this.deleteCharacterClassButton.Name = "deleteCharacterClassButton";
            this.deleteCharacterClassButton.Size = new System.Drawing.Size(75, 23);
            this.deleteCharacterClassButton.TabIndex = 2;
            this.deleteCharacterClassButton.Text = "Delete";
            this.deleteCharacterClassButton.UseVisualStyleBackColor = true;
            this.deleteCharacterClassButton.Click += new System.EventHandler(this.deleteCharacterClassButton_Click);
            // 
            // addCharacterClassButton
            // 
            this.addCharacterClassButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addCharacterClassButton.Location = new System.Drawing.Point(370, 22);
            this.addCharacterClassButton.Name = "addCharacterClassButton";
            this.addCharacterClassButton.Size = new System.Drawing.Size(75, 23);
            this.addCharacterClassButton.TabIndex = 1;
            this.addCharacterClassButton.Text = "Add";
            this.addCharacterClassButton.UseVisualStyleBackColor = true;
            this.addCharacterClassButton.Click += new System.EventHandler(this.addCharacterClassButton_Click);
            // 
            // targetAddRemoveExplanationLabel
            // 
            this.targetAddRemoveExplanationLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.targetAddRemoveExplanationLabel.AutoSize = true;
            this.targetAddRemoveExplanationLabel.Location = new System.Drawing.Point(372, 64);
            this.targetAddRemoveExplanationLabel.MaximumSize = new System.Drawing.Size(80, 0);
            this.targetAddRemoveExplanationLabel.Name = "targetAddRemoveExplanationLabel";
            this.targetAddRemoveExplanationLabel.Size = new System.Drawing.Size(79, 105);
            this.targetAddRemoveExplanationLabel.TabIndex = 13;
            this.targetAddRemoveExplanationLabel.Text = "To add or remove targets, right click on the target folder in the Solution tree view.";
            // 
            // templateTargetsListBox
            // 
            this.templateTargetsListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.templateTargetsListBox.FormattingEnabled = true;
            this.templateTargetsListBox.ItemHeight = 15;
            this.templateTargetsListBox.Location = new System.Drawing.Point(3, 64);
            this.templateTargetsListBox.Name = "templateTargetsListBox";
            this.templateTargetsListBox.ScrollAlwaysVisible = true;
            this.templateTargetsListBox.Size = new System.Drawing.Size(363, 109);
            this.templateTargetsListBox.Sorted = true;
            this.templateTargetsListBox.TabIndex = 12;
            this.templateTargetsListBox.SelectedIndexChanged += new System.EventHandler(this.templateTargetsListBox_SelectedIndexChanged);
            // 
            // templateTargetsLabel
            // 
            this.templateTargetsLabel.AutoSize = true;
            this.templateTargetsLabel.Location = new System.Drawing.Point(4, 46);
            this.templateTargetsLabel.Name = "templateTargetsLabel";
            this.templateTargetsLabel.Size = new System.Drawing.Size(45, 15);
            this.templateTargetsLabel.TabIndex = 11;
            this.templateTargetsLabel.Text = "Targets";
            // 
            // characterClassesTab
            // 
            this.characterClassesTab.BackColor = System.Drawing.SystemColors.Control;
            this.characterClassesTab.Controls.Add(this.characterClassesSelectionControl);
            this.characterClassesTab.Location = new System.Drawing.Point(4, 24);
            this.characterClassesTab.Name = "characterClassesTab";
            this.characterClassesTab.Size = new System.Drawing.Size(458, 339);
            this.characterClassesTab.TabIndex = 2;
            this.characterClassesTab.Text = "Character Classes";
            // 
            // characterClassesSelectionControl
            // 
            this.characterClassesSelectionControl.Location = new System.Drawing.Point(0, 3);
            this.characterClassesSelectionControl.Name = "characterClassesSelectionControl";
            this.characterClassesSelectionControl.SelectionGroupBoxTitle = "Valid for character classes";
            this.characterClassesSelectionControl.Size = new System.Drawing.Size(458, 336);
            this.characterClassesSelectionControl.TabIndex = 0;
            // 
            // statisticsControl
            // 
            this.statisticsControl.Location = new System.Drawing.Point(3, 289);
            this.statisticsControl.Name = "statisticsControl";
            this.statisticsControl.Size = new System.Drawing.Size(449, 47);
            this.statisticsControl.TabIndex = 21;
            // 
            // FolderPropertiesWindow
            // 
            this.AcceptButton = this.OKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(490, 425);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.OKButton);
            this.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new System.Drawing.Size(431, 214);
            this.Name = "FolderPropertiesWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Properties";
            this.tabControl.ResumeLayout(false);
            this.propertiesTab.ResumeLayout(false);
            this.propertiesTab.PerformLayout();
            this.soundDefinitionsGroupBox.ResumeLayout(false);
            this.soundDefinitionsGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fallbackSoundDefinitionNotFoundAlertIcon)).EndInit();
            this.ralbetroGroupBox.ResumeLayout(false);
            this.ralbetroGroupBox.PerformLayout();
            this.templateTab.ResumeLayout(false);
            this.templateTab.PerformLayout();
            this.characterClassesGroupBox.ResumeLayout(false);
            this.characterClassesTab.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.TextBox templateTextBox;
        private System.Windows.Forms.Label templateLabel;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage propertiesTab;
        private System.Windows.Forms.Label templateTargetsLabel;
        private System.Windows.Forms.ListBox templateTargetsListBox;
        private System.Windows.Forms.TabPage templateTab;
        private System.Windows.Forms.Label ralbetroObjectTypeLabel;
        private System.Windows.Forms.ComboBox ralbetroObjectTypeComboBox;
        private System.Windows.Forms.CheckBox actorMixerCheckBox;
        private System.Windows.Forms.CheckBox playEventCheckBox;
        private System.Windows.Forms.CheckBox soundDefinitionsCheckBox;
        private System.Windows.Forms.ComboBox fallbackSoundDefinitionComboBox;
        private System.Windows.Forms.Label fallbackSoundDefinitionLabel;
        private System.Windows.Forms.PictureBox fallbackSoundDefinitionNotFoundAlertIcon;
        private System.Windows.Forms.ToolTip fallbackSoundDefinitionNotFoundAlertIconToolTip;
        private System.Windows.Forms.GroupBox soundDefinitionsGroupBox;
        private System.Windows.Forms.GroupBox ralbetroGroupBox;
        private System.Windows.Forms.Label soundDefinitionsFallbackStateLabel;
        private System.Windows.Forms.GroupBox characterClassesGroupBox;
        private System.Windows.Forms.Button deleteCharacterClassButton;
        private System.Windows.Forms.Button addCharacterClassButton;
        private System.Windows.Forms.Label targetAddRemoveExplanationLabel;
        private System.Windows.Forms.ListBox characterClassesListBox;
        private System.Windows.Forms.TabPage characterClassesTab;
        private CharacterClassesSelectionControl characterClassesSelectionControl;
        private StatisticsControl statisticsControl;
    }
}
