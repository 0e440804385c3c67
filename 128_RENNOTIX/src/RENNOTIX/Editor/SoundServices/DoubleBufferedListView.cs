using System.Windows.Forms;

namespace RENNOTIX.Editor.SoundServices
{
	/// <summary>
	/// A list view that paints through a back buffer, so often refreshed lists do not flicker.
	/// </summary>
	public class DoubleBufferedListView : ListView
	{
		public DoubleBufferedListView()
		{
			DoubleBuffered = true;
		}
	}
}
