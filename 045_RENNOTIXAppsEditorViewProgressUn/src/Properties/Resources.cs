using System.Drawing;

namespace RENNOTIX.Apps.Editor.View.ProgressUnlock.Properties
{
	/// <summary>
	/// The tool-strip images of the part, embedded from Resources/*.png (blank placeholders for
	/// the missing art).
	/// </summary>
	internal static class Resources
	{
		internal static Bitmap Switch { get { return Load("Switch"); } }

		internal static Bitmap Lock { get { return Load("Lock"); } }

		private static Bitmap Load(string name)
		{
			using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("RENNOTIX.Apps.Editor.View.ProgressUnlock.Properties." + name + ".png"))
				return new Bitmap(new Bitmap(stream));
		}
	}
}
