using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Typed clipboard access of the property grid over RENNOTIX.Tools.G2Utility.ClipboardUtil: an
	/// object is kept on the clipboard under the full name of its type, beside an optional text
	/// form. Failures are told to the user (owned by owner) and read as "nothing there".
	/// </summary>
	public static class ClipboardUtil
	{
		public static bool SafeSetData(IWin32Window owner, object data, string text, bool copy)
		{
			var dataObject = new DataObject();
			dataObject.SetData(data.GetType().FullName, data);
			if (text != null)
			{
				dataObject.SetData(DataFormats.Text, text);
			}
			return RENNOTIX.Tools.G2Utility.ClipboardUtil.SafeSetDataObject(owner, dataObject, copy);
		}

		public static T SafeGetData<T>(IWin32Window owner) where T : class
		{
			return RENNOTIX.Tools.G2Utility.ClipboardUtil.SafeGetData(owner, typeof(T).FullName) as T;
		}

		public static bool SafeGetData<T>(IWin32Window owner, out T data) where T : class
		{
			data = SafeGetData<T>(owner);
			return data != null;
		}

		public static string SafeGetText(IWin32Window owner, string defaultValue)
		{
			return RENNOTIX.Tools.G2Utility.ClipboardUtil.SafeGetData(owner, DataFormats.Text) as string ?? defaultValue;
		}

		public static bool SafeContainsText(IWin32Window owner)
		{
			return SafeGetText(owner, null) != null;
		}
	}
}
