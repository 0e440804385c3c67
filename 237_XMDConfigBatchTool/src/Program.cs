using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.G2Utility;
using System.CodeDom.Compiler;

namespace XMDConfigBatchTool
{
    // Specifies a command for the XMDConfigBatchTool console application.
    //
    enum RunOptionCommand
    {
        Create,
        Update
    }

    // Defines the run options passed in via command line.
    //
    class RunOptions
    {
        // Defines command for XMDConfigBatchTool.
        public RunOptionCommand Command { get; set; }

        // Specifies take format, "qsa" or "mba"
        public string Format { get; set; }

        // Specifies compression tolerance (qsa only)
        public float CompressionTolerance { get; set; }

        // Specifies trajectory tolerance (qsa only)
        public float TrajectoryTolerance { get; set; }

        // Specifies frames per second
        public float FramesPerSecond { get; set; }

        // Specifies channel configuration: "ignore", "sample", "spline"
        public string ChannelConfiguration { get; set; }

        // Specifies whether hand animation should be static
        public bool StaticHandAnimation { get; set; }

        // Specifies whether fingertips are excluded.
        public bool ExcludeFingertipAnimation { get; set; }

        // Data/Assets file or folder name to process
        public string Path { get; set; }

        // Specifies overwrite exist or not
        public bool Overwrite { get; set; }

        // Specifies whether checkout from source control is required
        public bool NoCheckout { get; set; }

        // Specifies whether file may be added to source control
        public bool NoAdd { get; set; }
   }

    // Utility
    class Utility
    {
        // ConsoleWriteColoredLine
        //
        public static void ConsoleWriteColoredLine(string text, ConsoleColor color)
        {
            // The previous colour is restored so later plain output is not left coloured.
            ConsoleColor currentColor = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.WriteLine(text);
            Console.ForegroundColor = currentColor;
        }

        // XMDDumpInfo - Dumps the take names and frames per second from .XMD file
        //
        public static XmlDocument XMDDumpInfo(string fullname)
        {
            // Invoke XMDTool.exe as a command line tool to dump the xml output
            // into a temporary file and parse that output.
            string xmlOutput = Path.GetTempFileName();

            // xmdtool.exe is resolved against BuildPath.Path as its working directory. The dump is
            // written to the temp file, and stdout is captured only for the error message.
            var xmdtool = new Process
            {
                StartInfo =
                {
                    FileName = Path.Combine(BuildPath.Path, "xmdtool.exe"),

                    WorkingDirectory = BuildPath.Path,

                    Arguments = string.Format(
                        @"-dumpinfo ""{0}"" ""{1}""",
                        fullname,
                        xmlOutput),

                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };


            xmdtool.Start();

            // Stdout is read to the end before waiting. Waiting first could block if the child
            // fills the redirected pipe.
            string output = xmdtool.StandardOutput.ReadToEnd();

            xmdtool.WaitForExit();

            // On a non-zero exit code the temp file is not deleted.
            if (xmdtool.ExitCode != 0)
            {
                throw new XMDConfigBatchToolException(
                    "failed to dump anim cycle info of " + fullname + " using xmdtool.exe: " + output);
            }

            XmlDocument document = new XmlDocument();
            // With a null resolver, external DTDs or entities referenced by the dump are not
            // fetched.
            document.XmlResolver = null;
            document.Load(xmlOutput);
            // The temp file is deleted only after a successful load. If Load throws, the file
            // remains.
            File.Delete(xmlOutput);
            return document;
        }

        // ErrorContext
        public class ErrorContext 
            : IErrorContext
        {
            /// <summary>
            /// Plain messages from source control are dropped on purpose; only errors are printed.
            /// </summary>
            public void ReportMessage(string sMessage)
            {
            }
            public void ReportError(string sMessage)
            {
                ConsoleWriteColoredLine(sMessage, ConsoleColor.Red);
            }
            public void ReportMessage(string message, IErrorMessageOrigin origin)
            {
                ReportMessage(message);
            }
            public void ReportWarning(string sMessage)
            {
                ReportMessage(sMessage);
            }
            public void ReportWarning(string message, IErrorMessageOrigin origin)
            {
                ReportWarning(message);
            }
            public void ReportError(string message, IErrorMessageOrigin origin)
            {
                ReportError(message);
            }
        }
    }

    class Program
    {
        // Main entry point
        //
        static int Main(string[] args)
        {
            // G2Application is constructed for its side effects only; the instance is not kept.
            new G2Application(args, "Code-Animation", false);

            // Set process/thread name
            System.Threading.Thread.CurrentThread.Name = "XMDConfig Batch Tool";

            // Set invariant culture
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // The source control connection is disposed on every return path, including the
            // failure path.
            using (var sourceControl = new SourceControl())
            {
                try
                {
                    int nResult = 0;

                    Utility.ConsoleWriteColoredLine("XMDConfigBatchTool - Batch tool for creating XMD Configuration files\n", Console.ForegroundColor);

                    // Parse command line
                    RunOptions options = CommandLineParser.Parse(args);
                    XMDConfigBatchTool xmdConfigBatchTool = new XMDConfigBatchTool(options);
                    xmdConfigBatchTool.Execute();

                    // Per-file errors are caught inside ProcessFile, so a run whose files failed
                    // still returns 0.
                    return nResult;
                }
                catch (XMDConfigBatchToolException ex)
                {
                    // Only XMDConfigBatchToolException is caught here; any other exception escapes
                    // Main unhandled.
                    Utility.ConsoleWriteColoredLine("Failure: " + ex.Message + "\n", ConsoleColor.Red);
                    DisplayUsage();
                    return 1;
                }
            }
        }

        // DisplayUsage
        //
        static void DisplayUsage()
        {
            Utility.ConsoleWriteColoredLine(CommandLineParser.GetUsageString(), Console.ForegroundColor);
        }
    }

}
