using System;
using System.Collections.Generic;

namespace RENNOTIX.G2.G2Tester
{
    /// <summary>
    /// Console output of G2Tester; remembers every error so the run can end with a summary and exit code.
    /// </summary>
    public static class Printer
    {
        private static readonly List<string> errors = new List<string>();

        public static bool HasErrors
        {
            get { lock (errors) return errors.Count > 0; }
        }

        public static void PrintLine(string format, params object[] args)
        {
            Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }

        public static void PrintError(string format, params object[] args)
        {
            var message = args.Length == 0 ? format : string.Format(format, args);
            lock (errors)
                errors.Add(message);
            Console.Error.WriteLine("ERROR: " + message);
        }

        public static void PrintSummaryOfErrors()
        {
            lock (errors)
            {
                Console.WriteLine("{0} error(s):", errors.Count);
                foreach (var error in errors)
                    Console.WriteLine("  " + error);
            }
        }
    }
}
