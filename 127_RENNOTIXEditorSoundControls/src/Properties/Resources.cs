using System.Drawing;

namespace RENNOTIX.Editor.SoundControls
{
    /// <summary>
    /// The images of the part, embedded from Resources/*.png (a blank placeholder for the missing
    /// fader art).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap fader
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("RENNOTIX.Editor.SoundControls.Properties.fader.png"))
                    return new Bitmap(new Bitmap(stream));
            }
        }
    }
}
