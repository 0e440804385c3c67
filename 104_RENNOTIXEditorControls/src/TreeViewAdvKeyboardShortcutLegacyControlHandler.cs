/*
 * Tells the keyboard shortcut system which keys a TreeViewAdv should receive itself instead of
 * triggering actions. Arrow, page, Home and End keys always go to the tree, while Alt or Ctrl
 * combinations go to the actions. Plain letters and digits go to the tree only when incremental
 * search is on, and plus, minus, multiply and new-line keys go to it as well.
 */
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Controls;
using Aga.Controls.Tree;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.Controls
{
    /// <summary>
    /// Allows a keypress to be handled directly by the treeview (actions will be disabled in this case)
    /// </summary>
    public sealed class TreeViewAdvKeyboardShortcutLegacyControlHandler : IKeyboardShortcutLegacyControlHandler
    {
        public bool IsHandledDirectly(Control control, Keys keys)
        {
            G2Debug.Assert(control is TreeViewAdv);
            // The cast throws InvalidCastException for any control that isn't a TreeViewAdv.
            TreeViewAdv treeView = (TreeViewAdv)control;

            if (KeysUtil.IsArrow(keys) || KeysUtil.IsPage(keys)
                || keys == Keys.Home || keys == Keys.End)
            {
                return true;
            }

            // Checked after the navigation keys, so for example Ctrl plus a letter reaches the
            // actions even with incremental search on.
            if (KeysUtil.IsAltModified(keys) || KeysUtil.IsCtrlModified(keys))
            {
                return false;
            }

            if (KeysUtil.IsDigit(keys) && treeView.EnableIncrementalSearching)
            {
                return true;
            }

            if (KeysUtil.IsLetter(keys) && treeView.EnableIncrementalSearching)
            {
                return true;
            }

            switch (keys)
            {
            case Keys.Add | Keys.Shift:
            case Keys.Oemplus | Keys.Shift:
            case Keys.Add:
            case Keys.Oemplus:
            case Keys.Subtract:
            case Keys.OemMinus:
            case Keys.Multiply:
                {
                    return true;
                }
            }

            if (KeysUtil.IsNewLine(keys))
            {
                return true;
            }

            return false;
        }
    }
}
