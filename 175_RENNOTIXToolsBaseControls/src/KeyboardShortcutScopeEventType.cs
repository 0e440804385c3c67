/*
 * Bit flags for shortcut events; eKEY_BOTH equals eKEY_DOWN | eKEY_UP, since 1 | 2 = 3.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
    public enum KeyboardShortcutScopeEventType
    {
        eKEY_DOWN = 0x001,
        eKEY_UP = 0x002,
        eKEY_BOTH = 0x003,
    }

}
