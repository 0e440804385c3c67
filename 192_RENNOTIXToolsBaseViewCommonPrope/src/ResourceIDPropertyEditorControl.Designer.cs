using System;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    partial class ResourceIDPropertyEditorControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceIDPropertyEditorControl));
            this.btnTypes = new System.Windows.Forms.Button();
            this.edText = new System.Windows.Forms.TextBox();
            this.cmTypes = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.lblType = new RENNOTIX.ToolsBase.Controls.LabelExtra();
            this.SuspendLayout();
            // 
            // btnTypes
            // 
            this.btnTypes.BackColor = System.Drawing.SystemColors.Control;
            this.btnTypes.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnTypes.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTypes.Image = ((System.Drawing.Image)(resources.GetObject("btnTypes.Image")));
            this.btnTypes.Location = new System.Drawing.Point(349, 0);
            this.btnTypes.Margin = new System.Windows.Forms.Padding(0);
            this.btnTypes.Name = "btnTypes";
            this.btnTypes.Size = new System.Drawing.Size(15, 20);
            this.btnTypes.TabIndex = 1;
            this.btnTypes.TabStop = false;
            this.btnTypes.UseVisualStyleBackColor = false;
            this.btnTypes.Click += new System.EventHandler(this.btnTypes_Click);
            // 
            // edText
            // 
            this.edText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.edText.Location = new System.Drawing.Point(0, 0);
            this.edText.Margin = new System.Windows.Forms.Padding(0);
            this.edText.Name = "edText";
            this.edText.Size = new System.Drawing.Size(234, 13);
            this.edText.TabIndex = 0;
            // 
            // cmTypes
            // 
            this.cmTypes.Name = "cmTypes";
            this.cmTypes.Size = new System.Drawing.Size(61, 4);
            // 
            // lblType
            // 
            this.lblType.AutoHeight = false;
            this.lblType.BackColor = System.Drawing.SystemColors.Control;
            this.lblType.Dock = System.Windows.Forms.DockStyle.Right;
            this.lblType.Location = new System.Drawing.Point(318, 0);
            this.lblType.Name = "lblType";
            this.lblType.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblType.Size = new System.Drawing.Size(31, 20);
            this.lblType.TabIndex = 2;
            this.lblType.Text = "prim";
            this.lblType.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblType.Click += new System.EventHandler(this.btnTypes_Click);
            this.lblType.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblType_MouseDown);
            this.lblType.SizeChanged += new System.EventHandler(this.lblType_SizeChanged);
            // 
            // ResourceIDPropertyEditorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.edText);
            this.Controls.Add(this.btnTypes);
            this.Name = "ResourceIDPropertyEditorControl";
            this.Size = new System.Drawing.Size(364, 20);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        public Button btnTypes;
        public TextBox edText;        
        public ContextMenuStrip cmTypes;
        public Controls.LabelExtra lblType;
    }
}
