/*
 * Command-line entry point that reads /name=value switches for the template file, output file and
 * encoding, and treats every later argument as a text-list path. It then drives
 * TestListSubstituter: each path goes through ReadTextLists, the template is rewritten by
 * Substitute, and PrintStats reports the count. All text lists must be loaded before Substitute
 * runs, because substitution only looks up strings already gathered. Returns 0 on success and 1 on
 * any argument or processing error.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections.Generic;

namespace TextListSubstituter
{
	class Program
	{
		static int Main(string[] args)
		{
			String templateFilename = null;
			String outputFilename = null;
			System.Text.Encoding encoding = null;
			TestListSubstituter testListSubstituter;
			List<String> filesToParse = new List<String>();

			// Switches are recognised only before the first non-switch argument; after that, every
			// argument is collected as a text-list path, even one shaped like a switch.
			bool aStartedNoneOption = false;

			foreach (String arg in args)
			{
				Match match;

				if (!aStartedNoneOption)
				{
					// The pattern is unanchored and greedy, so "/templatefile=a.txt" gives name
					// "templatefile" and value "a.txt"; a switch with an unrecognised name still
					// matches and is ignored.
					match = Regex.Match(arg, "/(.*)=(.*)");
					if (!match.Success)
						// the option didn't match with any switch, hence the arg is the first of the file parts
						aStartedNoneOption = true;

					// a switch
					else if (match.Groups[1].ToString() == "templatefile")
						templateFilename = match.Groups[2].ToString();
					else if (match.Groups[1].ToString() == "outputfile")
						outputFilename = match.Groups[2].ToString();
					else if (match.Groups[1].ToString() == "encoding")
					{
						// The chosen encoding is used both to read the template and to write the
						// output.
						if (match.Groups[2].ToString() == "utf8")
							encoding = System.Text.Encoding.UTF8;
						else if (match.Groups[2].ToString() == "utf16")
							encoding = System.Text.Encoding.Unicode;
						else
							return (Usage("Error: unknown encoding '" + match.Groups[2].ToString() + "'. Must be either utf8 (for PS3) or utf16 (for Xbox)"));
					}
				}
				// Collect the non-matching things, which are file parts that we're meant to open
				if (aStartedNoneOption)
					filesToParse.Add(arg);
			}

			// Check for some required arguments
			if (templateFilename == null)
				return (Usage("Error: TextListSubstituter missing /templatefile"));

			if (outputFilename == null)
				return (Usage("Error: TextListSubstituter missing /outputfile"));

			if (encoding == null)
				return (Usage("Error: TextListSubstituter missing /encoding"));

			testListSubstituter = new TestListSubstituter();

			// parse all the entries
			foreach (String file in filesToParse)
			{
				// The first path that fails ends the run with exit code 1 before any output file
				// is written.
				if (!testListSubstituter.ReadTextLists(file))
				{
					Console.WriteLine("Error: TextListSubstituter failed reading text list: '" + file + "'");
					return 1;
				}
			}

			if (!testListSubstituter.Substitute(templateFilename, outputFilename, encoding))
			{
				Console.WriteLine("Error: TextListSubstituter failed to substitute");
				return 1;
			}

			testListSubstituter.PrintStats();

			return 0;
		}

		/// <summary>
		/// Prints the reason and then the help text, and returns 1 so callers can return its result
		/// directly as the exit code.
		/// </summary>
		static int Usage(String why)
		{
			Console.WriteLine(why);
			Console.WriteLine();
			Console.WriteLine("Tool that substitutes all occurances of {loc:[lang_id],[string_id]} in a textfile with the localized version,");
			Console.WriteLine("where [lang_id] is the two-letter language id, and string_id is the string id found in the text lists");
			Console.WriteLine("---------------------------------------------------------------------");
			Console.WriteLine("Usage: TextListSubstituter /templatefile=<file> /outputfile=<file> <textlistpaths>");
			Console.WriteLine("/templatefile=<file> the file that contains the mark ups, e.g. {loc:en,HelloWorld}");
			Console.WriteLine("/outputfile=<file> where the output goes after substitution");
			Console.WriteLine("<textlistpaths> the files and/or directories to be searched recursively for text lists");
			Console.WriteLine("example:");
			Console.WriteLine(@"TextListSubstituter /templatefile=e:\p4\hitman5\Assembly\PlatformSpecific\XBox360\GameConfig\Hitman5.gameconfig.template /outputfile=e:\p4\hitman5\Assembly\PlatformSpecific\XBox360\GameConfig\Hitman5.gameconfig2 /encoding=utf16 e:\p4\hitman5\Assembly\Localization\TextLists\trophiy_achievement");

			return 1;
		}
	};
}
