using System.Drawing;

namespace RENNOTIX.Apps.Editor.View.EnumEditor.Properties
{
    /// <summary>
    /// The tool-strip images of the part, embedded from Resources/*.png (blank placeholders for
    /// the missing art).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap New { get { return Load("New"); } }

        internal static Bitmap Open { get { return Load("Open"); } }

        internal static Bitmap Save { get { return Load("Save"); } }

        internal static Bitmap SaveAs { get { return Load("SaveAs"); } }

        private static Bitmap Load(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("RENNOTIX.Apps.Editor.View.EnumEditor.Properties." + name + ".png"))
                return new Bitmap(new Bitmap(stream));
        }
    }
}
