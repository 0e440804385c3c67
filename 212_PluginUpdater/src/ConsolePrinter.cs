/*
 * Writes normal output to standard output and errors to standard error at once, so Flush has
 * nothing to do; verbose lines reach Print only after SetVerbosity(true).
 */
using System;

namespace PluginUpdater
{
    class ConsolePrinter : IPrinter
    {
        private bool verbose = false;

        public void Print(string line)
        {
            Console.WriteLine(line);
        }

        public void PrintError(string line)
        {
            Console.Error.WriteLine(line);
        }

        public void Flush()
        {
        }

        public void SetVerbosity(bool enable)
        {
            verbose = enable;
        }

        public void PrintIfVerbose(string line)
        {
            if (verbose)
                Print(line);
        }
    }
}
