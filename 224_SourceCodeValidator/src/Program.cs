/*
 * Program entry point. It takes the ini path from the first argument, or otherwise from a fixed
 * location three folders above the executable, then builds the Context, parses the solution and
 * validates the result. It returns 0 only when both validation and parsing succeeded, and 1 in
 * every other case.
 */
using System;
using System.IO;

namespace SourceCodeValidator
{
    class Program
    {
        /// <summary>
        /// The COM message filter that Parser registers needs a single-threaded apartment on the
        /// calling thread.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            String iniPath;
            if (args.Length > 0)
                iniPath = args[0];
            else
                iniPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\..\\..\\..\\src\\platform.validator.ini";

            FileInfo iniFile = new FileInfo(iniPath);
            Context context = new Context(iniFile);
            context.Message("Configuration file: " + iniFile.FullName);

            Parser parser = new Parser(context);
            parser.Parse();

            Validator validator = new Validator(parser.GetSolutionInfo(), context);
            // Validate is called first, so validation runs and reports even when parsing has
            // already failed.
            bool validated = validator.Validate() && parser.IsValid;

            if (!validated)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

    }
}
