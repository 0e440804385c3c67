using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Provides a managed "handle" that sets the wait cursor and restores the previous one
	/// when disposed at the end of the scope.
	///
	/// Can either set or clear the wait cursor.
	///
	/// Example usage:
	///   // Set the wait cursor
	///   using (WaitCursor.Show())
	///   {
	///       ... time-consuming work ...
	///   } // <- On exit, restore the prevous cursor.
	///
	///   // Clear the wait cursor
	///   using (WaitCursor.Hide())
	///   {
	///       ... quick work ...
	///   } // <- On exit, restore the previous cursor.
	/// </summary>
	public sealed class WaitCursor : DisposableUtil.StrictDisposable
	{
		private readonly bool prevShowWaitCursor;
		private readonly Control parent;

		public static WaitCursor Show(Control parent)
		{
			return new WaitCursor(parent, true);
		}

		public static WaitCursor Show()
		{
			return Show(null);
		}

		public static WaitCursor Hide(Control parent)
		{
			return new WaitCursor(parent, false);
		}

		public static WaitCursor Hide()
		{
			return Hide(null);
		}

		#region Disposable Protocol

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The target is chosen by the same null test as in the constructor, so the value
				// is restored to the same place it was read from.
				if (parent != null)
				{
					parent.UseWaitCursor = prevShowWaitCursor;
				}
				else
				{
					Application.UseWaitCursor = prevShowWaitCursor;
				}
			}
		}

		#endregion

		private WaitCursor(Control parent, bool newShowWaitCursor)
		{
			this.parent = parent;
			if (parent != null)
			{
				// The previous value is read before the new one is written. It is restored on
				// dispose even when the new value is the same as the old.
				prevShowWaitCursor = parent.UseWaitCursor;
				parent.UseWaitCursor = newShowWaitCursor;
			}
			else
			{
				prevShowWaitCursor = Application.UseWaitCursor;
				Application.UseWaitCursor = newShowWaitCursor;
			}
		}
	}
}
