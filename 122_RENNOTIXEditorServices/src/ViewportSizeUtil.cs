/*
 * Lists viewport presets with descriptions and maps a preset to a fixed pixel size where it has
 * one. TryGetFixedSize holds the only mapping; GetFixedSize and IsFixed both go through it, so a
 * new fixed preset needs only a new switch case there.
 */
using System.Drawing;
using RENNOTIX.Tools.Base;
using System.ComponentModel;

namespace RENNOTIX.Editor.Services
{
    public enum ViewportSize
    {
        [Description("Normal, resizable window")]
        User,
        [Description("Normal, resizable window, constrained to 16:9 aspect ratio")]
        User_16_9,
        [Description("PAL (720x576) output")]
        PAL,
        [Description("NTSC (720x480) output")]
        NTSC,
        [Description("VGA (640x480) output")]
        VGA,
        [Description("SVGA (800x600) output")]
        SVGA,
        [Description("SVGA (1024x768) output")]
        XGA,
        [Description("HD (1280x720)")]
        HD720P,
        [Description("Full HD (1920x1080)")]
        HD1080P,
        [Description("Cinemascope 2.35(1920x818)")]
        Cinemascope_2_35,
        [Description("4K (3840x2160)")]
        HD4K
    }

    public static class ViewportSizeUtil
    {
        /// <summary>
        /// Requires a fixed preset: for User or User_16_9 the debug assert fires, and if execution
        /// goes on, reading Value of the empty Size? throws InvalidOperationException.
        /// </summary>
        public static Size GetFixedSize(this ViewportSize size)
        {
            Size? result = size.TryGetFixedSize();
            G2Debug.Assert(result.HasValue);
            return result.Value;
        }
        /// <summary>
        /// Example: HD720P gives 1280x720, while User, User_16_9 or any out-of-range value cast to
        /// ViewportSize reaches the default case and gives null.
        /// </summary>
        public static Size? TryGetFixedSize(this ViewportSize size)
        {
            switch (size)
            {
                case ViewportSize.PAL:              return new Size(720, 576);
                case ViewportSize.NTSC:             return new Size(720, 480);
                case ViewportSize.VGA:              return new Size(640, 480);
                case ViewportSize.SVGA:             return new Size(800, 600);
                case ViewportSize.XGA:              return new Size(1024, 768);
                case ViewportSize.HD720P:           return new Size(1280, 720);
                case ViewportSize.HD1080P:          return new Size(1920, 1080);
                // 1920 / 818 is about 2.35, the aspect ratio named by the preset.
                case ViewportSize.Cinemascope_2_35: return new Size(1920, 818);
                case ViewportSize.HD4K:             return new Size(3840, 2160);
                default:                            return null;
            }
        }

        /// <summary>
        /// True for every preset from PAL to HD4K, and false for User and User_16_9, which have no
        /// switch case.
        /// </summary>
        public static bool IsFixed(this ViewportSize size)
        {
            return size.TryGetFixedSize().HasValue;
        }
    }
}
