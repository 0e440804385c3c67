/*
 * Gives the part's menu and node images as bitmaps loaded from manifest resources named after each
 * property. Each property read loads and returns a new Bitmap.
 */
using System.Drawing;

namespace RENNOTIX.Editor.Addons.SituationView.Properties
{
    /// <summary>
    /// The menu and graph-node images of the part, embedded from Resources/*.png (blank
    /// placeholders for the missing art).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap zoom { get { return Load("zoom"); } }

        internal static Bitmap showgraphviewharvestedsituations { get { return Load("showgraphviewharvestedsituations"); } }

        internal static Bitmap showgraphviewharvestrefs { get { return Load("showgraphviewharvestrefs"); } }

        internal static Bitmap showgraphviewactorrefs { get { return Load("showgraphviewactorrefs"); } }

        internal static Bitmap showgraphviewtriggeredrefs { get { return Load("showgraphviewtriggeredrefs"); } }

        private static Bitmap Load(string name)
        {
            // For example, "zoom" is read from
            // "RENNOTIX.Editor.Addons.SituationView.Properties.zoom.png". The stream-based bitmap
            // is copied into a new Bitmap, so the returned image does not depend on the stream
            // that the using block closes.
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("RENNOTIX.Editor.Addons.SituationView.Properties." + name + ".png"))
                return new Bitmap(new Bitmap(stream));
        }
    }
}
