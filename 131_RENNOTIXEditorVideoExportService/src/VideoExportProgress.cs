/*
 * Shows a fixed-size, always-on-top dialog with a progress bar, a cancel button and a note about a
 * compression window. The form holds a user operation that starts when it is constructed and ends
 * when it is disposed. Callers drive the bar through ProgressBarPercent.
 */
using System.Windows.Forms;
using System.Drawing;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.VideoExportServices
{
    public class VideoExportProgress : Form
    {
        private System.ComponentModel.IContainer components;
        private Button cancelButton1;
        private ProgressBar progressBar2;
        private Label AttentionLabel;

        /// <summary>
        /// Created when the form is constructed and disposed in Dispose, so the operation spans the
        /// dialog's lifetime.
        /// </summary>
        private readonly Operation operation = Operation.StartUserOperation("VideoExport");

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                operation.Dispose();
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cancelButton1 = new Button();
            this.progressBar2 = new ProgressBar();
            this.AttentionLabel = new Label();
            this.SuspendLayout();
            // 
            // cancelButton1
            // 
            this.cancelButton1.Anchor = AnchorStyles.Bottom;
            this.cancelButton1.DialogResult = DialogResult.Cancel;
            this.cancelButton1.Location = new Point(156, 87);
            this.cancelButton1.Name = "cancelButton1";
            this.cancelButton1.Size = new Size(82, 24);
            this.cancelButton1.TabIndex = 0;
            this.cancelButton1.Text = "Cancel Export";
            this.cancelButton1.UseVisualStyleBackColor = true;
            this.cancelButton1.UseWaitCursor = true;
            // 
            // progressBar2
            // 
            this.progressBar2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar2.Location = new Point(15, 62);
            this.progressBar2.Name = "progressBar2";
            this.progressBar2.Size = new Size(367, 19);
            this.progressBar2.TabIndex = 1;
            this.progressBar2.UseWaitCursor = true;
            // 
            // AttentionLabel
            // 
            this.AttentionLabel.Location = new Point(12, 9);
            this.AttentionLabel.Name = "AttentionLabel";
            this.AttentionLabel.Size = new Size(367, 41);
            this.AttentionLabel.TabIndex = 2;
            this.AttentionLabel.Text = "If you chose an export option other than TGA, please find the Video Compression Window  (using Alt+Tab) that just popped up to set your desired encoding options.";
            // 
            // VideoExportProgress
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackgroundImageLayout = ImageLayout.Center;
            this.ClientSize = new Size(394, 117);
            this.ControlBox = false;
            this.Controls.Add(this.AttentionLabel);
            this.Controls.Add(this.progressBar2);
            this.Controls.Add(this.cancelButton1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VideoExportProgress";
            this.ShowIcon = false;
            this.SizeGripStyle = SizeGripStyle.Show;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Video export in progress ...";
            this.TopMost = true;
            this.UseWaitCursor = true;
            this.ResumeLayout(false);
        }
        
        public VideoExportProgress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WinForms ProgressBar throws ArgumentOutOfRangeException if the value is outside
        /// Minimum..Maximum, which default to 0..100 here.
        /// </summary>
        public int ProgressBarPercent
        {
            get
            {
                return this.progressBar2.Value;
            }
            set
            {
                this.progressBar2.Value = value;
            }
        }

        /// <summary>
        /// Returning true lets the dialog appear without taking focus from the window that is
        /// currently active.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get
            {
                return true;
            }
        }
    }
}
