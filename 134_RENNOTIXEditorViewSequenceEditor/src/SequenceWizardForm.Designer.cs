namespace RENNOTIX.Editor.View.SequenceEditor
{
    partial class SequenceWizardForm
    {
        /// <summary>
        ///   Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        ///   The cancel button.
        /// </summary>
        private System.Windows.Forms.Button mCancelButton;

        /// <summary>
        ///   The create button.
        /// </summary>
        private System.Windows.Forms.Button mCreateButton;

        /// <summary>
        ///   Sequence entity name text area.
        /// </summary>
        private System.Windows.Forms.TextBox mSequenceNameEdit;

        /// <summary>
        ///   Parent entity name text area.
        /// </summary>
        private System.Windows.Forms.TextBox mParentEntityEdit;

        /// <summary>
        ///   Default time spinner
        /// </summary>
        private System.Windows.Forms.NumericUpDown mDefaultTimeBox;

        private RENNOTIX.Tools.Editor.Model.Entity parentEntity;
        private readonly RENNOTIX.Tools.Editor.Model.Scene currentScene;
        private readonly RENNOTIX.Tools.G2Utility.Operation operation;

        #region Methods

        /// <summary>
        ///   Required method for Designer support - do not modify
        ///   the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label l1;
            System.Windows.Forms.Label l2;
            System.Windows.Forms.Label l3;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SequenceWizardForm));
            mCancelButton = new System.Windows.Forms.Button();
            mCreateButton = new System.Windows.Forms.Button();
            mSequenceNameEdit = new System.Windows.Forms.TextBox();
            mParentEntityEdit = new System.Windows.Forms.TextBox();
            mDefaultTimeBox = new System.Windows.Forms.NumericUpDown();
            l1 = new System.Windows.Forms.Label();
            l2 = new System.Windows.Forms.Label();
            l3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(mDefaultTimeBox)).BeginInit();
            this.SuspendLayout();
            //
            // l1
            //
            l1.AutoSize = true;
            l1.Location = new System.Drawing.Point(13, 13);
            l1.Name = "label1";
            l1.Size = new System.Drawing.Size(87, 13);
            l1.TabIndex = 2;
            l1.Text = "Sequence Name";
            //
            // l2
            //
            l2.AutoSize = true;
            l2.Location = new System.Drawing.Point(13, 58);
            l2.Name = "label2";
            l2.Size = new System.Drawing.Size(177, 13);
            l2.TabIndex = 3;
            l2.Text = "Parent Entity (drag new parent here)";
            //
            // l3
            //
            l3.AutoSize = true;
            l3.Location = new System.Drawing.Point(13, 97);
            l3.Name = "label3";
            l3.Size = new System.Drawing.Size(84, 13);
            l3.TabIndex = 7;
            l3.Text = "Default Duration";
            //
            // mCancelButton
            //
            mCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            mCancelButton.Location = new System.Drawing.Point(279, 144);
            mCancelButton.Name = "mCancelButton";
            mCancelButton.Size = new System.Drawing.Size(75, 23);
            mCancelButton.TabIndex = 4;
            mCancelButton.Text = "Cancel";
            mCancelButton.UseVisualStyleBackColor = true;
            mCancelButton.Click += new System.EventHandler(this.OnCancel);
            //
            // mCreateButton
            //
            mCreateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            mCreateButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            mCreateButton.Location = new System.Drawing.Point(198, 144);
            mCreateButton.Name = "mCreateButton";
            mCreateButton.Size = new System.Drawing.Size(75, 23);
            mCreateButton.TabIndex = 3;
            mCreateButton.Text = "Create";
            mCreateButton.UseVisualStyleBackColor = true;
            mCreateButton.Click += new System.EventHandler(this.OnCreateClicked);
            //
            // mSequenceNameEdit
            //
            mSequenceNameEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            mSequenceNameEdit.Location = new System.Drawing.Point(13, 30);
            mSequenceNameEdit.Name = "mSequenceNameEdit";
            mSequenceNameEdit.Size = new System.Drawing.Size(341, 20);
            mSequenceNameEdit.TabIndex = 0;
            mSequenceNameEdit.Text = "Sequence";
            //
            // mParentEntityEdit
            //
            mParentEntityEdit.AllowDrop = true;
            mParentEntityEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            mParentEntityEdit.Location = new System.Drawing.Point(13, 74);
            mParentEntityEdit.Name = "mParentEntityEdit";
            mParentEntityEdit.ReadOnly = true;
            mParentEntityEdit.Size = new System.Drawing.Size(341, 20);
            mParentEntityEdit.TabIndex = 1;
            mParentEntityEdit.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnParentDragDrop);
            mParentEntityEdit.DragOver += new System.Windows.Forms.DragEventHandler(this.OnParentDragOver);
            //
            // mDefaultTimeBox
            //
            mDefaultTimeBox.DecimalPlaces = 1;
            mDefaultTimeBox.Location = new System.Drawing.Point(16, 114);
            mDefaultTimeBox.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            mDefaultTimeBox.Name = "mDefaultTimeBox";
            mDefaultTimeBox.Size = new System.Drawing.Size(120, 20);
            mDefaultTimeBox.TabIndex = 2;
            mDefaultTimeBox.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            //
            // SequenceWizardForm
            //
            this.AcceptButton = mCreateButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = mCancelButton;
            this.ClientSize = new System.Drawing.Size(366, 179);
            this.Controls.Add(mDefaultTimeBox);
            this.Controls.Add(l3);
            this.Controls.Add(mParentEntityEdit);
            this.Controls.Add(mSequenceNameEdit);
            this.Controls.Add(l2);
            this.Controls.Add(l1);
            this.Controls.Add(mCreateButton);
            this.Controls.Add(mCancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SequenceWizardForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New Sequence";
            ((System.ComponentModel.ISupportInitialize)(mDefaultTimeBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
