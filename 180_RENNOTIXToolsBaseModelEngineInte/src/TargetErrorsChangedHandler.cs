/*
 * Callback that receives the engine controller whose target errors have changed.
 */
namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public delegate void TargetErrorsChangedHandler(IEngineController source);
}
