/*
 * Callback that receives the engine controller reporting target activity.
 */
namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public delegate void TargetActivityHandler(IEngineController source);
}
