using System.Windows.Forms;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Tools.Editor
{
  /// <summary>
  /// Routes shortcut keys to the shared action group; the result says whether the key was consumed.
  /// </summary>
  sealed class GlobalKeyboardShortcutScope : IKeyboardShortcutScope
  {
    ActionGroup actions;

    public GlobalKeyboardShortcutScope(ActionGroup actions)
    {
      this.actions = actions;
    }

    public bool HandleShortcutKey(Keys keys) => actions.HandleShortcut(keys);
  }
}
