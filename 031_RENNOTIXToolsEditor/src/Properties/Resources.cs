/*
 * Exposes the editor's named images as static Bitmap properties that all call one helper, so every
 * name yields an image of the same size and content no matter which toolbar, menu or view reads
 * it. Nothing is stored in fields, so the class holds no state and needs no setup before first
 * use.
 */
using System.Drawing;

namespace RENNOTIX.Tools.Editor.Properties
{
    /// <summary>
    /// The editor's images. The art is missing, so each is a blank 16x16 placeholder.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// No getter caches its result: each read creates a new Bitmap, so two reads of the same
        /// property give two different objects and reference comparisons between them are false.
        /// The code that reads a property owns that bitmap and should dispose it, and reading one
        /// inside a paint or update loop allocates one GDI+ bitmap per read, which holds unmanaged
        /// memory until it is disposed or finalized.
        /// </summary>
        internal static Bitmap Action_HideTestFolders { get { return Blank(); } }

        internal static Bitmap Action_ShowOwnTestFolders { get { return Blank(); } }

        internal static Bitmap Action_ShowTestFolders { get { return Blank(); } }

        internal static Bitmap ClothBindPose { get { return Blank(); } }

        internal static Bitmap CopyHS { get { return Blank(); } }

        internal static Bitmap Debug9 { get { return Blank(); } }

        internal static Bitmap DeleteHS { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_AddDebuggingConnection { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_AutoConnect { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_Collapse { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_CollapseAll { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_Connect { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_Disconnect { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_EditConnection { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_EngineNotResponding { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_EngineResponding { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_ExpandAll { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_ExpandOverlay { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_FilterUnavailable { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_Help { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_Manual { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_PS3 { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_PS4 { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_WorkingEmpty { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_WorkingFull { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_Xbox360 { get { return Blank(); } }

        internal static Bitmap EngineConnectionsView_XboxOne { get { return Blank(); } }

        internal static Bitmap GameOutput { get { return Blank(); } }

        internal static Bitmap GraphView_ExternalReferenceColoring { get { return Blank(); } }

        internal static Bitmap MicroProfiler { get { return Blank(); } }

        internal static Bitmap PinSignalLogging_Clear { get { return Blank(); } }

        internal static Bitmap PinSignalLogging_ClearOnPlay { get { return Blank(); } }

        internal static Bitmap Projection { get { return Blank(); } }

        internal static Bitmap Refresh { get { return Blank(); } }

        internal static Bitmap ViewportSettings { get { return Blank(); } }

        internal static Bitmap bullet_go { get { return Blank(); } }

        internal static Bitmap bullet_go_back { get { return Blank(); } }

        internal static Bitmap bullet_history { get { return Blank(); } }

        internal static Bitmap cancel { get { return Blank(); } }

        internal static Bitmap control_play_blue { get { return Blank(); } }

        internal static Bitmap control_stop_blue { get { return Blank(); } }

        internal static Bitmap copy { get { return Blank(); } }

        internal static Bitmap g2 { get { return Blank(); } }

        internal static Bitmap legacy { get { return Blank(); } }

        internal static Bitmap rooms { get { return Blank(); } }

        internal static Bitmap televisionDelete { get { return Blank(); } }

        internal static Bitmap televisionPlus { get { return Blank(); } }

        /// <summary>
        /// new Bitmap(width, height) uses the 32 bits per pixel ARGB format with every pixel zero,
        /// so the image is fully transparent and draws as nothing; changing the size or content
        /// here changes every property at once.
        /// </summary>
        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }
    }
}
