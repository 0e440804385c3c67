/*
 * Command-line entry that takes a path, checks that the file exists and scrambles it in place; the
 * exit code is 1 when the argument or the file is missing, else 0.
 */
using System;
using System.IO;

namespace IniFileScrambler
{
	class Program
	{
		static int Main(string[] args)
		{
			// Only args[0] is used, so any further arguments are ignored.
			if (args.Length == 0)
			{
				Console.WriteLine("Usage: IniFileScrambler <iniFilePath>");
				Console.WriteLine("Example: IniFileScrambler ./engine.ini");
				return 1;
			}

			bool result = Program.ScrambleFile(args[0]);
			if (!result)
			{
				return 1;
			}

		    return 0;
		}
		
		static bool ScrambleFile(string filePath)
		{
			if (!File.Exists(filePath))
			{
				Console.WriteLine("Error. File not found: {0}", filePath);
				return false;
			}
			
			Console.WriteLine("Scrambling {0}", filePath);
			ProtectedIniFileUtils.ScrambleFile(filePath);
			return true;
		}
	}
}
