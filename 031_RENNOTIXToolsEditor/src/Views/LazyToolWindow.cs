/*
 * Hosts, inside a tool window, a dock window built by the definition's ControlFactory. The
 * constructor builds it right away; the visibility handler builds it only if it is still null when
 * the tool window becomes visible. Once the content exists, visibility changes, client-area
 * changes and closing are passed on to it, and its Text is mirrored as the window title.
 */
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Docking;
using Xceed.DockingWindows;

namespace RENNOTIX.Tools.Editor.Views
{
    internal sealed class LazyToolWindow : ToolWindow
    {
        private System.ComponentModel.IContainer components;
        private readonly DockWindowDefinition dockWindowDefinition;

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
            this.SuspendLayout();
            //
            // LazyToolWindow
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "LazyToolWindow";
            this.Size = new System.Drawing.Size(355, 215);
            this.ResumeLayout(false);

        }

        #region -  Construction/Destruction  -

        public LazyToolWindow(DockWindowDefinition dockWindowDefinition)
        {
            this.dockWindowDefinition = dockWindowDefinition;
            // Key is set before CreateDockWindow, which uses it to label the operation.
            Key = dockWindowDefinition.DockKey;
            InitializeComponent();
            CreateDockWindow();
        }

        #endregion

        #region -  Properties  -

        public DockWindow DockWindow { get; private set; }

        protected override void OnToolWindowVisibleChanged()
        {
            base.OnToolWindowVisibleChanged();

            // Once the content exists, visibility changes are passed on to it; otherwise it is
            // built only when the window becomes visible.
            if (DockWindow != null)
            {
                DockWindow.OnToolWindowVisibleChanged();
                return;
            }

            if (!ToolWindowVisible)
            {
                return;
            }

            CreateDockWindow();
        }

        #endregion

        #region -  Methods  -

        private void CreateDockWindow()
        {
            // Guard so that the constructor and the visibility handler never build the content
            // twice.
            if (DockWindow != null)
            {
                return;
            }

            using (Operation.Start(string.Format("Constructing view: {0}", Key)))
            {
                DockWindow = dockWindowDefinition.ControlFactory();
                G2Debug.Assert(DockWindow != null);

                SuspendLayout();

                Text = DockWindow.Text;
                // Keeps the tool window's title in step with the content's text.
                DockWindow.TextChanged += (sender, args) => Text = DockWindow.Text;
                DockWindow.Dock = DockStyle.Fill;
                // The content stays hidden while it is added and laid out, and is shown only after
                // ResumeLayout if the client area is visible.
                DockWindow.Visible = false;
                Controls.Add(DockWindow);

                ResumeLayout(true);

                DockWindow.Visible = ToolWindowClientAreaVisible;
                DockWindow.OnToolWindowClientAreaVisibleChanged(ToolWindowClientAreaVisible);
            }
        }

        protected override void OnToolWindowClientAreaVisibleChanged()
        {
            base.OnToolWindowClientAreaVisibleChanged();

            if(DockWindow != null)
            {
                DockWindow.Visible = ToolWindowClientAreaVisible;
                DockWindow.OnToolWindowClientAreaVisibleChanged(ToolWindowClientAreaVisible);
            }
        }

        protected override void OnClosed(System.EventArgs e)
        {
            if (DockWindow != null)
            {
                // The content is notified before the base close handling runs.
                DockWindow.OnClosed(e);
            }

            base.OnClosed(e);
        }

        #endregion
    }
}
