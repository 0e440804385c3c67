using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;

namespace EnumTypePacker
{
    class Program
    {
        static int Main(string[] args)
        {
            // Initialize the G2 Framework
            G2Application app = new G2Application(args, "Code-Core", true);

            // Set up the main thread
            Thread.CurrentThread.Name = "EnumTypePacker Main Thread";
            // The invariant culture keeps number and text formatting independent of the machine's
            // locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            RemoteCallManager.SetMainDispatcher(new ManualDispatcher(Thread.CurrentThread));

            // Pack
            ConsoleResourcePackerContext context = new ConsoleResourcePackerContext();
            // The first argument is the target and the second the source; the platform is pc.
            new EnumTypePacker().PackResource(context, new ResourceID(app.Args[1]), new ResourceID(app.Args[0]), new Dictionary<string, string> { { "t", "pc" } });

            return 0;
        }
    }
}
