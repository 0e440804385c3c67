/*
 * Starts a Windows Forms application from command-line arguments. It reads an "open" option, binds
 * a manual dispatcher to the current thread and sets a message-box report handler, then runs the
 * main form. Once the form loads, the project from that option is opened if one was given.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL;
using RENNOTIX.Apps.Sweet.SweetDLL.Core.Report;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Sweet.Sweet {
    class SweetStandAlone {
        const int EXIT_SUCCESS = 0;
        const int EXIT_FAILURE = 1;

        string projectToOpenPath;

        public int Execute(string[] args) {
            // as the tool was not launched by SCPI, reply to the errors in messageBox.
            G2Application g2Application = new G2Application(args, "Code-Tools", false);
            // Kept in a field so the Load handler can read it after Application.Run starts.
            projectToOpenPath = g2Application.GetApplicationOption("open");

            // Initialize the RemoteCallManager first.
            var manualDispatcher = new ManualDispatcher(System.Threading.Thread.CurrentThread);
            // Bound to the thread that later runs the form's message loop.
            RemoteCallManager.SetMainDispatcher(manualDispatcher);

            // Initialize Report Features.
            Reporting.ReportHandler = new MessageBoxReportHandler();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var mainForm = new MainForm();
            // Subscribed before Application.Run, so the project opens once the form has loaded.
            mainForm.Load += mainForm_Load;
            Application.Run(mainForm);

            // Reached when Application.Run returns after the main form closes.
            return EXIT_SUCCESS;
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args) {
            return new SweetStandAlone().Execute(args);
        }

        private void mainForm_Load(object sender, EventArgs e)
        {
            // The cast holds because this handler is attached only to the MainForm's Load event.
            OpenProjectIfAny((MainForm)sender);
        }

        private void OpenProjectIfAny(MainForm mainForm)
        {
            if (projectToOpenPath != null)
            {
                mainForm.OpenProject(projectToOpenPath);
            }
        }
    }
}
