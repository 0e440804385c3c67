using System.Drawing;

namespace RENNOTIX.Editor.SceneSearchService.Properties
{
    /// <summary>
    /// The images of the part, embedded from Resources/*.png (blank placeholders for the missing art).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap FindIcon { get { return Load("FindIcon"); } }

        private static Bitmap Load(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("RENNOTIX.Editor.SceneSearchService.Properties." + name + ".png"))
                return new Bitmap(new Bitmap(stream));
        }
    }
}
