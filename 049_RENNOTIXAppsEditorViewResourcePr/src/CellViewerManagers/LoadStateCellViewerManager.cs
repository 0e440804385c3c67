/*
 * Gives each LoadState value a display label and an icon for a grid cell, and passes the view's
 * null string to the base class. The constructor fills the inherited names and images maps, keyed
 * by enum value, once per instance.
 */
using Xceed.Grid;
using Xceed.Grid.Viewers;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Apps.Editor.XceedGrid;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler.CellViewerManagers
{
    /// <summary>
    ///   Text and image manager for displaying a cell containg a <see
    ///   cref="LoadState"/> value
    /// </summary>
    internal sealed class LoadStateCellViewerManager : EnumCellViewerManager<LoadState>
    {
        /// <summary>
        ///   Initializes a new instance of the <see
        ///   cref="LoadStateCellViewerManager"/> class.
        /// </summary>
        public LoadStateCellViewerManager()
            : base(RuntimeResourceView.NULL_STRING)
        {
            // One label per state; the five states listed here are the only keys this constructor
            // adds to names.
            names[LoadState.NotLoaded] = "Not loaded";
            names[LoadState.Loading]    = "Loading...";
            names[LoadState.Updating]   = "Updating...";
            names[LoadState.Failed]     = "Failed";
            names[LoadState.Loaded]     = "Loaded";

            // Each bitmap goes through MakeTransparent with magenta as the key colour, except
            // Loaded, whose LoadState_Loaded2 resource is stored as it is.
            images[LoadState.NotLoaded] = MakeTransparent(Properties.Resources.LoadState_NotLoaded, System.Drawing.Color.Magenta);
            images[LoadState.Loading]    = MakeTransparent(Properties.Resources.LoadState_Loading,    System.Drawing.Color.Magenta);
            images[LoadState.Updating]   = MakeTransparent(Properties.Resources.LoadState_Updating,   System.Drawing.Color.Magenta);
            images[LoadState.Loaded]     = Properties.Resources.LoadState_Loaded2;
            images[LoadState.Failed]     = MakeTransparent(Properties.Resources.LoadState_Failed,     System.Drawing.Color.Magenta);

            // The icon is placed to the left of the label text.
            ImageArea = ImageArea.Left;
        }
    }
}
