/*
 * Console program that reads a message count from the first argument, sends that many
 * informational messages through TraceSink, and prints how many were sent and how long it took.
 * Main validates the argument and returns the exit code; StressTraceSink does the timed sending
 * and the report.
 */
using System;
using System.Diagnostics;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.TraceSinkStress
{
    class Program
    {
        private static class Messages
        {
            /// <summary>
            /// Full path of the running executable, used both to start G2Application and as the
            /// source of every trace message.
            /// </summary>
            public static readonly string APPLICATION_NAME = Process.GetCurrentProcess().MainModule.FileName;
            private const string OPERATION = "Stress testing TraceSink ";
            private const string SUCCESS = "Stress testing TraceSink succeeded. ";
            private const string FAILURE = "Stress testing TraceSink FAILED: ";
            /// <summary>
            /// Both error texts start with FAILURE, so every failure line begins the same way.
            /// </summary>
            public const string USAGE = FAILURE + "Usage: TraceSinkStress.exe <numMessagesToSend>";
            public const string ARGUMENT_FORMAT = FAILURE + "The first argument must be convertible to an integral number";
            /// <summary>
            /// Format string where {0} is the message count and {1} the elapsed milliseconds.
            /// </summary>
            public const string REPORT = SUCCESS + "Sent {0} messages in {1}ms";
        }
        /// <summary>
        /// Process exit codes returned by Main.
        /// </summary>
        private static class Results
        {
            public const int SUCCESS = 0;
            public const int FAILURE_NO_ARGUMENTS = -1;
            public const int FAILURE_ARGUMENT_FORMAT = -2;
        }
        static int Main(string[] args)
        {
            // Just use this object to initialize the application and create a long running object so that the IDE doesn't complain
            var G2Application = new G2Application(args, Messages.APPLICATION_NAME, false);

            // Make sure there are some arguments
            if (G2Application.Args.Length <= 0)
            {
                Console.WriteLine(Messages.USAGE);
                return Results.FAILURE_NO_ARGUMENTS;
            }

            // Try to parse the number of messages to send
            int numMessagesToSend;
            // For example, "1000" yields 1000, while "abc" returns -2. A negative count parses,
            // and the loop then sends nothing.
            if (!int.TryParse(args[0], out numMessagesToSend))
            {
                Console.WriteLine(Messages.ARGUMENT_FORMAT);
                return Results.FAILURE_ARGUMENT_FORMAT;
            }

            // Stress test the TraceSink
            StressTraceSink(numMessagesToSend);

            return Results.SUCCESS;
        }

        private static void StressTraceSink(int numMessagesToSend)
        {
            // Started before the loop so the reported time covers every send.
            var stopwatch = Stopwatch.StartNew();

            // Stress test TraceSink
            for (int i = 0; i < numMessagesToSend; i++) TraceSink.TraceInfo(Messages.APPLICATION_NAME, "Stress test message {0}", i);

            // Report success
            Console.WriteLine(Messages.REPORT, numMessagesToSend, stopwatch.ElapsedMilliseconds);
        }
    }
}
