using RENNOTIX.Base.Model.Budgets;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler.CellViewerManagers
{
	/// <summary>
	/// The view whose state decides how graph node cells are drawn.
	/// </summary>
	internal interface IRuntimeResourceGraphNodeCellViewerManagerHost
	{
		bool IsShowingDiff { get; }

		Partition PartitionFilter { get; }
	}
}
