namespace RENNOTIX.Apps.Sweet.SweetDLL.SolutionExplorer
{
    partial class ConversationPropertiesWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.nameLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.OKButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.propertiesTabPage = new System.Windows.Forms.TabPage();
            this.ralbetroGroupBox = new System.Windows.Forms.GroupBox();
            this.ralbetroObjectTypeComboBox = new System.Windows.Forms.ComboBox();
            this.playEventCheckBox = new System.Windows.Forms.CheckBox();
            this.ralbetroObjectTypeLabel = new System.Windows.Forms.Label();
            this.soundDefinitionsGroupBox = new System.Windows.Forms.GroupBox();
            this.soundDefinitionOverrideStateLabel = new System.Windows.Forms.Label();
            this.characterClassesTabPage = new System.Windows.Forms.TabPage();
            this.characterClassesSelectionControl = new RENNOTIX.Apps.Sweet.SweetDLL.SolutionExplorer.CharacterClassesSelectionControl();
            this.statisticsControl = new RENNOTIX.Apps.Sweet.SweetDLL.SolutionExplorer.StatisticsControl();
            this.tabControl.SuspendLayout();
            this.propertiesTabPage.SuspendLayout();
            this.ralbetroGroupBox.SuspendLayout();
            this.soundDefinitionsGroupBox.SuspendLayout();
            this.characterClassesTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(9, 3);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(35, 15);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Name";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.nameTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.nameTextBox.Location = new System.Drawing.Point(6, 21);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.ReadOnly = true;
            this.nameTextBox.Size = new System.Drawing.Size(460, 22);
            this.nameTextBox.TabIndex = 1;
            // 
            // OKButton
            // 
            this.OKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OKButton.Location = new System.Drawing.Point(336, 275);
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
            this.cancelButton.Location = new System.Drawing.Point(417, 275);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 27);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.propertiesTabPage);
            this.tabControl.Controls.Add(this.characterClassesTabPage);
            this.tabControl.Location = new System.Drawing.Point(12, 12);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(480, 257);
            this.tabControl.TabIndex = 11;
            // 
            // propertiesTabPage
            // 
            this.propertiesTabPage.BackColor = System.Drawing.SystemColors.Control;
            this.propertiesTabPage.Controls.Add(this.statisticsControl);
            this.propertiesTabPage.Controls.Add(this.ralbetroGroupBox);
            this.propertiesTabPage.Controls.Add(this.soundDefinitionsGroupBox);
            this.propertiesTabPage.Controls.Add(this.nameTextBox);
            this.propertiesTabPage.Controls.Add(this.nameLabel);
            this.propertiesTabPage.Location = new System.Drawing.Point(4, 24);
            this.propertiesTabPage.Name = "propertiesTabPage";
            this.propertiesTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.propertiesTabPage.Size = new System.Drawing.Size(472, 229);
            this.propertiesTabPage.TabIndex = 0;
            this.propertiesTabPage.Text = "Properties";
            // 
            // ralbetroGroupBox
            // 
            this.ralbetroGroupBox.Controls.Add(this.ralbetroObjectTypeComboBox);
            this.ralbetroGroupBox.Controls.Add(this.playEventCheckBox);
            this.ralbetroGroupBox.Controls.Add(this.ralbetroObjectTypeLabel);
            this.ralbetroGroupBox.Location = new System.Drawing.Point(6, 49);
            this.ralbetroGroupBox.Name = "ralbetroGroupBox";
            this.ralbetroGroupBox.Size = new System.Drawing.Size(460, 74);
            this.ralbetroGroupBox.TabIndex = 12;
            this.ralbetroGroupBox.TabStop = false;
            this.ralbetroGroupBox.Text = "Ralbetro";
            // 
            // ralbetroObjectTypeComboBox
            // 
            this.ralbetroObjectTypeComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.ralbetroObjectTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ralbetroObjectTypeComboBox.FormattingEnabled = true;
            this.ralbetroObjectTypeComboBox.Location = new System.Drawing.Point(76, 17);
            this.ralbetroObjectTypeComboBox.Name = "ralbetroObjectTypeComboBox";
            this.ralbetroObjectTypeComboBox.Size = new System.Drawing.Size(168, 23);
            this.ralbetroObjectTypeComboBox.TabIndex = 10;
            this.ralbetroObjectTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.ralbetroObjectTypeComboBox_SelectedIndexChanged);
            // 
            // playEventCheckBox
            // 
            this.playEventCheckBox.AutoSize = true;
            this.playEventCheckBox.Location = new System.Drawing.Point(6, 46);
            this.playEventCheckBox.Name = "playEventCheckBox";
            this.playEventCheckBox.Size = new System.Drawing.Size(78, 19);
            this.playEventCheckBox.TabIndex = 13;
            this.playEventCheckBox.Text = "Play Event";
            this.playEventCheckBox.UseVisualStyleBackColor = true;
            this.playEventCheckBox.CheckedChanged += new System.EventHandler(this.playEventCheckBox_CheckedChanged);
            // 
            // ralbetroObjectTypeLabel
            // 
            this.ralbetroObjectTypeLabel.AutoSize = true;
            this.ralbetroObjectTypeLabel.Location = new System.Drawing.Point(3, 20);
            this.ralbetroObjectTypeLabel.Name = "ralbetroObjectTypeLabel";
            this.ralbetroObjectTypeLabel.Size = new System.Drawing.Size(67, 15);
            this.ralbetroObjectTypeLabel.TabIndex = 9;
            this.ralbetroObjectTypeLabel.Text = "Object Type";
            // 
            // soundDefinitionsGroupBox
            // 
            this.soundDefinitionsGroupBox.Controls.Add(this.soundDefinitionOverrideStateLabel);
            this.soundDefinitionsGroupBox.Location = new System.Drawing.Point(6, 129);
            this.soundDefinitionsGroupBox.Name = "soundDefinitionsGroupBox";
            this.soundDefinitionsGroupBox.Size = new System.Drawing.Size(460, 50);
            this.soundDefinitionsGroupBox.TabIndex = 15;
            this.soundDefinitionsGroupBox.TabStop = false;
            this.soundDefinitionsGroupBox.Text = "Sound Definitions";
            // 
            // soundDefinitionOverrideStateLabel
            // 
            this.soundDefinitionOverrideStateLabel.AutoSize = true;
            this.soundDefinitionOverrideStateLabel.Location = new System.Drawing.Point(7, 22);
            this.soundDefinitionOverrideStateLabel.Name = "soundDefinitionOverrideStateLabel";
            this.soundDefinitionOverrideStateLabel.Size = new System.Drawing.Size(210, 15);
            this.soundDefinitionOverrideStateLabel.TabIndex = 0;
            this.soundDefinitionOverrideStateLabel.Text = "No sound definitions for this conversation.";
            // 
            // characterClassesTabPage
            // 
            this.characterClassesTabPage.BackColor = System.Drawing.SystemColors.Control;
            this.characterClassesTabPage.Controls.Add(this.characterClassesSelectionControl);
            this.characterClassesTabPage.Location = new System.Drawing.Point(4, 24);
            this.characterClassesTabPage.Name = "characterClassesTabPage";
            this.characterClassesTabPage.Size = new System.Drawing.Size(472, 229);
            this.characterClassesTabPage.TabIndex = 2;
            this.characterClassesTabPage.Text = "Character classes";
            // 
            // characterClassesSelectionControl
            // 
            this.characterClassesSelectionControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.characterClassesSelectionControl.Location = new System.Drawing.Point(0, 3);
            this.characterClassesSelectionControl.Name = "characterClassesSelectionControl";
            this.characterClassesSelectionControl.SelectionGroupBoxTitle = "Valid for character classes";
            this.characterClassesSelectionControl.Size = new System.Drawing.Size(469, 223);
            this.characterClassesSelectionControl.TabIndex = 0;
            // 
            // statisticsControl
            // 
            this.statisticsControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.statisticsControl.Location = new System.Drawing.Point(7, 186);
            this.statisticsControl.Name = "statisticsControl";
            this.statisticsControl.Size = new System.Drawing.Size(459, 37);
            this.statisticsControl.TabIndex = 16;
            // 
            // ConversationPropertiesWindow
            // 
            this.AcceptButton = this.OKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(504, 315);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.OKButton);
            this.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new System.Drawing.Size(431, 214);
            this.Name = "ConversationPropertiesWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Properties";
            this.tabControl.ResumeLayout(false);
            this.propertiesTabPage.ResumeLayout(false);
            this.propertiesTabPage.PerformLayout();
            this.ralbetroGroupBox.ResumeLayout(false);
            this.ralbetroGroupBox.PerformLayout();
            this.soundDefinitionsGroupBox.ResumeLayout(false);
            this.soundDefinitionsGroupBox.PerformLayout();
            this.characterClassesTabPage.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage propertiesTabPage;
        private System.Windows.Forms.Label ralbetroObjectTypeLabel;
        private System.Windows.Forms.ComboBox ralbetroObjectTypeComboBox;
        private System.Windows.Forms.CheckBox playEventCheckBox;
        private System.Windows.Forms.GroupBox soundDefinitionsGroupBox;
        private System.Windows.Forms.GroupBox ralbetroGroupBox;
        private System.Windows.Forms.Label soundDefinitionOverrideStateLabel;
        private System.Windows.Forms.TabPage characterClassesTabPage;
        private CharacterClassesSelectionControl characterClassesSelectionControl;
        private StatisticsControl statisticsControl;
    }
}
