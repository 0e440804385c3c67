/*
 * Sorts key presses for a list view, returning true when the control itself should handle the key
 * and false when the key should go to the next handler.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
    internal sealed class ListViewKeyboardShortcutLegacyControlHandler : IKeyboardShortcutLegacyControlHandler
    {
        public bool IsHandledDirectly(Control control, Keys keys)
        {
            // Ctrl+A, V, C and X are checked before the modifier test below, so they return true
            // even though other Ctrl or Alt chords return false.
            if (KeysUtil.IsArrow(keys) || keys == Keys.Home || keys == Keys.End || keys == Keys.Delete ||
                keys == (Keys.A | Keys.Control) || keys == (Keys.V | Keys.Control) || keys == (Keys.C | Keys.Control) || keys == (Keys.X | Keys.Control))
            {
                return true;
            }

            //Alt,Ctrlが押されたら今は無理！
            bool toNextLegacyHandler = KeysUtil.IsAltModified(keys) || KeysUtil.IsCtrlModified(keys);
            if (toNextLegacyHandler)
            {
                return false;
            }

            // Only keys without Alt or Ctrl get here.
            if (KeysUtil.IsDigit(keys) || KeysUtil.IsLetter(keys) || KeysUtil.IsSymbol(keys))
            {
                return true;
            }

            // Any other unmodified key returns false.
            return false;
        }
    }

}
