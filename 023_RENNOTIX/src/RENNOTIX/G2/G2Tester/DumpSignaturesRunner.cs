/*
 * Runs the DumpModuleSignatures tool from the project's Tools/XBoxTools/Release folder with no
 * arguments and collects its output. Each output line is appended to a text buffer under a lock.
 * Lines that split into exactly five comma-separated fields also become ModuleSignature entries in
 * the Signatures list. Callers call Execute, poll HasExited, and then read ExitCode, Output and
 * Signatures.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RENNOTIX.G2.G2Tester
{
    /// <summary>
    /// One parsed output line: base and end addresses as unsigned decimal numbers, then the name,
    /// guid and path with surrounding whitespace trimmed.
    /// </summary>
    public sealed class ModuleSignature
    {
        public string guid;
        public string name;
        public string path;
        public uint baseAddress;
        public uint endAddress;
    }

    public sealed class DumpSignaturesRunner
    {
        readonly Runner runner;
        readonly object mutex = new object();
        readonly StringWriter outputWriter = new StringWriter();
        readonly List<ModuleSignature> signatures = new List<ModuleSignature>();

        public DumpSignaturesRunner()
        {
            runner = new Runner(
                RENNOTIX.Tools.G2Utility.ProjectPath.Path + "/Tools/XBoxTools/Release/DumpModuleSignatures.exe",
                "", 
                "");
            runner.SuppressOutput = true;
            // Every line the tool prints reaches HandleOutputData, which fills both Output and
            // Signatures.
            runner.OutputReceived += new Runner.OutputReceivedEventHandler(HandleOutputData);
        }

        #region Properties
        public void Execute()
        {
            runner.Execute();
        }

        public int ExitCode
        {
            get { return runner.ExitCode; }
        }

        public bool HasExited
        {
            get { return runner.HasExited; }
        }

        public string Output
        {
            get
            {
                string output;
                lock (mutex)
                {
                    output = outputWriter.ToString();
                }
                return output;
            }
        }

        public List<ModuleSignature> Signatures
        {
            get { return signatures; }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Every line goes into Output, whether or not it parses. For example, "4096,8192, mod , id
        /// , path" has five fields and gives baseAddress 4096, endAddress 8192 and name "mod".
        /// Lines with any other field count are skipped. A non-numeric first or second field makes
        /// uint.Parse throw.
        /// </summary>
        void HandleOutputData(string line)
        {
            lock (mutex)
            {
                outputWriter.WriteLine(line);
            }

            var splits = line.Split(',');
            if (splits.Length != 5)
                return;

            ModuleSignature sig = new ModuleSignature();
            sig.baseAddress = uint.Parse(splits[0]);
            sig.endAddress = uint.Parse(splits[1]);
            sig.name = splits[2].Trim();
            sig.guid = splits[3].Trim();
            sig.path = splits[4].Trim();
            signatures.Add(sig);
        }
        #endregion
    }
}
