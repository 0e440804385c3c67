using RENNOTIX.Base.Model.EngineResourceGraph;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// A grid cell showing a resource or entity was double-clicked in the named column.
	/// </summary>
	internal delegate void NodeDoubleClickedHandler(RuntimeResourceGraphNodeID nodeID, string fieldName);

	/// <summary>
	/// The resource database asked for the node to be loaded again.
	/// </summary>
	internal delegate void ResourceReloadHandler(LiveRuntimeResourceNode node);
}
