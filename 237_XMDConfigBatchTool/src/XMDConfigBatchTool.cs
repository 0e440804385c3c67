/*
 * Walks the target given on the command line and, for each .XMD animation file, updates the
 * .xmdconfig file beside it to match the takes that xmdtool.exe reports. Execute sends a directory
 * to ProcessDirectory, which recurses through subfolders, and sends a file straight to
 * ProcessFile. ProcessFile first settles source control (skip, check out, or add later), then
 * loads or creates the config, merges a freshly generated config into it, and saves only on
 * change. Every file shares one RunOptions object, so a frames-per-second value filled in from one
 * dump carries over to later files.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.G2Utility;

namespace XMDConfigBatchTool
{
    // XMDConfigBatchTool
    //
    class XMDConfigBatchTool
    {
        RunOptions options;
        /// <summary>
        /// Source-control calls report through this context: errors are printed in red, while
        /// messages and warnings are dropped.
        /// </summary>
        Utility.ErrorContext errorContext;

        // XMDConfigBatchTool (consructor)
        //
        public XMDConfigBatchTool(RunOptions runOptions)
        {
            options = runOptions;
            errorContext = new Utility.ErrorContext();
        }

        // Execute
        //
        public void Execute()
        {
            // The full path is used for processing, while options.Path keeps the text as typed and
            // is used again in ProcessFile to shorten status lines.
            string fullpath = Path.GetFullPath(options.Path);

            if (Directory.Exists(fullpath))
            {
                ProcessDirectory(fullpath);
                return;
            }

            if (File.Exists(fullpath))
            {
                ProcessFile(fullpath);
                return;
            }

            throw new XMDConfigBatchToolException(
                "Invalid target '" + options.Path + "'.");
        }

        // ProcessDirectory
        //
        private void ProcessDirectory(string path)
        {
            // A search pattern with a three-letter extension also matches longer extensions, so
            // "*.XMD" returns .xmdconfig files too. The EndsWith filter keeps only names that end
            // exactly in .xmd, ignoring case.
            var xmdFilenames = Directory.GetFiles(path, "*.XMD").Where(
                delegate(string filename)
                {
                    return filename.EndsWith(".xmd", true, CultureInfo.InvariantCulture);
                });

            xmdFilenames.Run(ProcessFile);
            // The files of a folder are handled before its subfolders, and each subfolder is
            // handled through a recursive call.
            Directory.GetDirectories(path).Run(ProcessDirectory);
        }

        // ProcessFile
        //
        private void ProcessFile(string xmdFilename)
        {
            try
            {
                // For example, walk.XMD maps to walk.xmdconfig in the same folder. The status line
                // below replaces the full target path with ".", so for a folder target
                // sub\walk.XMD shows as .\sub\walk.XMD, and for a single-file target the whole
                // name shows as ".".
                string xmdConfigFilename = Path.ChangeExtension(xmdFilename, ".xmdconfig");

                // Report Status
                Console.WriteLine("  Processing " + xmdFilename.Replace(Path.GetFullPath(options.Path), ".") );

                // Add or Edit (check out)
                bool bUnderSourceControl = false;
                // A false return means the query itself failed. This is different from the file
                // not being tracked, which is reported through bUnderSourceControl.
                if (!SourceControl.Instance.IsUnderSourceControl(
                        xmdConfigFilename, 
                        out bUnderSourceControl,
                        errorContext))
                {
                    throw new XMDConfigBatchToolException("SourceControl 'IsUnderSourceControl' failed.");
                }

                // With -noadd, a file whose config is not tracked is skipped before anything is
                // written, so no untracked config is created or changed.
                if (!bUnderSourceControl && options.NoAdd)
                {
                    Console.WriteLine("    Skip due to -noadd");
                    return;
                }

                if (bUnderSourceControl)
                {
                    var fileInfo = SourceControl.Instance.GetStatus(
                            xmdConfigFilename, 
                            errorContext);

                    // A tracked file that is already in our changelist needs no checkout.
                    // Otherwise it is checked out at the latest version and its status is read
                    // again, and the file is abandoned with an error if it is still not in our
                    // changelist.
                    if (!fileInfo.inOurChangeList)
                    {
                        if (options.NoCheckout)
                        {
                            Console.WriteLine("    Skip due to -nocheckout");
                            return;
                        }
                        
                        SourceControl.Instance.CheckOut(
                            new[] {xmdConfigFilename}, 
                            GetLatestAction.GetLatestVersion,
                            errorContext);
                        
                        if (!SourceControl.Instance.GetStatus(
                            xmdConfigFilename, 
                            errorContext).inOurChangeList)
                        {
                            throw new XMDConfigBatchToolException(
                                "SourceControl 'GetStatus' failed.");
                        }

                        Console.WriteLine("    Checkout from source control");
                    }
                }

                bool bFileExists = File.Exists(xmdConfigFilename);

                // The update command never creates configs: a missing .xmdconfig is skipped, while
                // the create command makes a new one.
                if (!bFileExists && options.Command == RunOptionCommand.Update)
                {
                    // Skip XMDConfig file that doesn't exist when we are running update command only.
                    Console.WriteLine("    Skip due to update command");
                    return;
                }

                bool bNewXMDConfig = false;
                XMDConfig xmdConfig;
                if (bFileExists)
                {
                    Console.WriteLine("    Load .xmdconfig from disk");

                    // Load .xmdconfig file
                    xmdConfig = XMDConfig.LoadFromXMDConfig(xmdConfigFilename);
                }
                else
                {
                    Console.WriteLine("    Create .xmdconfig");
                    xmdConfig = new XMDConfig();
                    bNewXMDConfig = true;
                }

                // The .XMD file is dumped by xmdtool.exe and turned into a config built only from
                // the run options, with one take per anim cycle.
                XMDConfig resultantXmdConfig = 
                    XMDConfig.GenerateFromXDMDump(Utility.XMDDumpInfo(xmdFilename), options);

                Console.WriteLine("    Update .xmdconfig from .XMD");
                // Overwrite decides whether existing takes take on the run options' settings.
                // Takes that are no longer in the .XMD file are removed in either case.
                bool bDirty = xmdConfig.UpdateFrom(resultantXmdConfig, options.Overwrite);

                // Write ouput file. (its it's a new XMDConfig or the config has changed as a result of update)
                if (bNewXMDConfig || bDirty)
                {
                    // A new config is saved even when it has no takes, because UpdateFrom reports
                    // no change when both sides are empty.
                    Console.WriteLine("    Save .xmdconfig");
                    xmdConfig.Save(xmdConfigFilename);
                }
                else
                {
                    Console.WriteLine("    Skip due to no changes");
                }

                // Files not yet under source control are added
                if (!bUnderSourceControl)
                {
                    // Untracked configs are added after saving, including configs that already
                    // existed on disk and were left unchanged.
                    Console.WriteLine("    Add to source control");

                    SourceControl.Instance.AddToSourceControl(
                        new List<string> { xmdConfigFilename },
                        errorContext);
                }
            }
            catch (XMDConfigBatchToolException ex)
            {
                // Only XMDConfigBatchToolException is caught here, so a failing file is reported
                // and the batch continues; other exception types propagate out of ProcessFile.
                Utility.ConsoleWriteColoredLine(
                    string.Format("    File error: '{0}': {1}", xmdFilename, ex.Message),
                    ConsoleColor.Red);
            }
        }
    }
}
