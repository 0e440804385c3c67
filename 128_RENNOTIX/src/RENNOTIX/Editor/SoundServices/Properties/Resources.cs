/*
 * Exposes the sound services' embedded PNG images as bitmaps. Each property loads its image from
 * the assembly on every access.
 */
using System.Drawing;

namespace RENNOTIX.Editor.SoundServices.Properties
{
    /// <summary>
    /// The images of the part, embedded from Resources/*.png (blank placeholders for the missing
    /// art).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap page_white { get { return Load("page_white"); } }

        internal static Bitmap disk { get { return Load("disk"); } }

        internal static Bitmap disk_multiple { get { return Load("disk_multiple"); } }

        internal static Bitmap lock_go { get { return Load("lock_go"); } }

        internal static Bitmap speaker_small { get { return Load("speaker_small"); } }

        private static Bitmap Load(string name)
        {
            // The resource name is the namespace plus the image name and ".png". Copying the image
            // into a second Bitmap lets the stream be closed while the returned image stays
            // usable.
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("RENNOTIX.Editor.SoundServices.Properties." + name + ".png"))
                return new Bitmap(new Bitmap(stream));
        }
    }
}
