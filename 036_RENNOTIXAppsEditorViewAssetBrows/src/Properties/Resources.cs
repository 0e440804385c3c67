using System.Drawing;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Properties
{
    /// <summary>
    /// The action images of the part, embedded from Resources/*.png (blank placeholders for the
    /// missing art).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Action_HideTestFolders { get { return Load("Action_HideTestFolders"); } }

        internal static Bitmap Action_ShowOwnTestFolders { get { return Load("Action_ShowOwnTestFolders"); } }

        internal static Bitmap Action_ShowTestFolders { get { return Load("Action_ShowTestFolders"); } }

        private static Bitmap Load(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("RENNOTIX.Apps.Editor.View.AssetBrowser.Properties." + name + ".png"))
                return new Bitmap(new Bitmap(stream));
        }
    }
}
