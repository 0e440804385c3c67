using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using System.Globalization;

namespace RalbetroDataPacker
{
	using RENNOTIX.Tools;
	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Tools.Connection;
	using RENNOTIX.Tools.Resource;

	// This is the entry point (the Main function) in the Ralbetro resource packing executable.
	class Program
	{
		/// <summary>
		/// Command-line entry point: args[0] is the source, args[1] is the target, and an optional
		/// args[2] "-bigendian". It always runs the state type packer for "pc".
		/// </summary>
		static int Main( string[] args )
		{
			try
			{
				// the G2Application class constructor takes the command line arguments for this "main" function and sets up logging...
				G2Application application = new G2Application( args, "Code-Audio-Ralbetro", true );

				// Packer code requires the main thread to run certain things and is blocked, so let's setup remote threads in the main thread manually
				Thread.CurrentThread.Name = "AudioStateTypePacker Main Thread";
				// Invariant culture keeps number and string formatting independent of the machine
				// locale.
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
				// The packer needs work dispatched onto this thread, so the main dispatcher is
				// bound to it here.
				RemoteCallManager.SetMainDispatcher( new ManualDispatcher( Thread.CurrentThread ) );

				// determine endianness
				bool littleEndianMode = application.Args.Length <= 2 || !( application.Args[2].ToLower() == "-bigendian" ); // default should be little endian

				// init packer and set up the options from the visualstudio commandline call
				AudioStateTypePacker packer = new AudioStateTypePacker();
				Dictionary<string, string> options = new Dictionary<string, string>();
				options[ "t" ] = "pc";
				if ( !littleEndianMode )
				{
					options[ "bigendian" ] = string.Empty;
				}

				// actually pack it!
				ConsoleResourcePackerContext context = new ConsoleResourcePackerContext();
				// A failed pack exits with 1. Fewer than
				// two args throws IndexOutOfRangeException, which is not caught.
				if ( !packer.PackResource( context, new ResourceID( application.Args[ 0 ] ), new ResourceID( application.Args[ 1 ] ), options ) )
				{
					return ( 1 );
				}
			}
			catch ( System.IO.IOException exception )
			{
				Console.WriteLine( "{0}", exception.Message );
				return ( 1 );
			}
			// always try to release resources cleanly (prevents crash on exit in OnclearAll()
			finally
			{
				// Runs on success and failure alike; it prevents a crash on exit during cleanup.
				ResourceDatabase.Shutdown();
			}

			return 0;
		}
	}
}
