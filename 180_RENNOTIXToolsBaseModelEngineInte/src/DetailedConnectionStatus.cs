using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
    /// <summary>Description of the status of a process connection to the engine.</summary>
    public sealed class DetailedConnectionStatus
    {
        /// <summary>
        /// The status for a connected engine.
        /// </summary>
        public static readonly DetailedConnectionStatus connectedState = new DetailedConnectionStatus(
            EngineConnectionState.Connected,
            string.Empty
            );
        /// <summary>
        /// The status for a disconnected engine.
        /// </summary>
        public static readonly DetailedConnectionStatus disconnectedState = new DetailedConnectionStatus(
            EngineConnectionState.Disconnected,
            string.Empty
            );
        /// <summary>Get a detailed connection status for the "connecting" state.</summary>
        /// <param name="detail">short message about what's happening with the connection</param>
        /// <returns>a restricted status object</returns>
        public static DetailedConnectionStatus GetConnectingState(string detail)
        {
            return new DetailedConnectionStatus(
                EngineConnectionState.Connecting,
                detail
                );
        }
        /// <summary>Get a detailed connection status for the "disconncting" state.</summary>
        /// <param name="detail">short message about what's happening with the connection</param>
        /// <returns>a restricted status object</returns>
        public static DetailedConnectionStatus GetDisconnectingState(string detail)
        {
            return new DetailedConnectionStatus(
                EngineConnectionState.Disconnecting,
                detail
                );
        }

        /// <summary>
        /// Fields are readonly and the constructor is private, so only the two shared instances and
        /// the two factory methods create statuses. Connected and Disconnected always carry an
        /// empty detail.
        /// </summary>
        private readonly EngineConnectionState state;
        private readonly string detail;

        /// <summary>ctor</summary>
        /// <param name="state"></param>
        private DetailedConnectionStatus(
            EngineConnectionState state,
            string detail
            )
        {
            this.state = state;
            this.detail = detail;
        }

        /// <summary>
        /// The connection state.
        /// </summary>
        public EngineConnectionState State
        {
            get { return this.state; }
        }
        /// <summary>
        /// Additional information about the connection state.
        /// </summary>
        public string Detail
        {
            get { return this.detail; }
        }
        /// <see cref="Object.Equals(object)"/>
        public bool Equals(DetailedConnectionStatus other)
        {
            // Detail is compared by string value, so two connecting statuses with the same text
            // are equal even when built separately. A null detail only equals another null detail.
            return other != null &&
                this.state == other.state &&
                this.detail == other.detail;
        }
        /// <see cref="Object.Equals(object)"/>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as DetailedConnectionStatus);
        }
        /// <see cref="Object.GetHashCode()"/>
        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal statuses always get equal
            // hash codes.
            var hasher = new Hasher();
            hasher.Append(this.state);
            hasher.Append(this.detail);
            return hasher.Value;
        }
        /// <see cref="Object.ToString()"/>
        public override string ToString()
        {
            // The separator is always written, so the shared connected state prints as "Connected:
            // " with nothing after the colon.
            return string.Format("{0}: {1}", state, detail);
        }
    }
}
