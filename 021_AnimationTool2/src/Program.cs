using System;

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
            // Command-line args are not passed on.
            RENNOTIX.Apps.AnimationTool2.App
                .Main();
        }
    }
}
