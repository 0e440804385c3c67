/*
 * Counts the conversations, dialog lines and words in a script and reports the totals on the
 * console or in a message box. SetScript must be called before Execute, and SetArguments chooses
 * the output.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Plugin;

namespace RENNOTIX.Apps.Sweet.WordCounter
{
    [SweetPlugIn("Word Counter", "This plug-in will display the number of conversations and number of words.")]
    class WordCounterPlugin: ISweetArgumentPlugin
    {
        /// <summary>
        /// Null until SetScript runs, so Execute fails if called first.
        /// </summary>
        ScriptModel loadedScript;
        /// <summary>
        /// Becomes true only when the "console" argument parses as true, and SetArguments never
        /// resets it to false.
        /// </summary>
        bool consoleApp;

        public bool Execute()
        {
            int wordCount = 0;
            int lineCount = 0;
            for (int i = 0; i < loadedScript.ConversationCount; i++)
            {
                // Words are counted only in the script's default language.
                wordCount += loadedScript[i].WordCount(loadedScript.DefaultLanguageCode);
                // Adds one per dialog item, so lineCount is the sum of DialogItemCount over all
                // conversations.
                for (int j = 0; j < loadedScript[i].DialogItemCount; j++)
                {
                    lineCount++;
                }
            }

            string msg = Utilities.Fmt("{0} conversations loaded. {1} lines of text, for a total of {2} words.",
                loadedScript.ConversationCount, lineCount, wordCount);
            if (consoleApp)
            {
                Console.WriteLine(msg);
            }
            else
            {
                MessageBox.Show(msg, "Information");
            }

            return true;


        }

        public void SetArguments(StringDictionary args)
        {
            if (!string.IsNullOrEmpty(args["console"]))
            {
                bool isConsolean = false;
                // An unparsable value such as "yes" leaves isConsolean false, so output stays in a
                // message box.
                bool.TryParse(args["console"], out isConsolean);
                if (isConsolean)
                {
                    this.consoleApp = true;
                }
            }
        }

        public void SetScript(ScriptModel script)
        {
            this.loadedScript = script;
        }
    }
}
