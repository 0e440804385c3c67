/* 
 * Class params:
 * string language
 * bool gender
 * int speed
 * int pitch
 * string textToSynthethize 
 */
using System;
using System.Reflection;
using System.IO;
using System.Text;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SpeechGeneration
{
    /// <summary>
    /// Runs espeak.exe from the executing assembly's directory, either speaking text aloud or
    /// writing it to a file with -w. Both methods do nothing if that executable is absent.
    /// </summary>
    class SpeakGenerator
    {
        public const string ESPEAK_DEFAULT_LANGUAGE = "en";

        public void Speak(string language, Boolean isMale, int speed, int pitch, string textToSynthethize)
        {
            // The language and voice variant are joined by '+'. For example, "en", male, pitch 50,
            // speed 120 and "Hi" give -v en+m3 -p 50 -s 120 "Hi".
            string command = "-v " + language;

            //Sets male or female
            if (isMale == true)
            {
                command += "+m3";
            }
            else
            {
                command += "+f4";
            }

            //Seqence : -p 90 -s 120 -v %lang [+fm%gender %%speechtor]
            command += " -p " + pitch;
            command += " -s " + speed;
            command += " " + QuoteArgument(textToSynthethize);

            //Needs to be this path, allways runs from Data dir
            string workingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string espeakPath = workingDirectory + "\\espeak.exe";
            if (File.Exists(espeakPath))
            {
                // Process.Start returns without waiting, so speech continues after the method
                // returns.
                System.Diagnostics.Process.Start(espeakPath, command);
            }
        }

        public void SaveToFile(string language, Boolean isMale, int speed, int pitch, string textToSynthethize, string fileName)
        {

            // The output path is quoted so that spaces in it stay within one argument.
            string command = "-w " + QuoteArgument(fileName);
            command += " -v " + language;


            //Sets male or female
            if (isMale == true)
            {
                command += "+m3";
            }
            else
            {
                command += "+f4";
            }

            //Seqence : -p 90 -s 120 -v %lang [+fm%gender %%speechtor]
            command += " -p " + pitch;
            command += " -s " + speed;
            command += " " + QuoteArgument(textToSynthethize);
            
            //Needs to be this path, allways runs from Data dir
            string workingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ;
            string espeakPath = workingDirectory + "\\espeak.exe";

            if (File.Exists(espeakPath))
            {
                // The method returns before espeak finishes, so the output file may not exist yet.
                System.Diagnostics.Process.Start(espeakPath, command);
            }
            
        }

        /// <summary>
        /// Wraps a value in double quotes following Windows command-line parsing. Backslashes stay
        /// literal unless they precede a quote; there they are doubled and one more is added to
        /// escape the quote. For example, a\"b becomes "a\\\"b".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // A null or empty value still becomes one empty argument instead of disappearing
                // from the command line.
                return "\"\"";
            }

            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (ch == '"')
                {
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    builder.Append('\\', backslashes);
                }
                builder.Append(ch);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they do not escape the closing quote; for
            // example, C:\dir\ becomes "C:\dir\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
    }
}
