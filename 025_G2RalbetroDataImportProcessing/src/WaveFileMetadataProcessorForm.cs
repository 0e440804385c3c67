using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using G2RalbetroDataImportProcessing.Properties;

namespace G2RalbetroDataImportProcessing
{
    /// <summary>
    /// Lists the wave files with their status, lets the user open an exported Excel script, shows
    /// the timestamps it gives and writes them on request. Members may be called from worker threads.
    /// </summary>
    public class WaveFileMetadataProcessorForm : Form, IProgress<Tuple<int, int, WaveFileInfo>>
    {
        private readonly ListView fileList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private readonly TextBox logBox = new TextBox { Dock = DockStyle.Bottom, Height = 100, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Bottom, Height = 16 };
        private readonly FlowLayoutPanel dataInputGroup = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly GroupBox debugGroup = new GroupBox { Dock = DockStyle.Top, Height = 50, Text = "Debug" };
        private readonly Button loadExcelButton = new Button { Text = "Load Excel file...", AutoSize = true };
        private readonly Button writeMetadataButton = new Button { Text = "Write metadata", AutoSize = true, Enabled = false };
        /// <summary>
        /// On a modal form, a button with a DialogResult closes the form with that result when
        /// clicked. It starts disabled until the owner sets AllowContinue.
        /// </summary>
        private readonly Button continueButton = new Button { Text = "Continue", AutoSize = true, DialogResult = DialogResult.OK, Enabled = false };
        private readonly Button cancelButton = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };

        internal event EventHandler<EventArgs<string>> ExcelFileOpened;
        internal event EventHandler<EventArgs<string>> WavefileOpened;
        internal event EventHandler<EventArgs<string>> WavefileLocationOpened;
        public event EventHandler MetadataWritesRequested;

