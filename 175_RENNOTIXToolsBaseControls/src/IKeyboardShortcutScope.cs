/*
 * Receives shortcut key-down and key-up calls, each returning a bool; SupportedEvents states which
 * of the two the scope accepts.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
    public interface IKeyboardShortcutScope
    {
        bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown);
        bool HandleShortcutKeyUp(Keys keys);
        KeyboardShortcutScopeEventType SupportedEvents { get; }
    }
}
