/*
 * Lets the user pick one or more files and loads them off the UI thread. The constructor queues
 * OpenFile, which shows the dialog, runs LoadFile on a worker, raises FileOpened there and then
 * closes or shows the error label. LoadingBar.IsIndeterminate doubles as a busy flag that
 * OnClosing reads.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using RENNOTIX.Apps.ResourceAnalyzer.Utility;
using System.ComponentModel;

namespace RENNOTIX.Apps.ResourceAnalyzer
{
    public partial class OpenFileWindow : Window
    {
        /// <summary>
        /// Receives every selected path and returns the loaded object; a null result or an
        /// exception counts as failure.
        /// </summary>
        public delegate object OnLoadedFile(string[] fullPaths);
        public delegate void OnOpenedFile(object graph);

        public OnLoadedFile LoadedFile;

        /// <summary>
        /// Raised on a thread-pool thread, not the UI thread.
        /// </summary>
        public event OnOpenedFile FileOpened;

        /// <summary>
        /// When false the button is hidden and no dialog is shown; loading then gets FileNames from
        /// a dialog that never opened.
        /// </summary>
        private bool selectFileButtonVisible = true;
        public bool SelectFileButtonVisible
        {
            get { return selectFileButtonVisible; }
            set { selectFileButtonVisible = value; }
        }

        /// <summary>
        /// A null value is ignored, so the dialog filter is never null.
        /// </summary>
        private string filter = "";
        public string Filter
        {
            get { return filter; }
            set 
            {
                if (value != null)
                {
                    filter = value;
                }
            }
        }

        public string WindowTitle
        {
            get { return this.Title; }
            set
            {
                if (value != null) { this.Title = value; }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenFileWindow"/> class.
        /// </summary>
        public OpenFileWindow()
        {
            this.InitializeComponent();

            // Stays disabled until the first attempt ends; re-enabled only if the button is
            // visible.
            this.SelectFileButton.IsEnabled = false;

            // Queued, so OpenFile runs after the constructor has returned.
            this.Dispatcher.BeginDispatch(this.OpenFile);
        }

        private async void OpenFile()
        {
            if (!selectFileButtonVisible)
            {
                this.SelectFileButton.Visibility = Visibility.Hidden;
            }

            this.ErrorLabel.Visibility = Visibility.Hidden;

            Microsoft.Win32.OpenFileDialog openFile = new Microsoft.Win32.OpenFileDialog();

            openFile.Multiselect = true;
            openFile.Filter = filter;

            bool? dialogResult = false;
            if (this.SelectFileButtonVisible)
            {
                dialogResult = openFile.ShowDialog();
            }

            if (dialogResult == true || this.SelectFileButtonVisible == false)
            {
                bool success = false;

                this.LoadingBar.IsIndeterminate = true;

                await System.Threading.Tasks.Task.Run(() =>
                {
                    object loaded;
                    // Success also needs at least one FileOpened subscriber; without one the error
                    // label is shown.
                    if (this.LoadFile(openFile.FileNames, out loaded) && loaded != null && this.FileOpened != null)
                    {
                        this.FileOpened(loaded);
                        success = true;
                        // Blocks the worker until Close runs on the UI thread; the bar is still
                        // indeterminate then, so OnClosing cancels it.
                        this.Dispatcher.Dispatch(this.Close);
                    }
                });

                // Runs on the UI thread after the await resumes, clearing the busy flag.
                this.LoadingBar.IsIndeterminate = false;

                if (this.SelectFileButtonVisible)
                {
                    this.SelectFileButton.IsEnabled = true;
                }

                if (success)
                {
                    // The close that takes effect, since the busy flag is now clear.
                    this.Close();
                }
                else
                {
                    ErrorLabel.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Dialog cancelled: nothing to load.
                this.Close();
            }
        }

        /// <summary>
        /// Refuses every close while a load is running.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.LoadingBar.IsIndeterminate)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Any exception from LoadedFile is swallowed and reported as false.
        /// </summary>
        private bool LoadFile(string[] filePaths, out object loadedObj)
        {
            loadedObj = null;

            try
            {
                if (this.LoadedFile != null)
                {
                    loadedObj = LoadedFile(filePaths);
                }

                if (loadedObj != null)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            this.OpenFile();
        }
    }
}
