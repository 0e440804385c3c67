using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using MetaDB;
using RENNOTIX.Editor.SoundControls;
using RENNOTIX.Editor.SoundServices;

namespace RENNOTIX.Editor.SoundServices.Speakers
{
    partial class SpeakerLevelsView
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
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBoxEditMode = new System.Windows.Forms.GroupBox();
            this.radioButtonPreset = new System.Windows.Forms.RadioButton();
            this.radioButtonSpeakerMatrix = new System.Windows.Forms.RadioButton();
            this.radioButtonManipulator = new System.Windows.Forms.RadioButton();
            this.comboBoxPresets = new System.Windows.Forms.ComboBox();
            this.labelPresets = new System.Windows.Forms.Label();
            this.groupBoxEditMode.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(507, 12);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(507, 54);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // groupBoxEditMode
            // 
            this.groupBoxEditMode.Controls.Add(this.radioButtonPreset);
            this.groupBoxEditMode.Controls.Add(this.radioButtonSpeakerMatrix);
            this.groupBoxEditMode.Controls.Add(this.radioButtonManipulator);
            this.groupBoxEditMode.Location = new System.Drawing.Point(12, 12);
            this.groupBoxEditMode.Name = "groupBoxEditMode";
            this.groupBoxEditMode.Size = new System.Drawing.Size(200, 100);
            this.groupBoxEditMode.TabIndex = 2;
            this.groupBoxEditMode.TabStop = false;
            this.groupBoxEditMode.Text = "Edit Mode";
            // 
            // radioButtonPreset
            // 
            this.radioButtonPreset.AutoSize = true;
            this.radioButtonPreset.Enabled = false;
            this.radioButtonPreset.Location = new System.Drawing.Point(18, 19);
            this.radioButtonPreset.Name = "radioButtonPreset";
            this.radioButtonPreset.Size = new System.Drawing.Size(130, 17);
            this.radioButtonPreset.TabIndex = 2;
            this.radioButtonPreset.Text = "Preset (mono / stereo)";
            this.radioButtonPreset.UseVisualStyleBackColor = true;
            this.radioButtonPreset.CheckedChanged += new System.EventHandler(this.radioButtons_CheckedChanged);
            // 
            // radioButtonSpeakerMatrix
            // 
            this.radioButtonSpeakerMatrix.AutoSize = true;
            this.radioButtonSpeakerMatrix.Checked = true;
            this.radioButtonSpeakerMatrix.Location = new System.Drawing.Point(18, 65);
            this.radioButtonSpeakerMatrix.Name = "radioButtonSpeakerMatrix";
            this.radioButtonSpeakerMatrix.Size = new System.Drawing.Size(96, 17);
            this.radioButtonSpeakerMatrix.TabIndex = 1;
            this.radioButtonSpeakerMatrix.TabStop = true;
            this.radioButtonSpeakerMatrix.Text = "Speaker Matrix";
            this.radioButtonSpeakerMatrix.UseVisualStyleBackColor = true;
            this.radioButtonSpeakerMatrix.CheckedChanged += new System.EventHandler(this.radioButtons_CheckedChanged);
            // 
            // radioButtonManipulator
            // 
            this.radioButtonManipulator.AutoSize = true;
            this.radioButtonManipulator.Enabled = false;
            this.radioButtonManipulator.Location = new System.Drawing.Point(18, 42);
            this.radioButtonManipulator.Name = "radioButtonManipulator";
            this.radioButtonManipulator.Size = new System.Drawing.Size(155, 17);
            this.radioButtonManipulator.TabIndex = 0;
            this.radioButtonManipulator.Text = "Manipulator (mono / stereo)";
            this.radioButtonManipulator.UseVisualStyleBackColor = true;
            this.radioButtonManipulator.CheckedChanged += new System.EventHandler(this.radioButtons_CheckedChanged);
            // 
            // comboBoxPresets
            // 
            this.comboBoxPresets.FormattingEnabled = true;
            this.comboBoxPresets.Location = new System.Drawing.Point(30, 163);
            this.comboBoxPresets.Name = "comboBoxPresets";
            this.comboBoxPresets.Size = new System.Drawing.Size(155, 21);
            this.comboBoxPresets.TabIndex = 3;
            this.comboBoxPresets.SelectedIndexChanged += new System.EventHandler(this.comboBoxPresets_SelectedIndexChanged);
            // 
            // labelPresets
            // 
            this.labelPresets.AutoSize = true;
            this.labelPresets.Location = new System.Drawing.Point(27, 147);
            this.labelPresets.Name = "labelPresets";
            this.labelPresets.Size = new System.Drawing.Size(42, 13);
            this.labelPresets.TabIndex = 4;
            this.labelPresets.Text = "Presets";
            // 
            // SpeakerLevelsView
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(594, 318);
            this.Controls.Add(this.labelPresets);
            this.Controls.Add(this.comboBoxPresets);
            this.Controls.Add(this.groupBoxEditMode);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SpeakerLevelsView";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "SpeakerLevelsView";
            this.groupBoxEditMode.ResumeLayout(false);
            this.groupBoxEditMode.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Button buttonOK;
        private Button buttonCancel;
        private GroupBox groupBoxEditMode;
        private RadioButton radioButtonPreset;
        private RadioButton radioButtonSpeakerMatrix;
        private RadioButton radioButtonManipulator;
        private ComboBox comboBoxPresets;
        private Label labelPresets;
    }
}
