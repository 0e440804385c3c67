/*
 * Callback signature that receives the details of a failed incoming connection.
 */
namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public delegate void IncomingConnectionFailedHandler(IncomingConnectionFailedEventArgs args);
}
