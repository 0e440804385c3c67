/*
 * Returns true for keys the TextBox processes itself: caret movement, delete, escape, clipboard,
 * select-all, undo, plain characters, and Return, Tab or paging keys when its settings accept
 * them. All other Ctrl or Alt combinations return false.
 */
using System.Windows.Forms;
using CrashReport.CrashService;

namespace RENNOTIX.ToolsBase.Controls
{
	internal sealed class TextBoxKeyboardShortcutLegacyControlHandler : IKeyboardShortcutLegacyControlHandler
	{
		public bool IsHandledDirectly(Control control, Keys keys)
		{
			// The control must be a TextBox; any other type throws InvalidCastException.
			var textBox = (TextBox)control;

			// Arrows, Home, End and Delete
			if (KeysUtil.IsArrow(keys) ||
				keys == Keys.Home ||
				keys == Keys.End ||
				keys == Keys.Delete ||
				keys == Keys.Escape ||
				keys == (Keys.A | Keys.Control) ||
				keys == (Keys.V | Keys.Control) ||
				keys == (Keys.C | Keys.Control) ||
				keys == (Keys.X | Keys.Control))
			{
				return true;
			}

			if (keys == (Keys.Z | Keys.Control))
			{
				return true;
			}

			if (textBox.AcceptsReturn && KeysUtil.IsNewLine(keys))
			{
				return true;
			}

			if (textBox.AcceptsTab && keys == Keys.Tab)
			{
				return true;
			}

			if (textBox.Multiline && KeysUtil.IsPage(keys))
			{
				return true;
			}

			// This runs after the Ctrl+A/C/V/X/Z checks, so those combinations still return true
			// while every other Ctrl or Alt combination is rejected before the character test.
			if (KeysUtil.IsAltModified(keys) || KeysUtil.IsCtrlModified(keys))
			{
				return false;
			}

			// Checks if the pushed key is a letter, symbol, or digit.
			if (KeysUtil.IsDigit(keys) || KeysUtil.IsLetter(keys) || KeysUtil.IsSymbol(keys))
			{
				return true;
			}

			return false;
		}
	}
}
