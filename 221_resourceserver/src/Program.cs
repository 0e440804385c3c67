using System;
using System.Threading;
using System.Windows.Forms;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;

namespace resourceserver
{
	static class Program
	{
		/// <summary>
		/// Starts the resource server on the project (-ao ProjectPath "folder") and shows its window;
		/// with -ao NonInteractiveMode 1 it serves without a window until it stops listening.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			G2Application application = new G2Application(args, "Code-Core", false, false);
			// A relative project folder is found from where the server was started, before the
			// server moves to its own folder.
			_ = ProjectPath.Path;
			Environment.CurrentDirectory = BuildPath.Path;
			RemoteCallManager.SetMainDispatcher(new ThreadPoolDispatcher());

			ResourceServer server = ResourceServer.Instance;
			if (!server.IsInitialized)
				return -1;
			server.Start();

			if (application.NonInteractiveMode)
			{
				while (server.IsRunning())
					Thread.Sleep(1000);
			}
			else
			{
				new Gui(server).Run();
			}
			server.Stop();
			server.JoinWorkerThreads();
			// Mono's WCF listener, closed by Stop, still waits for a pipe client on a pool thread;
			// returning from Main aborts that thread, which can crash the runtime (exit 134 or 139).
			// Environment.Exit ends the process without that abort.
			Environment.Exit(0);
			return 0;
		}
	}
}
