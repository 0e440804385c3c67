/*
 * Runs one console server per executable path: a local named mutex, keyed on the hash code of this
 * assembly's path, decides whether this process starts the server and blocks until its Terminated
 * handle is signalled (exit code 0) or reports another instance and returns 1. Unhandled
 * exceptions are printed to the console.
 */
namespace ResourceCacheServer
{
	using System;
	using System.Threading;
	using System.Reflection;

	internal static class Program
	{
		private static int Main( string[] unused )
		{
			AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledExceptionHandler;

			bool isNew;
			// The mutex is opened without being owned; isNew is true only if this call created it,
			// and it stays open until the finally block disposes it.
			var mutex = new Mutex( false, "Local\\" + "ResourceCacheServer_" + Assembly.GetExecutingAssembly().Location.GetHashCode(), out isNew );

			try
			{
				if ( isNew )
				{
					Console.WriteLine( "ResourceCacheServer running..." );

					var server = new ResourceCacheServer();
					server.Terminated.WaitOne();
					return 0;
				}
				else
				{
					Console.WriteLine( "another instance is already running" );
					return 1;
				}
			}
			finally
			{
				if ( mutex != null )
				{
					mutex.Dispose();
				}
			}
		}


		private static void AppDomainUnhandledExceptionHandler( object sender, UnhandledExceptionEventArgs args )
		{
			Exception ex = ( Exception ) args.ExceptionObject;
			Console.WriteLine( "AppDomain Unhandled Exception: " + ex.Message );
		}
	}
}
