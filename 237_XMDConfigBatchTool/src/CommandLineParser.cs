/*
 * Turns the raw argument array into a validated RunOptions object. The first argument picks the
 * create or update command, every argument between the first and the last is a -name or
 * -name:value option, and the last argument is the target file or folder. Each option is checked
 * as it is read, and rules that span several options (positive frames per second, tolerances for
 * qsa) are checked after the loop. Any problem is raised as XMDConfigBatchToolException so that
 * Main can print it together with the text from GetUsageString.
 */
using System;
using System.Linq;
using System.IO;

namespace XMDConfigBatchTool
{
    // Provides command line parsing utilities.
    //
    class CommandLineParser
    {
        // Parses command line arguments into a RunOption object.
        //
        public static RunOptions Parse(string[] args)
        {
            // A command and a target are both required and options are not, so "create folder" is
            // the shortest accepted argument list.
            if (args.Length < 2)
            {
                throw new XMDConfigBatchToolException("Not enough arguments.");
            }

            RunOptions options = new RunOptions();

            // Parse command
            switch (args[0].ToLower())
            {
                // Command matching ignores case because of ToLower, so "Create" and "CREATE" both
                // select Create.
                case "create":
                    options.Command = RunOptionCommand.Create;
                    break;
                case "update":
                    options.Command = RunOptionCommand.Update;
                    break;
                default:
                    throw new XMDConfigBatchToolException("Command '" + args[0] + "' not supported.");
            }

            // The allowed values are listed in lower case, and they match because each option
            // argument is lowercased before it is split.
            var formatOptions = new string[] { "mba", "qsa" };
            var channelConfigurationOptions = new string[] { "ignore", "sample", "spline" };

            // Parse options
            for (int i = 1; i < args.Length - 1; i++)
            {
                // The loop stops before the last argument, which is the target path. Each option
                // is lowercased whole and split on ':', so "-FPS:30" gives name "-fps" and value
                // "30". An option given twice keeps its last value, and flags such as -overwrite
                // ignore any text after a colon.
                var nameValue = args[i].ToLower().Split(':');
                string name = nameValue[0];
                switch (name)
                {
                    case "-overwrite":
                        options.Overwrite = true;
                        break;
                    case "-format":
                        options.Format = nameValue[1];
                        if (!formatOptions.Contains(options.Format))
                        {
                            throw new XMDConfigBatchToolException(
                                "Unsupported format '" + options.Format + "' specified.");
                        }
                        break;
                    case "-ctol":
                        // float.Parse follows the thread culture, which Main sets to invariant
                        // before calling Parse, so "-ctol:0.5" reads as one half.
                        options.CompressionTolerance = float.Parse(nameValue[1]);
                        break;
                    case "-ttol":
                        options.TrajectoryTolerance = float.Parse(nameValue[1]);
                        break;
                    case "-fps":
                        options.FramesPerSecond = float.Parse(nameValue[1]);
                        break;
                    case "-ccfg":
                        options.ChannelConfiguration = nameValue[1];
                        if (!channelConfigurationOptions.Contains(options.ChannelConfiguration))
                        {
                            throw new XMDConfigBatchToolException(
                                "Unsupported channel configuration '" + options.ChannelConfiguration + "' specified.");
                        }
                        break;
                    case "-statichands":
                        // bool.Parse accepts "true" or "false" in any case, and any other text
                        // makes it throw a FormatException.
                        options.StaticHandAnimation = bool.Parse(nameValue[1]);
                        break;
                    case "-nofingertips":
                        options.ExcludeFingertipAnimation = bool.Parse(nameValue[1]);
                        break;
                    case "-nocheckout":
                        options.NoCheckout = true;
                        break;
                    case "-noadd":
                        options.NoAdd = true;
                        break;
                    default:
                        throw new XMDConfigBatchToolException("Unknown option '" + name + "'");
                }
            }

            // FramesPerSecond starts at 0 when -fps is absent, so this check makes -fps
            // effectively required; both "-fps:0" and a missing -fps end here.
            if (options.FramesPerSecond <= 0)
            {
                throw new XMDConfigBatchToolException("Zero or Negative frames per second is no allowed.");
            }

            // Format stays null when -format is absent, so only an explicit qsa format triggers
            // this check. For example, "-format:qsa -ctol:0.1" without -ttol fails because
            // TrajectoryTolerance is still 0.
            if (options.Format == "qsa")
            {
                if (options.CompressionTolerance <= 0 || options.TrajectoryTolerance <= 0)
                {
                    throw new XMDConfigBatchToolException("QSA format requires valid -ctol and -ttol arguments.");
                }
            }

            // The target is taken as typed and is not lowercased, and a relative path is checked
            // against the current directory.
            options.Path = args[args.Length - 1];

            if ((!File.Exists(options.Path)) &&
                (!Directory.Exists(options.Path)))
            {
                throw new XMDConfigBatchToolException(
                    "Target '" + options.Path + "' does not point to a file or folder.");
            }

            return options;
        }

        // Returns command line options usage string.
        //
        static public string GetUsageString()
        {
            // Lists the commands and options that Parse accepts; Main prints this text after every
            // reported failure.
            return "Usage:  XMDConfigBatchTool.exe <command> [options] <file|folder>\n" +
                "\n" +
                " commands:\n" +
                "  create                         Create XMD Configuration file(s)\n" +
                "  update                         Update XMD Configuration file(s)\n" +
                "\n" +
                " options:\n" +
                "  -overwrite                     Overwrite existing file(s)\n" +
                "  -format:<qsa|mba>              Specifies format for takes.\n" +
                "  -fps:<value>                   Specifies frames per second\n" +
                "  -ctol:<value>                  QSA: Specifies compression tolerance\n" +
                "  -ttol:<value>                  QSA: Specifies trajectory tolerance\n" +
                "  -ccfg:<ignore|sample|spline>   QSA: Channel Configuration specifies\n" +
                "                                 how to store channel data \n" +
                "  -statichands:<true|false>      Only include the first frame of hands animation (default false)\n" +
                "  -nofingertips:<true|false>     Exclude fingertip animation (default false)\n" +
                "  -nocheckout                    Leave files that are not checked out\n" +
                "                                 from source control\n" +
                "  -noadd                         Leave files that are not in source\n" +
                "                                 control out\n" +
                "\n" +
                " file                            Run the command on specified file\n" +
                " folder                          Run the command recursively in\n" +
                "                                 specified folder\n";
        }
    }
}
