/*
 * Command-line entry point. Args[0] is the source resource ID and Args[1] the target; an optional
 * Args[2] of "-bigendian" selects big-endian output. It sets up the application, a source-control
 * scope and the main thread, then runs BehaviorTreeInfoPacker once with a console context.
 * ResourceDatabase is shut down on every exit path.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Connection;

namespace BehaviorTreePacker
{
    class Program
    {
        static int Main(string[] args)
        {
            var application = new G2Application(args, "Code-AI", true);
            // Disposed after the finally block, including on the return 1 path.
            using (var sourceControl = new RENNOTIX.Base.SourceControl.SourceControl())
            {
                try
                {
                    Thread.CurrentThread.Name = "BehaviorTreeInfoPacker Main Thread";
                    // Keeps formatting and parsing independent of the machine's locale.
                    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                    // RemoteCallManager gets a ManualDispatcher bound to this thread.
                    RemoteCallManager.SetMainDispatcher(new ManualDispatcher(Thread.CurrentThread));
                    // The match ignores case. Args "a b -BigEndian" gives false, while "a b" gives
                    // true.
                    bool littleEndian = !(application.Args.Length > 2 && application.Args[2].ToLower() == "-bigendian");
                    var packer = new BehaviorTreeInfoPacker();
                    var options = new Dictionary<string, string>();
                    if (!littleEndian)
                        options["bigendian"] = string.Empty;
                    var context = new ConsoleResourcePackerContext();
                    // The result of PackResource is discarded; the exit code is 0 unless an
                    // IOException or an ApplicationException (a type info that cannot be loaded)
                    // escapes.
                    packer.PackResource(context, new ResourceID(application.Args[0]), new ResourceID(application.Args[1]), options);
                }
                catch (Exception ex) when (ex is IOException || ex is ApplicationException)
                {
                    // Only the message is printed before returning 1.
                    Console.WriteLine("{0}", ex.Message);
                    return 1;
                }
                finally
                {
                    // Runs after success, after a handled error, and when any other exception
                    // escapes.
                    ResourceDatabase.Shutdown();
                }
                return 0;
            }
        }
    }
}
