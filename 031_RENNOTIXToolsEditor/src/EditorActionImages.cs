/*
 * Supplies one 16 by 16 image per editor menu or toolbar action, each through its own static
 * property.
 */
using System.Drawing;

namespace RENNOTIX.Tools.Editor
{
    /// <summary>
    /// The images of the editor's menu and toolbar actions. The art is missing, so each is a
    /// blank 16x16 placeholder.
    /// </summary>
    internal static class EditorActionImages
    {
        /// <summary>
        /// Every getter in this class builds a new Bitmap on each read, so nothing is cached or
        /// shared: two reads of Camera give two distinct objects, and each caller owns the one it
        /// receives, including disposing it.
        /// </summary>
        public static Bitmap Camera { get { return new Bitmap(16, 16); } }

        /// <summary>
        /// new Bitmap(16, 16) uses the 32 bits per pixel ARGB format with every pixel starting
        /// fully transparent, so these icons show as empty space rather than a solid square.
        /// </summary>
        public static Bitmap Cancel { get { return new Bitmap(16, 16); } }

        public static Bitmap Connect { get { return new Bitmap(16, 16); } }

        public static Bitmap Copy { get { return new Bitmap(16, 16); } }

        public static Bitmap Crossing { get { return new Bitmap(16, 16); } }

        public static Bitmap Cut { get { return new Bitmap(16, 16); } }

        public static Bitmap Delete { get { return new Bitmap(16, 16); } }

        public static Bitmap Engine { get { return new Bitmap(16, 16); } }

        public static Bitmap Eye { get { return new Bitmap(16, 16); } }

        public static Bitmap Lock { get { return new Bitmap(16, 16); } }

        public static Bitmap Log { get { return new Bitmap(16, 16); } }

        public static Bitmap New { get { return new Bitmap(16, 16); } }

        public static Bitmap Open { get { return new Bitmap(16, 16); } }

        public static Bitmap Paste { get { return new Bitmap(16, 16); } }

        public static Bitmap Redo { get { return new Bitmap(16, 16); } }

        public static Bitmap Reset { get { return new Bitmap(16, 16); } }

        public static Bitmap Ruler { get { return new Bitmap(16, 16); } }

        public static Bitmap Save { get { return new Bitmap(16, 16); } }

        public static Bitmap SaveAsScene { get { return new Bitmap(16, 16); } }

        public static Bitmap SaveAsTemplate { get { return new Bitmap(16, 16); } }

        public static Bitmap Snap { get { return new Bitmap(16, 16); } }

        public static Bitmap SnapSettings { get { return new Bitmap(16, 16); } }

        public static Bitmap ToolAlign { get { return new Bitmap(16, 16); } }

        public static Bitmap ToolManipulate { get { return new Bitmap(16, 16); } }

        public static Bitmap ToolMove { get { return new Bitmap(16, 16); } }

        public static Bitmap ToolPhysics { get { return new Bitmap(16, 16); } }

        public static Bitmap ToolRotate { get { return new Bitmap(16, 16); } }

        public static Bitmap ToolSelect { get { return new Bitmap(16, 16); } }

        /// <summary>
        /// Undo and Redo images are identical in size and content, so only the property that was
        /// read tells which action an image belongs to.
        /// </summary>
        public static Bitmap Undo { get { return new Bitmap(16, 16); } }

        public static Bitmap Zoom { get { return new Bitmap(16, 16); } }

        public static Bitmap ZoomAll { get { return new Bitmap(16, 16); } }

    }
}
