/*
 * Decides which keys a combo box takes for itself. Navigation and editing keys, Ctrl+Z, Ctrl+Y and
 * unmodified digits, letters and symbols give true, while other Alt or Ctrl chords and all
 * remaining keys give false.
 */
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	internal sealed class ComboBoxKeyboardShortcutLegacyControlHandler : IKeyboardShortcutLegacyControlHandler
	{
		#region Public Methods

		public bool IsHandledDirectly(Control control, Keys keys)
		{
			G2Debug.Assert(control is ComboBox, "G2Debug.Assert(control is ComboBox);");

			// Handle arrows even though they are already handled.

			if (KeysUtil.IsArrow(keys) ||
				keys == Keys.Home ||
				keys == Keys.End ||
				keys == Keys.Delete ||
				keys == (Keys.Control | Keys.A) ||
				keys == (Keys.Control | Keys.V) ||
				keys == (Keys.Control | Keys.C) ||
				keys == (Keys.Control | Keys.X))
			{
				return true;
			}

			// Handled directly by us.

			if (keys == (Keys.Control | Keys.Z) ||
				keys == (Keys.Control | Keys.Y))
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
