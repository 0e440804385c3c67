/*
 * Each image property reads its PNG from the assembly's embedded resources on every access, so
 * every call yields a new Bitmap.
 */
using System.Drawing;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid.Properties
{
    /// <summary>
    /// The tool-strip images of the part, embedded from Resources/*.png (blank placeholders for
    /// the missing art).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap PasteHS { get { return Load("PasteHS"); } }

        internal static Bitmap CopyHS { get { return Load("CopyHS"); } }

        internal static Bitmap ActionRequired_03 { get { return Load("ActionRequired_03"); } }

        internal static Bitmap PasteProps { get { return Load("PasteProps"); } }

        internal static Bitmap CopyProps { get { return Load("CopyProps"); } }

        internal static Bitmap arrow_045 { get { return Load("arrow_045"); } }

        private static Bitmap Load(string name)
        {
            // Copying into a second Bitmap lets the result outlive the stream, which the using
            // block closes; a Bitmap made straight from a stream needs it kept open.
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("RENNOTIX.ToolsBase.View.EntityPropertyGrid.Properties." + name + ".png"))
                return new Bitmap(new Bitmap(stream));
        }
    }
}
