using System;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Resource;
namespace cspersistentpacker
{
    /// <summary>
    /// Helper process that answers pack requests from ResourceServer over one connection until it
    /// closes.
    /// </summary>
    class Program
    {
        private const string CON_PORT_ARGUMENT = "CON_PORT";

        private static Packer packer;

        // Main
        static int Main(string[] args)
        {
            // @note Compiler plugins are connected to ResourceServer using the unified connection manager.
            // To avoid infinite outgoing connection attempts, and other possible chicken-and-egg problems with
            // the remote call mechanism, we'll make sure this plugin does not connect back to ResourceServer
            // at all and only accepts incoming calls.
            ResourceDatabase.DefaultConnectBehavior = ResourceDatabase.ConnectBehavior.OnlyAcceptIncomingConnections;

            G2Application application = new G2Application(args, "Code-Core", true);
            ManualDispatcher mainDispatcher = new ManualDispatcher(System.Threading.Thread.CurrentThread);
            RemoteCallManager.SetMainDispatcher(mainDispatcher);

            // Locate the connection port, which is provided via a command-line argument
            string connectionPortStr = application.GetApplicationOption(CON_PORT_ARGUMENT);
            // Only a malformed value is reported here; a null option makes int.Parse throw
            // ArgumentNullException instead.
            int port = 0;
            try
            {
                port = int.Parse(connectionPortStr);
            }
            catch (FormatException)
            {
                System.Console.Error.WriteLine(string.Format("Failed to start cspersistentpacker: A {0} command-line argument was missing.", CON_PORT_ARGUMENT));
                System.Console.Error.WriteLine("NOTE: This application is supposed to be started by the ResourceServer only.");
                return -1;
            }

            // Exactly one positional argument, "Reentrant" or "NonReentrant", is accepted;
            // anything else exits with -1.
            if (application.Args.Length != 1 || (application.Args[0] != "Reentrant" && application.Args[0] != "NonReentrant"))
            {
                System.Diagnostics.Trace.TraceError("cspersistentpacker", "2");
                System.Console.Error.WriteLine("Failed to start cspersistentpacker: \"Reentrant\" or \"NonReentrant\" must be specified on the command-line");
                System.Console.Error.WriteLine("NOTE: This application is supposed to be started by the ResourceServer only.");
                return -1;
            }
            bool reentrant = application.Args[0] == "Reentrant";

            try
            {
                // Created before connecting so the PackResource function is registered before
                // ResourceServer can call it.
                packer = new Packer(reentrant);

                // Setup the connection to ResourceServer
                using (Connection connection = Singleton<ConnectionManager>.Instance.CreateConnection("localhost", port, 15000))
                {
                    // Register the connection between RemoteCallManager and the outgoing connection we just created with ResourceServer
                    try
                    {
                        // A registration failure returns -1, while the finally block still shuts
                        // down ResourceDatabase.
                        Singleton<RemoteCallManager>.Instance.RegisterOutgoingRemoteSite(connection, "ResourceServer");
                    }
                    catch (RemoteCallException ex)
                    {
                        System.Console.Error.WriteLine("Failed to connect to resourceserver : {0}", ex.Message);
                        return -1;
                    }

                    // Loop until exit has been requested
                    while (connection.Connected)
                    {
                        // These functions take care of incoming remote procedure calls from ResourceServer
                        mainDispatcher.Update();
                        // Sleeping one millisecond keeps the polling loop from spinning a core
                        // while idle.
                        System.Threading.Thread.Sleep(1);
                    }
                }
            }
            finally
            {
                // Cleanup resources
                ResourceDatabase.Shutdown();
            }

            // Reached once the server closes the connection; a normal disconnect is treated as
            // success.
            return 0;
        }

    }
}
