namespace RENNOTIX.ToolsBase.Model.Engine
{
    /// <summary>
    /// Describes the connection status on the engine (editor) side.
    /// </summary>
    public enum EngineConnectionStatus
    {
        /// <summary>
        /// Editor-side state only; it says nothing about the target console's own connection.
        /// </summary>
        NotConnected,
        Connected,
    }
}
