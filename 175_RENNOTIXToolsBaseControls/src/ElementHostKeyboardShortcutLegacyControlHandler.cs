/*
 * Decides which keys an element host takes for itself. Navigation and editing keys, Escape, Enter,
 * Tab, page keys and unmodified digits, letters and symbols give true, while other Alt or Ctrl
 * chords and all remaining keys give false.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	internal sealed class ElementHostKeyboardShortcutLegacyControlHandler : IKeyboardShortcutLegacyControlHandler
	{
		#region Public Methods

		public bool IsHandledDirectly(Control control, Keys keys)
		{
            // Handle arrows even though they are already handled.

            if (KeysUtil.IsArrow(keys) ||
                keys == Keys.Home ||
                keys == Keys.End ||
                keys == Keys.Delete ||
                keys == Keys.Escape ||
                keys == (Keys.Control | Keys.A) ||
                keys == (Keys.Control | Keys.V) ||
                keys == (Keys.Control | Keys.C) ||
                keys == (Keys.Control | Keys.X))
            {
                return true;
            }

            // Handle enter and tab even though they are already handled.

            if (KeysUtil.IsNewLine(keys))
            {
                return true;
            }

            if (keys == Keys.Tab)
            {
                return true;
            }

            if (KeysUtil.IsPage(keys))
            {
                return true;
            }

			// Alt or ctrl modified.

			if (KeysUtil.IsAltModified(keys) ||
				KeysUtil.IsCtrlModified(keys))
			{
				return false;
			}

			// Ordinary.

			if (KeysUtil.IsDigit(keys) ||
				KeysUtil.IsLetter(keys) ||
				KeysUtil.IsSymbol(keys))
			{
				return true;
			}

			return false;
		}

		#endregion
	}
}
