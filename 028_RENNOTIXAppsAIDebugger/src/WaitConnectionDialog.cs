/*
 * A small modal dialog that connects on a background thread as soon as it is shown. The result is
 * sent back to the UI thread with BeginInvoke and handled by OnConnectFinished. Cancel and the
 * callback share UserCancelled, so a connection that ends after the user gave up is disconnected
 * and never exposed.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using RENNOTIX.Tools.Connection;

namespace RENNOTIX.Apps.AIDebugger
{
    /// <summary>
    /// Shown while the connection to the game is being made. It closes by itself when the attempt
    /// ends; Connection is then set on success and stays null on failure. Cancel closes it at once
    /// and sets UserCancelled.
    /// </summary>
    public class WaitConnectionDialog : Form
    {
        private readonly ConnectionItem connectionItem;
        private Label label;
        private Button cancelButton;

        public WaitConnectionDialog(ConnectionItem connectionItem)
        {
            this.connectionItem = connectionItem;
            InitializeComponent();
            label.Text = "Connecting to " + connectionItem.ConnectionName + " (" + connectionItem.ConnectionAddress + ":" + connectionItem.ConnectionPort + ")...";
        }

        public Connection Connection { get; private set; }

        public bool UserCancelled { get; private set; }

        private void InitializeComponent()
        {
            label = new Label();
            cancelButton = new Button();
            SuspendLayout();

            label.AutoSize = false;
            label.Location = new Point(12, 12);
            label.Size = new Size(316, 40);
            label.TextAlign = ContentAlignment.MiddleLeft;

            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(253, 60);
            cancelButton.Size = new Size(75, 23);
            cancelButton.Click += new EventHandler(cancelButton_Click);

            ClientSize = new Size(340, 95);
            Controls.Add(label);
            Controls.Add(cancelButton);
            CancelButton = cancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "AI Debugger";
            ResumeLayout(false);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Copied to locals before the thread starts, so the worker reads only these values.
            string address = connectionItem.ConnectionAddress;
            int port = connectionItem.ConnectionPort;
            Thread thread = new Thread(() =>
            {
                Connection result = ConnectionManager.Instance.CreateConnection(address, port);
                try
                {
                    // BeginInvoke posts without waiting, so the worker never blocks on the UI
                    // thread.
                    BeginInvoke(new Action(() => OnConnectFinished(result)));
                }
                catch (InvalidOperationException)
                {
                    // The dialog was closed by the user in the meantime: the late connection is
                    // not wanted.
                    if (result != null)
                        result.Disconnect();
                }
            });
            // A background thread does not keep the process running if the app exits while the
            // connect is still pending.
            thread.IsBackground = true;
            thread.Start();
        }

        private void OnConnectFinished(Connection result)
        {
            // Covers a result that was queued before the window closed after Cancel.
            if (UserCancelled)
            {
                if (result != null)
                    result.Disconnect();
                return;
            }

            // Set before Close, so a caller reading Connection after ShowDialog sees it. It stays
            // null when the attempt failed.
            Connection = result;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Set before Close so that a result still on its way is thrown away.
            UserCancelled = true;
            Close();
        }
    }
}
