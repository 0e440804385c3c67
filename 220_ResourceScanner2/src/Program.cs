/*
 * Runs the scanner as a process started by the ResourceServer. It reads the build-rules path,
 * connection port and discovery time from the application options, then creates and starts a
 * ResourceScanner2. It connects to the ResourceServer on localhost and runs queued remote calls on
 * the main thread until that connection drops. It then stops the scanner, keeps dispatching until
 * the scanner stops running, and closes connections. It returns -1 on a bad port, failed
 * initialization or failed registration, and 0 otherwise.
 */
using System;
using System.Windows.Forms;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Base.SourceControl;
using System.Threading;
using RENNOTIX.Tools.Base;
using MetaDB;

namespace ResourceScanner2
{
    // This file contains the Main entry-routine.

	static class Program
	{
		/// <summary>
		/// The main entry-point for the application.
		/// </summary>
		[STAThread]
		static int Main( string[] args )
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault( false );

			G2Application application = new G2Application( args, "Code-Core", false );
			// After this, a relative BUILD_RULES value resolves against BuildPath.Path.
			Environment.CurrentDirectory = BuildPath.Path;

			String buildRulesPath = application.GetApplicationOption( "BUILD_RULES" );

			// Strips one pair of surrounding quotes, so "rules" becomes rules.
			if( buildRulesPath.StartsWith( "\"" ) && buildRulesPath.EndsWith( "\"" ) )
			{
				buildRulesPath = buildRulesPath.Substring( 1, buildRulesPath.Length - 2 );
			}

			String portString = application.GetApplicationOption( "CON_PORT" );
			int port;

			try
			{
				port = int.Parse( portString );
			}
			catch( FormatException )
			{
				Console.Error.WriteLine( string.Format( "Failed to start ResourceServerScanner2: A {0} command-line argument was missing.", "CON_PORT" ) );
				Console.Error.WriteLine( "NOTE: This application is supposed to be started by the ResourceServer only." );
				// A port that isn't a number ends the process here, before any scanner state is
				// created.
				return -1;
			}

			int discoverTraversalTime = application.GetApplicationOptionInt( "discoveryToScanTime", 1000000 );

			using( MetaData2 metadata = new MetaData2( false ) )
			{
				// Don't use async callbacks.
				ManualDispatcher dispatcher = new ManualDispatcher( Thread.CurrentThread );
				RemoteCallManager.SetMainDispatcher( dispatcher );

				// Set before the scanner first touches the resource database, which then calls over
				// the connection below instead of opening its own.
				ResourceDatabase.DefaultConnectBehavior = ResourceDatabase.ConnectBehavior.Immediate;

				// Multiplying by 10L turns the value into 100 ns ticks in long arithmetic, so the
				// default of 1000000 becomes 10,000,000 ticks, which is one second.
				ResourceScanner2 scanner = new ResourceScanner2( true, buildRulesPath, new TimeSpan( discoverTraversalTime * 10L ) );

				if( !scanner.IsInitialized )
				{
					MessageBox.Show( "Failed to initialize ResourceServerScanner2. Check the TraceViewer for details.", "Failed to start ResourceServerScanner2", MessageBoxButtons.OK, MessageBoxIcon.Error );
					return -1;
				}

				TraceSink.TraceInfo( "ResourceScanner2", "Resource scanner started." );

				scanner.Start();

				using( var sourceControl = new SourceControl() )
				using( var connection = Singleton<ConnectionManager>.Instance.CreateConnection( "localhost", port, 15000 ) )
				{
					try
					{
						Singleton<RemoteCallManager>.Instance.RegisterOutgoingRemoteSite( connection, "ResourceServer" );
					}
					catch( RemoteCallException e )
					{
						Console.Error.WriteLine( "Failed to connect to resourceserver : {0}", e.Message );
						return -1;
					}

					while( connection.Connected )
					{
						// The dispatcher is bound to this thread, so queued remote calls run only
						// while this loop calls Update.
						dispatcher.Update();

						System.Threading.Thread.Sleep( 1 );
					}
				}

				scanner.Stop();

				// The dispatcher is still updated while the scanner shuts down, so calls queued
				// for this thread keep running.
				while( scanner.IsRunning() )
				{
					dispatcher.Update();

					System.Threading.Thread.Sleep( 1 );
				}

				Singleton<ConnectionManager>.Instance.Close();

				RENNOTIX.Tools.Base.ThreadPoolHelper.WaitForWorkItemsToComplete();
			}

			return 0;
		}
	}
}
