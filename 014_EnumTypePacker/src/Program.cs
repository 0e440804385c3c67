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
            new G2Application(args, "Code-Core", true);

            // Set up the main thread
            Thread.CurrentThread.Name = "EnumTypePacker Main Thread";
            // The invariant culture keeps number and text formatting independent of the machine's
            // locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            RemoteCallManager.SetMainDispatcher(new ManualDispatcher(Thread.CurrentThread));

            // Pack
            ConsoleResourcePackerContext context = new ConsoleResourcePackerContext();
            // The first argument is the target and the second the source; the empty options lack
            // "t", so packing throws here.
            new EnumTypePacker().PackResource(context, new ResourceID(args[1]), new ResourceID(args[0]), new Dictionary<string, string>());

            return 0;
        }
    }
}
