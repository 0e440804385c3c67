/*
 * Lets a caller ask whether a control handles a given key combination itself.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
    public interface IKeyboardShortcutLegacyControlHandler
    {
        bool IsHandledDirectly(Control control, Keys keys);
    }
}
