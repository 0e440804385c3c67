using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Clipboard access that survives the clipboard being held by another process: the Safe
	/// calls tell the user (owned by owner) and report failure, the SafeQuiet calls just fail.
	/// </summary>
	public static class ClipboardUtil
	{
		/// <summary>
		/// Puts data on the clipboard (kept after exit when copy is true); false when the
		/// clipboard could not be opened.
		/// </summary>
		public static bool SafeSetDataObject(IWin32Window owner, object data, bool copy)
		{
			try
			{
				Clipboard.SetDataObject(data, copy);
				return true;
			}
			catch (ExternalException ex)
			{
				MessageBox.Show(owner, "The clipboard could not be written: " + ex.Message, "Clipboard", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
		}

		/// <summary>
		/// Puts a typed entry on the clipboard, under the full name of its type, together with its
		/// text form if one is given; false when the clipboard could not be opened.
		/// </summary>
		public static bool SafeSetData(IWin32Window owner, object data, string text, bool copy = true)
		{
			DataObject dataObject = new DataObject();
			dataObject.SetData(data.GetType().FullName, data);
			if (text != null)
			{
				dataObject.SetData(DataFormats.Text, text);
			}
			return SafeSetDataObject(owner, dataObject, copy);
		}

		/// <summary>
		/// The typed entry of the clipboard, or null when it holds none of that type.
		/// </summary>
		public static T SafeGetData<T>(IWin32Window owner) where T : class
		{
			return SafeGetData(owner, typeof(T).FullName) as T;
		}

		public static bool SafeGetData<T>(IWin32Window owner, out T data) where T : class
		{
			data = SafeGetData<T>(owner);
			return data != null;
		}

		public static string SafeGetText(IWin32Window owner, string defaultValue)
		{
			return SafeGetData(owner, DataFormats.Text) as string ?? defaultValue;
		}

		public static bool SafeContainsText(IWin32Window owner)
		{
			return SafeGetText(owner, null) != null;
		}

		/// <summary>
		/// The clipboard's data in the given format, or null when it holds none or could not be read.
		/// </summary>
		public static object SafeGetData(IWin32Window owner, string format)
		{
			try
			{
				return Clipboard.GetData(format);
			}
			catch (ExternalException ex)
			{
				MessageBox.Show(owner, "The clipboard could not be read: " + ex.Message, "Clipboard", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
		}

		/// <summary>
		/// Empties the clipboard; false when it could not be opened.
		/// </summary>
		public static bool SafeClear(IWin32Window owner)
		{
			try
			{
				Clipboard.Clear();
				return true;
			}
			catch (ExternalException ex)
			{
				MessageBox.Show(owner, "The clipboard could not be cleared: " + ex.Message, "Clipboard", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
		}

		/// <summary>
		/// Puts text on the clipboard; false when the clipboard could not be opened.
		/// </summary>
		public static bool SafeSetText(this IWin32Window owner, string text)
		{
			return SafeSetDataObject(owner, text, true);
		}

		/// <summary>
		/// Whether the clipboard holds text; false when it could not be read.
		/// </summary>
		public static bool SafeQuietContainsText(IWin32Window owner)
		{
			try
			{
				return Clipboard.ContainsText();
			}
			catch (ExternalException)
			{
				return false;
			}
		}

		/// <summary>
		/// The clipboard's text, or defaultValue when it holds none or could not be read.
		/// </summary>
		public static string SafeQuietGetText(IWin32Window owner, string defaultValue)
		{
			try
			{
				return Clipboard.ContainsText() ? Clipboard.GetText() : defaultValue;
			}
			catch (ExternalException)
			{
				return defaultValue;
			}
		}
	}
}
