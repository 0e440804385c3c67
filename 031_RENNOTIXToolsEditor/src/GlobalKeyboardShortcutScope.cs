/*
 * Gives editor-wide keyboard handling by passing key-down shortcuts to an ActionGroup. Key-up is
 * never handled, and SupportedEvents reports key-down only.
 */
using System.Windows.Forms;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Tools.Editor
{
  sealed class GlobalKeyboardShortcutScope : IKeyboardShortcutScope
  {
    ActionGroup actions;

    public GlobalKeyboardShortcutScope(ActionGroup actions)
    {
      this.actions = actions;
    }

    public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
    {
        // repeatCount and wasKeyDown are ignored, so every key-down call is passed on unchanged.
        return HandleShortcutKey(keys);
    }

    public bool HandleShortcutKeyUp(Keys keys)
    {
        return false;
    }

    public KeyboardShortcutScopeEventType SupportedEvents
    {
        get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
    }

    public bool HandleShortcutKey(Keys keys) => actions.HandleShortcut(keys);
  }
}
