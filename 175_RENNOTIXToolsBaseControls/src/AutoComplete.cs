/*
 * Turns on the Windows shell's auto-completion (SHAutoComplete) for the edit control of a WinForms
 * TextBox or ComboBox through two extension methods. A TextBox passes its own handle. A ComboBox
 * first asks for its edit child with CBEM_GETEDITCONTROL and, when that returns zero, looks up its
 * first child window of class Edit. Both paths end in the private handle overload, which calls
 * SHAutoComplete and asserts a zero (S_OK) result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	public static class AutoComplete
	{
		/// <summary>
		/// The bits are passed unchanged to SHAutoComplete and can be combined; UrlAll is
		/// UrlHistory | UrlMRU (0x2 | 0x4 = 0x6), and the Force bits override the user's shell
		/// setting for suggest and append.
		/// </summary>
		[Flags]
		public enum AutoCompleteFlags : uint
		{
			Default = 0,
			
			FileSystem = 0x00000001,
			UrlAll     = 0x00000006,
			UrlHistory = 0x00000002,
			UrlMRU     = 0x00000004,
			UseTab     = 0x00000008,
			
			FileSys_Only = 0x00000010,
			FileSys_Dirs = 0x00000020,
			
			AutoSuggest_Force_On  = 0x10000000,
			AutoSuggest_Force_Off = 0x20000000,
			AutoAppend_Force_On   = 0x40000000,
			AutoAppend_Force_Off  = 0x80000000,
		}
		
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, WindowsMessage Msg, IntPtr wParam, IntPtr lParam);
		
		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
		
		[System.Runtime.InteropServices.DllImport("shlwapi.dll")]
		private static extern int SHAutoComplete(IntPtr hwndEdit, AutoCompleteFlags dwFlags);
        
		public static void SetShellAutoCompletion(this TextBox source, AutoCompleteFlags mode)
		{
			SetShellAutoCompletion(source.Handle, mode);
		}
		
		[SuppressMessage("Microsoft.Design", "CA1804:RemoveUnusedLocals", MessageId="textBoxHandle")]
		public static void SetShellAutoCompletion(this ComboBox source, AutoCompleteFlags mode)
		{
			IntPtr textBoxHandle = SendMessage(source.Handle, WindowsMessage.CBEM_GETEDITCONTROL, IntPtr.Zero, IntPtr.Zero);
			if (textBoxHandle == IntPtr.Zero)
				textBoxHandle = FindWindowEx(source.Handle, IntPtr.Zero, "Edit", null);
			G2Debug.Assert(textBoxHandle != IntPtr.Zero);
			SetShellAutoCompletion(textBoxHandle, mode);
		}
        
        [SuppressMessage("Microsoft.Design", "CA1804:RemoveUnusedLocals", MessageId="result")]
        private static void SetShellAutoCompletion(IntPtr handle, AutoCompleteFlags mode)
        {
            G2Debug.Assert(SHAutoComplete(handle, mode) == 0);
        }
    }
}
