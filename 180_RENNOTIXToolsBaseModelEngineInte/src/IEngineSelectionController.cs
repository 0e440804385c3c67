namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	/// <summary>
	/// Full selection controller of one engine; the serialisable part is IEngineSelectionControllerList.
	/// </summary>
	public interface IEngineSelectionController : IEngineSelectionControllerList
	{
	}
}
