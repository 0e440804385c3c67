/*
 * Starts the trace viewer by constructing a G2Application with no arguments, then runs the main
 * form while a help-topic dispatcher and a keyboard shortcut filter are in place, and saves user
 * settings after the form closes.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Tools.TraceViewer;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace TraceViewer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            new G2Application(new string[] { }, "Code-Tools", false);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainForm viewer = new MainForm();
            using (new HelpTopicDispatcher()) {
                using (KeyboardShortcutMessageFilter.Install())
                    Application.Run(viewer);
            }

            // Runs only after Application.Run returns, so settings changed during the session are
            // saved; an exception escaping Run skips this save.
            Properties.Settings.Default.Save();
        }
    }
}
