/*
 * Shows a small tool window at a given screen point where the user turns a trigger group on or off
 * and picks its number from 1 to 255. The checkbox and spinner handlers keep GroupNumber current,
 * with 0 meaning no group, so the caller reads it after the window closes. Escape closes the
 * window with an OK result, and losing activation also closes it. The window class also asks for a
 * drop shadow.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.SoundControls
{
    public class GroupNumberControl : Form
    {
        /// <summary>
        /// Win32 message and class style used by WndProc and CreateParams below.
        /// </summary>
        private const int WM_NCACTIVATE = 0x0086;
        private const int CS_DROPSHADOW = 0x020000;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.NumericUpDown groupNumberUpDown;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox useGroupCheckBox;

        /// <summary>
        /// Gets the currently selected group number. A value of 0 explicitly specifies that no
        /// group is to be used.
        /// </summary>
        public int GroupNumber { private set; get; }

        /// <summary>
        /// Creates a new instance of this control.
        /// </summary>
        /// <param name="position">The exact position on screen where the control is to be
        /// displayed.</param>
        /// <param name="currentGroupNumber">The current group number of the trigger group. A value
        /// of zero indicates that no group is currently selected.</param>
        public GroupNumberControl(Point position, Int32 currentGroupNumber)
        {
            G2Debug.Require(currentGroupNumber >= 0);

            // Ensure the window is displayed at its desired position
            Top = position.Y;
            // InitializeComponent sets StartPosition to Manual, so the form opens at this
            // location.
            Left = position.X;

            InitializeComponent();

            // Remember the initial input value
            GroupNumber = currentGroupNumber;

            // Fill user interface
            groupNumberUpDown.Value = currentGroupNumber > 0 ? currentGroupNumber : 1;
            // Zero shows an unchecked box and a spinner at 1, since the spinner's Minimum is 1. If
            // these assignments change the controls, their handlers set GroupNumber from the
            // spinner, which still equals the input.
            useGroupCheckBox.Checked = currentGroupNumber != 0;

            // Disable/enable the user interface accordingly
            groupNumberUpDown.Enabled = useGroupCheckBox.Checked;
        }

        /// <summary>
        /// Releases the components used by the form.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed.</param>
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
            this.groupNumberUpDown = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.useGroupCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.groupNumberUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // groupNumberUpDown
            // 
            this.groupNumberUpDown.Location = new System.Drawing.Point(60, 44);
            this.groupNumberUpDown.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.groupNumberUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.groupNumberUpDown.Name = "groupNumberUpDown";
            this.groupNumberUpDown.Size = new System.Drawing.Size(54, 20);
            this.groupNumberUpDown.TabIndex = 0;
            this.groupNumberUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.groupNumberUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.groupNumberUpDown.ValueChanged += new System.EventHandler(this.groupNumberUpDown_ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Number";
            // 
            // useGroupCheckBox
            // 
            this.useGroupCheckBox.AutoSize = true;
            this.useGroupCheckBox.Location = new System.Drawing.Point(13, 12);
            this.useGroupCheckBox.Name = "useGroupCheckBox";
            this.useGroupCheckBox.Size = new System.Drawing.Size(106, 17);
            this.useGroupCheckBox.TabIndex = 2;
            this.useGroupCheckBox.Text = "Trigger group pin";
            this.useGroupCheckBox.UseVisualStyleBackColor = true;
            this.useGroupCheckBox.CheckedChanged += new System.EventHandler(this.useGroupCheckBox_CheckedChanged);
            // 
            // GroupNumberControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(126, 76);
            this.ControlBox = false;
            this.Controls.Add(this.useGroupCheckBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupNumberUpDown);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GroupNumberControl";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            ((System.ComponentModel.ISupportInitialize)(this.groupNumberUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Unchecking sets GroupNumber to 0 but keeps the spinner value, so rechecking restores it;
        /// e.g. with 7, unchecking gives 0 and rechecking gives 7 again.
        /// </summary>
        private void useGroupCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Disable/enable the user interface accordingly
            groupNumberUpDown.Enabled = useGroupCheckBox.Checked;

            // Update output value accordingly
            GroupNumber = useGroupCheckBox.Checked ? (Int32) groupNumberUpDown.Value : 0;
        }

        /// <summary>
        /// Provides the ability to quick-close the dialog.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Closes with OK, so the caller reads whatever number was chosen so far.
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            // A WM_NCACTIVATE with wParam zero reports that the window is becoming inactive, e.g.
            // when the user clicks elsewhere, and the popup then closes itself.
            if (m.WParam == IntPtr.Zero && m.Msg == WM_NCACTIVATE)
            {
                m.Result = new System.IntPtr(1);
                Close();
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // Adds the drop-shadow class style to the window.
                cp.ClassStyle |= CS_DROPSHADOW;
                return cp;
            }
        }

        private void groupNumberUpDown_ValueChanged(object sender, EventArgs e)
        {
            // Copies the spinner value without checking the box; the spinner is disabled while
            // unchecked, so user edits reach here only when a group is in use.
            GroupNumber = (Int32) groupNumberUpDown.Value;
        }
    }
}
