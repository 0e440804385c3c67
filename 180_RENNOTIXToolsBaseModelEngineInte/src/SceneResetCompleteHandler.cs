/*
 * Callback that receives the engine controller whose scene reset has completed.
 */
namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public delegate void SceneResetCompleteHandler(IEngineController engine);
}
