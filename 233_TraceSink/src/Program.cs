using System;
using System.Threading;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
namespace TraceSink
{
    static class Program
    {
        private const int RESULT_FAILURE = -1;
        private const int RESULT_SUCCESS = 0;

        [STAThread]

        static int Main(string[] args)
        {
            bool createNew;
            // A machine-wide named mutex owned by this process; createNew is false when another
            // instance already holds it, so only one sink runs.
            using ( new Mutex( true, "Global\\{1D03C19C-B5EF-4cb0-93CC-C53C5937482E}" + ":" + "TraceSinkMutex", out createNew ) )
            {
                if ( !createNew )
                {
                    Console.WriteLine("Launching {0} FAILED: Process is already running.", "TraceSink.exe");
                    return RESULT_FAILURE;
                }

                // The G2Application instance is created before any logger runs, because reading
                // MaxLogFileSizeBytes goes through G2Application.Instance.
                new G2Application(args, "Code-Core", false, false, false);

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Blocks until the application context exits; the mutex stays held for the whole
                // run. Disposing the context stops its receivers and loggers, whose threads would
                // keep the process up after Exit (Mono's Application.Run does not dispose it).
                using (var context = new TraceSinkApplicationContext())
                    Application.Run(context);
            }

            return RESULT_SUCCESS;
        }
    }
}
