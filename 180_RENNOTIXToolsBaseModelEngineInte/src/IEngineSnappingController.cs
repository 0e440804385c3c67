namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	/// <summary>
	/// Full snapping controller of one engine.
	/// </summary>
	public interface IEngineSnappingController : IEngineSnappingControllerList
	{
	}

	/// <summary>
	/// Snapping settings sent to the engines.
	/// </summary>
	public interface IEngineSnappingControllerList
	{
	}
}
