/*
 * Holds a command name set once at construction and shows it as the debugger's display text.
 */
using System.Diagnostics;

namespace RENNOTIX.Apps.Editor.View.Debug
{
    [DebuggerDisplay("{Name}")]
    public class CommandViewModel
    {
        public CommandViewModel(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}
