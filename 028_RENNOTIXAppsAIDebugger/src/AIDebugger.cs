/*
 * Starts the debugger by constructing a G2Application with no arguments and the name "Code-Tools",
 * then setting up WinForms rendering and running MainForm as the main window until it closes.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.AIDebugger
{
    static class AIDebugger
    {
        public const int DEFAULT_GAMEDEBUG_PORT = 16010;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            new G2Application(new string[0], "Code-Tools", false);
            Application.EnableVisualStyles();
            // This call has to come before any window is created, which is why it runs before
            // MainForm is constructed.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
