using System.Drawing;

namespace RENNOTIX.ToolsBase.Controls.Properties
{
	/// <summary>
	/// The images of the part, embedded from Resources/*.png (blank placeholders for the missing
	/// art).
	/// </summary>
	internal static class Resources
	{
		internal static Bitmap SortAscending
		{
			get { return Load("SortAscending"); }
		}

		internal static Bitmap SortDescending
		{
			get { return Load("SortDescending"); }
		}

		private static Bitmap Load(string name)
		{
			using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("RENNOTIX.ToolsBase.Controls.Properties." + name + ".png"))
				return new Bitmap(new Bitmap(stream));
		}
	}
}
