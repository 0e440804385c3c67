/*
 * Void callback, so any decision about accepting an incoming connection goes through its args.
 */
namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public delegate void QueryAcceptIncomingConnectionHandler(QueryAcceptIncomingConnectionEventArgs args);
}
