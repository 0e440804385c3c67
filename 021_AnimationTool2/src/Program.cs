using System;
using System.Windows.Threading;
using RENNOTIX.Tools.Connection;

namespace AnimationTool2
{
    internal static class AppWrapper
    {
        /// <summary>
        /// WPF requires the single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // Remote calls of the main-thread policy (the engine view's) run on this thread's WPF
            // dispatcher, which the application runs.
            RemoteCallManager.SetMainDispatcher(new WpfDispatcher(Dispatcher.CurrentDispatcher));

            // Command-line args are not passed on.
            RENNOTIX.Apps.AnimationTool2.App
                .Main();
        }
    }
}
