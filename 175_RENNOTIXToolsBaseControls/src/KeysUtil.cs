using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Classifies key codes (with modifiers) for the keyboard shortcut handlers.
	/// </summary>
	public static class KeysUtil
	{
		public static bool IsArrow(Keys keys)
		{
			Keys code = keys & Keys.KeyCode;
			return code == Keys.Left || code == Keys.Right || code == Keys.Up || code == Keys.Down;
		}

		public static bool IsPage(Keys keys)
		{
			Keys code = keys & Keys.KeyCode;
			return code == Keys.PageUp || code == Keys.PageDown;
		}

		/// <summary>
		/// A digit key of the main keyboard or the number pad, without Ctrl or Alt.
		/// </summary>
		public static bool IsDigit(Keys keys)
		{
			Keys code = keys & Keys.KeyCode;
			return !IsCtrlModified(keys) && !IsAltModified(keys) &&
				((code >= Keys.D0 && code <= Keys.D9) || (code >= Keys.NumPad0 && code <= Keys.NumPad9));
		}

		/// <summary>
		/// A letter key, without Ctrl or Alt.
		/// </summary>
		public static bool IsLetter(Keys keys)
		{
			Keys code = keys & Keys.KeyCode;
			return !IsCtrlModified(keys) && !IsAltModified(keys) && code >= Keys.A && code <= Keys.Z;
		}

		/// <summary>
		/// A key that types a punctuation or arithmetic sign, without Ctrl or Alt.
		/// </summary>
		public static bool IsSymbol(Keys keys)
		{
			Keys code = keys & Keys.KeyCode;
			if (IsCtrlModified(keys) || IsAltModified(keys))
				return false;
			switch (code)
			{
				case Keys.Space:
				case Keys.Multiply:
				case Keys.Add:
				case Keys.Subtract:
				case Keys.Decimal:
				case Keys.Divide:
				case Keys.Oem1:
				case Keys.Oemplus:
				case Keys.Oemcomma:
				case Keys.OemMinus:
				case Keys.OemPeriod:
				case Keys.Oem2:
				case Keys.Oem3:
				case Keys.Oem4:
				case Keys.Oem5:
				case Keys.Oem6:
				case Keys.Oem7:
				case Keys.Oem8:
				case Keys.Oem102:
					return true;
				default:
					return false;
			}
		}

		public static bool IsNewLine(Keys keys)
		{
			return (keys & Keys.KeyCode) == Keys.Enter;
		}

		public static bool IsCtrlModified(Keys keys)
		{
			return (keys & Keys.Control) != 0;
		}

		public static bool IsAltModified(Keys keys)
		{
			return (keys & Keys.Alt) != 0;
		}
	}
}
