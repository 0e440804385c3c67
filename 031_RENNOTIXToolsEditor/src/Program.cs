/*
 * Starts the editor: configures WinForms rendering, builds the G2Application from the command-line
 * arguments, shows a splash screen, then runs MainForm inside nested using scopes, so each service
 * exists before the form and is disposed in reverse order after the message loop ends.
 */
using System;
using System.Windows.Forms;

using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.Editor.Scripting;
using RENNOTIX.Tools.Editor.Views.SplashScreen;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Threading;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Trace;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;

using MetaDB;


namespace RENNOTIX.Tools.Editor
{
  public static class Program
  {
    [STAThread]
    public static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      // Both calls must come before any window is created, which is why they precede the splash
      // screen.
      Application.SetCompatibleTextRenderingDefault(false);

      new G2Application(args, "Code-Tools", false);

      using(var synchronizer = new DeferringControlSynchronizer())
      {
        // The same synchronizer is handed to MainForm and outlives Application.Run, being disposed
        // last.
        SafeAsyncOperationManager.Synchronizer = synchronizer;

        var splashForm = new SplashScreen();
        splashForm.Show();
        // Processes pending messages so the splash screen paints before the constructors below run
        // on this thread.
        Application.DoEvents();

        // Together with the start trace below, this brackets each session in the log.
        Application.ApplicationExit += Application_ApplicationExit;

        TraceSink.TraceInfo("Editor", "********** Application started by {0}", Environment.UserName);
        using(new MetaData2(true))
        {
          using(new ScriptManager())
          {
            using(new HelpTopicDispatcher())
            {
              using(KeyboardShortcutMessageFilter.Install())
              {
                using(new TargetManager())
                {
                  using(new SourceControl())
                  {
                    Application.Run(new MainForm(splashForm, synchronizer));
                  }
                }
              }
            }
          }
        }
      }
    }

    private static void Application_ApplicationExit(object sender, EventArgs e)
    {
      TraceSink.TraceInfo("Editor", "********** Application ended");
    }
  }
}
