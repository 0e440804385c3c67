using System.Linq;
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
    ///   cref="RuntimeResourceOwnerID"/> value
    /// </summary>
    internal sealed class RuntimeResourceOwnerCellViewerManager : EnumCellViewerManager<RuntimeResourceOwnerID>
    {
        /// <summary>
        ///   Initializes a new instance of the <see
        ///   cref="RuntimeResourceOwnerCellViewerManager"/> class.
        /// </summary>
        public RuntimeResourceOwnerCellViewerManager()
            : base(RuntimeResourceView.NULL_STRING)
        {
            // Every owner registered with the factory gets a name and an icon. An owner that is
            // not registered gets no entry.
            foreach (var owner in Singleton<RuntimeResourceOwnerFactory>.Instance.Owners)
            {
                names[owner.ID] = owner.Name;
                images[owner.ID] = Singleton<IconMap>.Instance[owner.ID];
            }

            // The owner icon is drawn to the left of the text.
            ImageArea = ImageArea.Left;
        }
    }
}
