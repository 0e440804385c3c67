using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
    // Documentation is in the partitial class. Does not work with the designer...
    /*
     * Collection of methods used to create a dialog used to edit the properties of a universal graph pin. Feel free to 
     * suggest improvements.
     * 
     * The window looks like this:
     * ===========================
     *                           Pin Properties
     *   ---------------------------------------
     *                      Name | .....................|v|
     *              Display Name | .....................|v|
     *                      Type | .....................|v|
     *                  Contract | .....................|v|
     *               Description | ......................
     *                           | ......................
     *                  --------------          ---------
     *                  |    OK    |          |  Cancel |
     */
    public sealed partial class UniversalPinPropertiesWindow
    {
        private static readonly System.Text.RegularExpressions.Regex validNamePattern = new System.Text.RegularExpressions.Regex(@"^[_a-zA-Z][_a-zA-Z0-9]*$");

        private System.ComponentModel.IContainer components;
        private TextBox nameTextBox;
        private ComboBox typeComboBox;
        private ComboBox contractComboBox;
        private TextBox descriptionTextBox;
        private Button cancelButton;
        private Button okButton;
        private BindingSource pinPropertiesWindowBindingSource;
        private TextBox displayNameTextBox;

        private void nameTextBox_TextChanged(object sender, System.EventArgs e)
        {
            ValidateValues();
        }

        private void displayNameTextBox_TextChanged(object sender, System.EventArgs e)
        {
            ValidateValues();
        }


        private void ValidateValues()
        {
            okButton.Enabled = validNamePattern.IsMatch(nameTextBox.Text) && !RENNOTIX.Tools.G2Utility.StringUtil.IsNullOrWhiteSpace(displayNameTextBox.Text);
        }
        private void CreateTypeList()
        {
            typeList = new System.ComponentModel.BindingList<TypeHelper>();
            typeList.AllowNew = true;
            typeList.RaiseListChangedEvents = true;

            typeList.Add(new TypeHelper(RENNOTIX.Tools.Editor.Model.TypeInfoManager.voidTypeID));
            typeList.Add(new TypeHelper(RENNOTIX.Tools.Editor.Model.TypeInfoManager.stringTypeID));
            typeList.Add(new TypeHelper(RENNOTIX.Tools.Editor.Model.TypeInfoManager.int32TypeID));
            typeList.Add(new TypeHelper(RENNOTIX.Tools.Editor.Model.TypeInfoManager.float32TypeID));
            typeList.Add(new TypeHelper(RENNOTIX.Tools.Editor.Model.TypeInfoManager.boolTypeID));
            typeList.Add(new TypeHelper(RENNOTIX.Tools.G2Utility.Vector2.typeID));
            typeList.Add(new TypeHelper(RENNOTIX.Tools.G2Utility.Vector3.typeID));
            typeList.Add(new TypeHelper(RENNOTIX.Tools.G2Utility.Matrix43.typeID));
            typeList.Add(new TypeHelper(RENNOTIX.Tools.G2Utility.ResourceID.TypeID));

        }

        /// <summary>
        /// The name of the pin
        /// </summary>
        public string NameField
        {
            get
            {
                return nameTextBox.Text;
            }
            set
            {
                nameTextBox.Text = value;
            }
        }

        /// <summary>
        /// The display name of the pin
        /// </summary>
        public string DisplayNameField
        {
            get
            {
                return displayNameTextBox.Text;
            }
            set
            {
                displayNameTextBox.Text = value;
            }
        }


        /// <summary>
        /// The type of the pin
        /// </summary>
        public RENNOTIX.Tools.G2Utility.ResourceID TypeField
        {
            get
            {
                return (RENNOTIX.Tools.G2Utility.ResourceID)this.typeComboBox.SelectedValue;
            }
            set
            {
                if (!this.typeList.Contains(new TypeHelper(value)))
                {
                    typeList.Add(new TypeHelper(value));
                }
                this.typeComboBox.SelectedValue = value;
            }
        }
        /// <summary>
        /// The type of the pin
        /// </summary>
        public bool TypeFieldEnabled
        {
            get
            {
                return this.typeComboBox.Enabled;
            }
            set
            {
                this.typeComboBox.Enabled = value;
            }
        }

        /// <summary>
        /// Hide Void type in combobox (e.g. entity pins should not be of type void).
        /// </summary>
        public bool HideVoidType
        {
            get
            {
                return !typeList.Contains(new TypeHelper(RENNOTIX.Tools.Editor.Model.TypeInfoManager.voidTypeID));
            }
            set
            {
                if (value && !HideVoidType)
                {
                    typeList.Remove(new TypeHelper(RENNOTIX.Tools.Editor.Model.TypeInfoManager.voidTypeID));
                }
                else if (!value && HideVoidType)
                {
                    typeList.Add(new TypeHelper(RENNOTIX.Tools.Editor.Model.TypeInfoManager.voidTypeID));
                }
            }
        }


        /// <summary>
        /// The contract the pin should have.
        /// </summary>
        public string ContractField
        {
            get
            {
                return (string)this.contractComboBox.SelectedItem;
            }
            set
            {
                if (contractList.Contains(value))
                {
                    this.contractComboBox.SelectedItem = value;
                }
            }
        }
        /// <summary>
        /// The contract the pin should have.
        /// </summary>
        public bool ContractFieldEnabled
        {
            get
            {
                return this.contractComboBox.Enabled;
            }
            set
            {
                this.contractComboBox.Enabled = value;
            }
        }

        /// <summary>
        /// A description of the pin.
        /// </summary>
        public string DescriptionField
        {
            get
            {
                return this.descriptionTextBox.Text;
            }
            set
            {
                this.descriptionTextBox.Text = value;
            }
        }

        /// <summary>
        /// A description of the pin.
        /// </summary>
        public bool DescriptionFieldEnabled
        {
            get
            {
                return this.descriptionTextBox.Enabled;
            }
            set
            {
                this.descriptionTextBox.Enabled = value;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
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
            this.nameTextBox = new TextBox();
            this.typeComboBox = new ComboBox();
            this.contractComboBox = new ComboBox();
            this.descriptionTextBox = new TextBox();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.displayNameTextBox = new TextBox();
            this.pinPropertiesWindowBindingSource = new BindingSource(this.components);
            Label nameLabel = new Label();
            Label typeLabel = new Label();
            Label contractLabel = new Label();
            Label descriptionLabel = new Label();
            Label labelDisplayName = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.pinPropertiesWindowBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            nameLabel.AutoSize = true;
            nameLabel.Location = new Point(67, 13);
            nameLabel.Name = "nameLabel";
            nameLabel.Size = new Size(38, 13);
            nameLabel.TabIndex = 0;
            nameLabel.Text = "Name:";
            // 
            // typeLabel
            // 
            typeLabel.AutoSize = true;
            typeLabel.Location = new Point(71, 71);
            typeLabel.Name = "typeLabel";
            typeLabel.Size = new Size(34, 13);
            typeLabel.TabIndex = 2;
            typeLabel.Text = "Type:";
            // 
            // contractLabel
            // 
            contractLabel.AutoSize = true;
            contractLabel.Location = new Point(55, 101);
            contractLabel.Name = "contractLabel";
            contractLabel.Size = new Size(50, 13);
            contractLabel.TabIndex = 4;
            contractLabel.Text = "Contract:";
            // 
            // descriptionLabel
            // 
            descriptionLabel.AutoSize = true;
            descriptionLabel.Location = new Point(42, 128);
            descriptionLabel.Name = "descriptionLabel";
            descriptionLabel.Size = new Size(63, 13);
            descriptionLabel.TabIndex = 7;
            descriptionLabel.Text = "Description:";
            // 
            // labelDisplayName
            // 
            labelDisplayName.AutoSize = true;
            labelDisplayName.Location = new Point(30, 42);
            labelDisplayName.Name = "labelDisplayName";
            labelDisplayName.Size = new Size(75, 13);
            labelDisplayName.TabIndex = 0;
            labelDisplayName.Text = "Display Name:";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.nameTextBox.Location = new Point(111, 10);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new Size(300, 20);
            this.nameTextBox.TabIndex = 0;
            this.nameTextBox.TextChanged += new System.EventHandler(this.nameTextBox_TextChanged);
            // 
            // typeComboBox
            // 
            this.typeComboBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.typeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.typeComboBox.FormattingEnabled = true;
            this.typeComboBox.Location = new Point(111, 68);
            this.typeComboBox.Name = "typeComboBox";
            this.typeComboBox.Size = new Size(300, 21);
            this.typeComboBox.TabIndex = 2;
            // 
            // contractComboBox
            // 
            this.contractComboBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.contractComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.contractComboBox.FormattingEnabled = true;
            this.contractComboBox.Location = new Point(111, 98);
            this.contractComboBox.Name = "contractComboBox";
            this.contractComboBox.Size = new Size(300, 21);
            this.contractComboBox.TabIndex = 3;
            // 
            // descriptionTextBox
            // 
            this.descriptionTextBox.AcceptsReturn = true;
            this.descriptionTextBox.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.descriptionTextBox.Location = new Point(111, 125);
            this.descriptionTextBox.Multiline = true;
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.Size = new Size(300, 103);
            this.descriptionTextBox.TabIndex = 6;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(336, 234);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 8;
            this.cancelButton.Text = "&Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Enabled = false;
            this.okButton.Location = new Point(255, 234);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 7;
            this.okButton.Text = "&OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // displayNameTextBox
            // 
            this.displayNameTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.displayNameTextBox.Location = new Point(111, 39);
            this.displayNameTextBox.Name = "displayNameTextBox";
            this.displayNameTextBox.Size = new Size(300, 20);
            this.displayNameTextBox.TabIndex = 1;
            this.displayNameTextBox.TextChanged += new System.EventHandler(this.displayNameTextBox_TextChanged);
            // 
            // pinPropertiesWindowBindingSource
            // 
            this.pinPropertiesWindowBindingSource.DataSource = typeof(UniversalPinPropertiesWindow);
            // 
            // UniversalPinPropertiesWindow
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(423, 269);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.descriptionTextBox);
            this.Controls.Add(this.contractComboBox);
            this.Controls.Add(descriptionLabel);
            this.Controls.Add(contractLabel);
            this.Controls.Add(this.typeComboBox);
            this.Controls.Add(typeLabel);
            this.Controls.Add(this.displayNameTextBox);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(labelDisplayName);
            this.Controls.Add(nameLabel);
            this.Name = "UniversalPinPropertiesWindow";
            this.Text = "Pin Properties";
            ((System.ComponentModel.ISupportInitialize)(this.pinPropertiesWindowBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
