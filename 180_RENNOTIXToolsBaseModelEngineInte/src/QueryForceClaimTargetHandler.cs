/*
 * Void callback, so any force-claim-target answer must travel through its args object.
 */
namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public delegate void QueryForceClaimTargetHandler(QueryForceClaimTargetEventArgs args);
}
