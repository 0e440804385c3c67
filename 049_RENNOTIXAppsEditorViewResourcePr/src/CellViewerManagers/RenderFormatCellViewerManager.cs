using System;
using Xceed.Grid;
using Xceed.Grid.Viewers;
using RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO;
using RENNOTIX.Apps.Editor.XceedGrid;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler.CellViewerManagers
{
    /// <summary>
    ///   Text and image manager for displaying a cell containg a <see
    ///   cref="TextureHeader.RenderFormat"/> value
    /// </summary>
    internal sealed class RenderFormatCellViewerManager : EnumCellViewerManager<string>
    {
        /// <summary>
        ///   Initializes a new instance of the <see
        ///   cref="RenderFormatCellViewerManager"/> class.
        /// </summary>
        public RenderFormatCellViewerManager()
            : base(RuntimeResourceView.NULL_STRING)
        {
            // Cell values here are the enum member names as strings, not RenderFormat values. So
            // each raw member name is mapped to its friendly display name.
            foreach (var renderFormat in (TextureHeader.RenderFormat[]) Enum.GetValues(typeof(TextureHeader.RenderFormat)))
            {
                var name = Enum.GetName(typeof(TextureHeader.RenderFormat), renderFormat);
                var friendlyName = TextureHeader.GetFriendlyName(renderFormat);
                
                names[name] = friendlyName;
            }
        }
    }
}
