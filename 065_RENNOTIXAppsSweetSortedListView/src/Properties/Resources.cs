using System.Drawing;

namespace SortableListView.Properties
{
	// Bitmaps of the list view; the magnifier art is absent, so a blank placeholder stands for it.
	internal static class Resources
	{
		static Bitmap s_Magnify;

		internal static Bitmap Magnify
		{
			get
			{
				if (s_Magnify == null)
				{
					s_Magnify = new Bitmap(14, 14);
				}
				return s_Magnify;
			}
		}
	}
}
