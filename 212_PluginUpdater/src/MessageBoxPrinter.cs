/*
 * Collects normal output in one string and shows it in a single dialog on Flush, while each error
 * opens its own error dialog at once. Verbose lines are added to the buffer only after
 * SetVerbosity(true).
 */
using System;
using System.Windows.Forms;
using System.Linq;

namespace PluginUpdater
{
    class MessageBoxPrinter : IPrinter
    {
        private string output = "";
        private bool verbose = false;

        public void Print(string line)
        {
            output += line + "\n";
        }

        public void PrintError(string line)
        {
            MessageBox.Show("Error: " + line + "\n\nPlease fix the issue and run PluginUpdater again.", "Plugin Updater", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows at most the first 40 pieces after splitting on newlines. For example, 45 Print
        /// calls leave 46 pieces, the last one empty after the trailing newline, so 40 are shown
        /// and the trim notice is added.
        /// </summary>
        public void Flush()
        {
            var lines = output.Split('\n');
            var trimmedLines = string.Join("\n", lines.Take(40));
            if (lines.Length > 40)
                trimmedLines += "\n...trimmed output...\n";

            trimmedLines += "\nApplication ended successfully.";
            MessageBox.Show(trimmedLines, "Plugin Updater", MessageBoxButtons.OK);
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
