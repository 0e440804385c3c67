/*
 * Gives each StreamingPolicy value a fixed label and icon for a grid cell, and passes the view's
 * null string to the base class for cells without a value. The constructor fills the inherited
 * names and images maps keyed by policy, then sets where the icon is drawn.
 */
using Xceed.Grid;
using Xceed.Grid.Viewers;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Apps.Editor.View.ResourceProfiler.Properties;
using RENNOTIX.Apps.Editor.XceedGrid;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler.CellViewerManagers
{
    /// <summary>
    ///   Text and image manager for displaying a cell containg a <see
    ///   cref="StreamingPolicy"/> value
    /// </summary>
    internal sealed class StreamingPolicyCellViewerManager : EnumCellViewerManager<StreamingPolicy>
    {
        /// <summary>
        ///   Initializes a new instance of the <see
        ///   cref="StreamingPolicyCellViewerManager"/> class.
        /// </summary>
        public StreamingPolicyCellViewerManager()
            : base(RuntimeResourceView.NULL_STRING)
        {
            names[StreamingPolicy.NonStreamable]       = "Non-streamable";
            names[StreamingPolicy.Streamable]           = "Streamable";
            names[StreamingPolicy.EntityType]          = "Entity type";
            names[StreamingPolicy.MediaStreamable]     = "Media streamable";
            names[StreamingPolicy.OnDemandStreamable] = "On-demand streamable";

            // OnDemandStreamable reuses the MediaStreamable bitmap, so those two policies show the
            // same icon and differ only in their text.
            images[StreamingPolicy.NonStreamable]       = Properties.Resources.StreamingPolicy_NonStreamable;
            images[StreamingPolicy.Streamable]           = Properties.Resources.StreamingPolicy_Streamable;
            images[StreamingPolicy.EntityType]          = Properties.Resources.StreamingPolicy_EntityType;
            images[StreamingPolicy.MediaStreamable]     = Properties.Resources.StreamingPolicy_MediaStreamable;
            images[StreamingPolicy.OnDemandStreamable] = Properties.Resources.StreamingPolicy_MediaStreamable;

            // ImageArea is a flags value, so combining Right and Left asks for the icon on both
            // sides of the text.
            ImageArea = ImageArea.Right | ImageArea.Left;
        }
    }
}