        public WaveFileMetadataProcessorForm()
        {
            Text = "Wave file metadata";
            Size = new Size(800, 500);
            fileList.Columns.Add("File");
            fileList.Columns.Add("Status");
            fileList.Columns.Add("Description");
            // A double-click on a row does the same as the "Open wave file" debug button.
            fileList.DoubleClick += (s, e) => RaiseForSelectedFile(WavefileOpened);

            var toolTip = new ToolTip();
            toolTip.SetToolTip(loadExcelButton, Resources.LoadExcelFileButtonTooltipText);
            toolTip.SetToolTip(writeMetadataButton, Resources.WriteMetadataButtonTooltipText);
            toolTip.SetToolTip(continueButton, Resources.ContinueButtonTooltipText);
            toolTip.SetToolTip(cancelButton, Resources.CancelButtonTooltipText);
            loadExcelButton.Click += loadExcelButton_Click;
            // The form writes nothing itself; it only tells any subscriber that the user asked for
            // the writes.
            writeMetadataButton.Click += (s, e) => { if (MetadataWritesRequested != null) MetadataWritesRequested(this, EventArgs.Empty); };
            dataInputGroup.Controls.AddRange(new Control[] { loadExcelButton, writeMetadataButton });

            var openFileButton = new Button { Text = "Open wave file", AutoSize = true, Location = new Point(8, 18) };
            var openLocationButton = new Button { Text = "Open location", AutoSize = true, Location = new Point(120, 18) };
            openFileButton.Click += (s, e) => RaiseForSelectedFile(WavefileOpened);
            openLocationButton.Click += (s, e) => RaiseForSelectedFile(WavefileLocationOpened);
            debugGroup.Controls.AddRange(new Control[] { openFileButton, openLocationButton });

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancelButton, continueButton });

            // Docking is laid out in reverse order of this collection, so buttons are placed
            // lowest and fileList last. fileList must stay first so that Fill takes only the space
            // the docked panels leave.
            Controls.AddRange(new Control[] { fileList, debugGroup, dataInputGroup, progressBar, logBox, buttons });
            // Enter presses Continue, but only while it is enabled. Escape presses Cancel.
            AcceptButton = continueButton;
            CancelButton = cancelButton;
            // Workers report to the window before it is shown, so its handle exists from the start.
            CreateHandle();
        }

        public bool ShowDataInput
        {
            get { return dataInputGroup.Visible; }
            set { dataInputGroup.Visible = value; }
        }

        public bool ShowDebugGroup
        {
            get { return debugGroup.Visible; }
            set { debugGroup.Visible = value; }
        }

        public bool ShowProgress
        {
            get { return progressBar.Visible; }
            set { progressBar.Visible = value; }
        }

        public bool AllowMetadataWrites
        {
            get { return writeMetadataButton.Enabled; }
            set { writeMetadataButton.Enabled = value; }
        }

        public bool AllowContinue
        {
            get { return continueButton.Enabled; }
            set { continueButton.Enabled = value; }
        }

        public bool AllowCancel
        {
            get { return cancelButton.Enabled; }
            set { cancelButton.Enabled = value; }
        }

        public void AllowInput(bool allow)
        {
            dataInputGroup.Enabled = allow;
            fileList.Enabled = allow;
        }

        public void Clear()
        {
            fileList.Items.Clear();
            logBox.Clear();
        }

        public void Report(Tuple<int, int, WaveFileInfo> value)
        {
            OnUiThread(() =>
            {
                // Maximum is kept at 1 or more so a total of 0 still gives a valid range. Value is
                // clamped because ProgressBar throws when Value exceeds Maximum. For example, (5,
                // 3) shows 3 of 3 and (0, 0) shows 0 of 1.
                progressBar.Maximum = Math.Max(1, value.Item2);
                progressBar.Value = Math.Min(progressBar.Maximum, value.Item1);
            });
        }

        /// <summary>
        /// Suspends layout and list repainting while a batch of changes runs. The action runs on
        /// the calling thread, and finally restores drawing even if the action throws.
        /// </summary>
        public void ExecuteOutOfLayoutLogic(Action action)
        {
            SuspendLayout();
            fileList.BeginUpdate();
            try
            {
                action();
            }
            finally
            {
                fileList.EndUpdate();
                ResumeLayout();
            }
        }

        public void AddOrModifyFile(string path, WaveFileStatus status, string description)
        {
            OnUiThread(() =>
            {
                // Rows are keyed by path: Items[path] looks up by Name, and Add(key, text, image)
                // sets Name to the path. A repeated path therefore updates its row, and
                // RaiseForSelectedFile reads the path back from Name.
                ListViewItem item = fileList.Items[path] ?? fileList.Items.Add(path, path, 0);
                // A new item has only its own text as a subitem, so columns 1 and 2 are padded in
                // before they are written.
                while (item.SubItems.Count < 3)
                {
                    item.SubItems.Add(string.Empty);
                }
                item.SubItems[1].Text = status.ToString();
                item.SubItems[2].Text = description;
                // Errors show in red and warnings in dark orange. Every other status goes back to
                // the normal text colour, which also resets a row that was flagged before.
                item.ForeColor = status == WaveFileStatus.Error ? Color.Red : status == WaveFileStatus.Warning ? Color.DarkOrange : SystemColors.WindowText;
            });
        }

        public void AutoResizeColumns()
        {
            OnUiThread(() => fileList.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent));
        }

        public void Log(string format, params object[] args)
        {
            // With no arguments the text is used as is, so braces in a plain message are not
            // parsed as format items. The line is built on the caller's thread before it is passed
            // to the UI thread.
            string line = args.Length == 0 ? format : string.Format(format, args);
            OnUiThread(() => logBox.AppendText(line + Environment.NewLine));
        }

        /// <summary>
        /// Blocks the input and shows the progress while the task runs.
        /// </summary>
        public async Task<bool> ExecuteWithoutUserInputAsync(Task<bool> task)
        {
            // The method only awaits the task it is given. Input and the progress bar are changed
            // directly, so call it on the UI thread. finally gives the input back even when the
            // task faults, and the exception still reaches the caller.
            AllowInput(false);
            ShowProgress = true;
            try
            {
                return await task;
            }
            finally
            {
                ShowProgress = false;
                AllowInput(true);
            }
        }

        public static void NotifyError(string format, params object[] args)
        {
            // Always formatted, so literal braces must be escaped even when there are no
            // arguments. The box has no owner window.
            MessageBox.Show(string.Format(format, args), Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void loadExcelButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "Excel files (*.xml;*.xls;*.xlsx)|*.xml;*.xls;*.xlsx|All files (*.*)|*.*" })
            {
                // The event fires only when the user confirms a file and someone listens;
                // cancelling the dialog does nothing.
                if (dialog.ShowDialog(this) == DialogResult.OK && ExcelFileOpened != null)
                {
                    ExcelFileOpened(this, new EventArgs<string>(dialog.FileName));
                }
            }
        }

        private void RaiseForSelectedFile(EventHandler<EventArgs<string>> handler)
        {
            // Acts only when exactly one row is selected. No selection, or several rows, raises
            // nothing.
            if (handler != null && fileList.SelectedItems.Count == 1)
            {
                handler(this, new EventArgs<string>(fileList.SelectedItems[0].Name));
            }
        }

        private void OnUiThread(Action action)
        {
            // Invoke is synchronous: the worker waits until the UI thread has run the action, so
            // updates arrive in the order they were sent.
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
