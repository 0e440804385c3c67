using System.Collections.Generic;
using Xceed.Grid;
using Xceed.Grid.Viewers;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Apps.Editor.XceedGrid;
using RENNOTIX.ToolsBase.BudgetIcons;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler.CellViewerManagers
{
    /// <summary>
    ///   Text and image manager for displaying a cell containg a <see
    ///   cref="TargetPlatformID"/> value
    /// </summary>
    internal sealed class TargetPlatformCellViewerManager : EnumCellViewerManager<TargetPlatformID>
    {
        /// <summary>
        ///   Initializes a new instance of the <see
        ///   cref="TargetPlatformCellViewerManager"/> class.
        /// </summary>
        /// <param name="targetPlatforms">
        ///   Set of target platforms.
        /// </param>
        public TargetPlatformCellViewerManager(IEnumerable<TargetPlatform> targetPlatforms)
            : base(RuntimeResourceView.NULL_STRING)
        {
            // Only the platforms passed in get names and icons. A later duplicate ID overwrites an
            // earlier one.
            foreach (var platform in targetPlatforms)
            {
                names[platform.ID]  =   platform.Name;
                images[platform.ID] = Singleton<IconMap>.Instance[platform.ID];
            }

            ImageArea = ImageArea.Left;
        }
    }
}
