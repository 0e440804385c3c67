namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	/// <summary>
	/// Current status for a given engine controller.
	/// </summary>
	public enum EngineConnectionState
	{
		/// <summary>
		/// Values are declared in connection lifecycle order.
		/// </summary>
		Disconnected,
		Connecting,
		Connected,
		Disconnecting,
	}
}
