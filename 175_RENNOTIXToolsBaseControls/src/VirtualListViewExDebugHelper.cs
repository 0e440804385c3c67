/*
 * Logs list-view item state changes for debugging. It takes a window message and, when it is a
 * reflected notification whose header code is the owner-data range change or the single item
 * change, reads the matching notification struct from the message's LParam. It then traces the
 * affected index or range and whether the new state has the selected and focused bits. Callers
 * must pass messages in themselves; it changes nothing and ignores every other message.
 */
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// A helper class to debug <see cref="VirtualListViewEx"/>.
	/// </summary>
	public static class VirtualListViewExDebugHelper
	{
		/// <summary>Reflected WM_NOTIFY message.</summary>
		private const int ReflectedNotify = 0x204E;

		/// <summary>LVN_ODSTATECHANGED notification code.</summary>
		private const int OdStateChanged = -115;

		/// <summary>LVN_ITEMCHANGED notification code.</summary>
		private const int ItemChanged = -101;

		/// <summary>
		/// Checks for selected and/or focused state change and prints the info.
		/// </summary>
		public static void CheckForStateChange(System.Windows.Forms.Message m)
		{
			if (m.Msg == ReflectedNotify)
			{
				var nmhdr = NativeMethods.GetLParam<NativeMethods.NMHDR>(m);
				// The header is read first because only its code tells which notification struct
				// LParam points to.
				if (nmhdr.code == OdStateChanged)
				{
					var nmlvodstatechange = NativeMethods.GetLParam<NativeMethods.NMLVODSTATECHANGE>(m);
					// iFrom and iTo bound the range of rows that changed; each flag test is true
					// when that bit is set in uNewState.
					TraceSink.TraceInfo(typeof(VirtualListViewExDebugHelper).Name,
					                    "ODSTATECHANGED: [{0}, {1}]: selected = {2}, focused = {3}",
					                    nmlvodstatechange.iFrom,
					                    nmlvodstatechange.iTo,
					                    (nmlvodstatechange.uNewState & NativeMethods.ListItemStateFlags.LVIS_SELECTED) !=
					                    0,
					                    (nmlvodstatechange.uNewState & NativeMethods.ListItemStateFlags.LVIS_FOCUSED) !=
					                    0);
				}
				else if (nmhdr.code == ItemChanged)
				{
					var nmlistview = NativeMethods.GetLParam<NativeMethods.NMLISTVIEW>(m);
					TraceSink.TraceInfo(typeof(VirtualListViewExDebugHelper).Name,
					                    "ITEMCHANGED: {0}: selected = {1}, focused = {2}",
					                    nmlistview.iItem,
					                    (nmlistview.uNewState & NativeMethods.ListItemStateFlags.LVIS_SELECTED) != 0,
					                    (nmlistview.uNewState & NativeMethods.ListItemStateFlags.LVIS_FOCUSED) != 0);
				}
			}
		}
	}
}
