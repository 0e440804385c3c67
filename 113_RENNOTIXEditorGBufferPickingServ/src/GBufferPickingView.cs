using System;
using System.Windows.Forms;
using System.Drawing;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Editor.GBufferPickingServices
{
    /// <summary>
    /// Docking window that hosts the G-Buffer picking panel.
    /// </summary>
    public class GBufferPickingView : DockWindow
    {
        private global::System.ComponentModel.IContainer components;
        private GBufferPickingPanel pickingPanel;

        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit dispose, not on the finalizer path,
            // where other managed objects may already be gone.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
        #endregion

        public GBufferPickingView()
        {
            this.Text = "G-Buffer Picking";

            InitializeComponent();

            // Create and add the picking panel
            pickingPanel = new GBufferPickingPanel();
            // Fill makes the panel take the whole client area, so it resizes with the window.
            pickingPanel.Dock = DockStyle.Fill;
            this.Controls.Add(pickingPanel);
        }

        public override void OnClosed(EventArgs e)
        {
            // Close panel when window is closed
            pickingPanel.Close();
        }

        /// <summary>
        /// Only the panel is closed here; nothing else in the view changes.
        /// </summary>
        public void Close()
        {
            pickingPanel.Close();
        }

        /// <summary>
        /// Nothing is read, so prefix and settings are ignored and no state carries over between
        /// sessions.
        /// </summary>
        public void LoadSettings(string prefix, IUserSettings settings)
        {
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
        }

        /// <summary>
        /// Set the G-Buffer sample data to display in the picking panel
        /// </summary>
        /// <param name="sample">G-Buffer sample to display, or null to clear</param>
        public void SetGBufferSample(GBufferSample sample)
        {
            // A null sample is passed on unchanged, which clears the panel's display.
            if (pickingPanel != null)
            {
                pickingPanel.SampledData = sample;
            }
        }
    }
}
