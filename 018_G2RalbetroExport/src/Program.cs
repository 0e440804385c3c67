/*
 * Command-line entry point that takes one project directory, initialises the shared exporter with
 * it, runs its pre-export step and then exports.
 */
using G2RalbetroDataExporterAPI;
using System;
using System.Collections.Generic;

namespace G2RalbetroExport
{
    class Program
    {
        static int Main(string[] args)
        {
            // Any argument count other than exactly one prints usage and exits with code 1; a
            // completed export returns 0.
            if (args.Length != 1)
            {
                Console.WriteLine("Reexports all Ralbetro data.");
                Console.WriteLine("Usage: G2RalbetroExport <Ralbetro Project Directory>");
                return 1;
            }
            
            Exporter.Instance.Init(args[0]);
            List<string> windows = null, ports1 = null, ports2 = null, banks = null;
            Exporter.Instance.PreExport(ref windows, ref ports1, ref ports2, ref banks);
            Exporter.Instance.Export();
            return 0;
        }
    }
}
