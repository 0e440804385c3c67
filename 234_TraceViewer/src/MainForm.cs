/*
 * Runs in three steps that share Properties.Settings.Default and the TraceView. The constructor
 * copies any saved view settings and window bounds onto the form. OnLoad then loads the logs and
 * connects, in that order. OnFormClosing copies the same values back, unless another handler
 * cancelled the close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TraceViewer;

namespace TraceViewer
{
    /// <summary>
    /// The trace viewer window: one TraceView filling it. It loads the trace sink's logs from the
    /// build folder, connects to the running trace sink for new messages, and keeps its layout and
    /// view settings in the user settings.
    /// </summary>
    public class MainForm : Form
    {
        private readonly TraceView traceView;

        public MainForm()
        {
            Text = "Trace Viewer";
            traceView = new TraceView { Dock = DockStyle.Fill };
            Controls.Add(traceView);

            var settings = Properties.Settings.Default;
            // Each saved settings object is applied only when one exists, so on a first run the
            // TraceView keeps its own defaults.
            if (settings.MessagesViewSettings != null)
            {
                traceView.MessagesViewSettings = settings.MessagesViewSettings;
            }
            if (settings.PinnedMessagesViewSettings != null)
            {
                traceView.PinnedMessagesViewSettings = settings.PinnedMessagesViewSettings;
            }
            if (settings.TraceViewSettings != null)
            {
                traceView.Settings = settings.TraceViewSettings;
            }
            // DisplaySettings gets an empty string rather than null when nothing has been saved.
            traceView.DisplaySettings = settings.DisplaySettings ?? string.Empty;
            // Empty bounds, as on a first run, leave Windows to place the form. Manual start
            // position is needed, or the saved location would be ignored in favour of the default
            // one.
            if (settings.DesktopBounds.Width > 0 && settings.DesktopBounds.Height > 0)
            {
                StartPosition = FormStartPosition.Manual;
                DesktopBounds = settings.DesktopBounds;
            }
        }

        public TraceView TraceView
        {
            get { return traceView; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            traceView.LoadMessages(TraceView.LoadMode.FILTERED, BuildPath.Path);
            traceView.Connect();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // base.OnFormClosing raises FormClosing, where a handler may set Cancel; a cancelled
            // close stores nothing.
            base.OnFormClosing(e);
            if (e.Cancel)
            {
                return;
            }
            var settings = Properties.Settings.Default;
            settings.MessagesViewSettings = traceView.MessagesViewSettings;
            settings.PinnedMessagesViewSettings = traceView.PinnedMessagesViewSettings;
            settings.TraceViewSettings = traceView.Settings;
            settings.DisplaySettings = traceView.DisplaySettings;
            // When the window is minimized or maximized, RestoreBounds gives its normal-state
            // bounds. So the next start opens at the normal size, not full screen or off screen.
            settings.DesktopBounds = WindowState == FormWindowState.Normal ? DesktopBounds : RestoreBounds;
        }
    }
}
