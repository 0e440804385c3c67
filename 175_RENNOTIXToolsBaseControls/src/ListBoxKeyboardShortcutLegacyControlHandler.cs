/*
 * Decides which keys a ListBox handles itself rather than passing them on to shortcuts: arrow,
 * page, Home and End keys, plus digits and letters typed without Alt or Ctrl.
 */
using System.Windows.Forms;
using RENNOTIX.Tools.Base;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	internal sealed class ListBoxKeyboardShortcutLegacyControlHandler : IKeyboardShortcutLegacyControlHandler
	{
		public bool IsHandledDirectly(Control control, Keys keys)
		{
			G2Debug.Assert(control is ListBox, "G2Debug.Assert(control is ListBox);");

			if (KeysUtil.IsArrow(keys) || KeysUtil.IsPage(keys) || keys == Keys.Home || keys == Keys.End)
				return true;

			if (KeysUtil.IsAltModified(keys) || KeysUtil.IsCtrlModified(keys))
				return false;

			if (KeysUtil.IsDigit(keys) || KeysUtil.IsLetter(keys))
				return true;

			return false;
		}
	}
}
