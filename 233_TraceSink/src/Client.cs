namespace TraceSink {
    using System.Net.Sockets;
    using System.Text;
    using RENNOTIX.Tools.Trace;

    /// <summary>
    /// Represents a remote client connected to the server
    /// </summary>
    public sealed class Client {
        /// <summary>
        /// The client socket
        /// </summary>
        private readonly Socket socket;

        /// <summary>
        /// Initializes a new instance of the <see cref="Client"/> class.
        /// </summary>
        /// <param name="socket">The socket.</param>
        public Client(Socket socket) {
            this.socket = socket;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        ///   <see langword="true"/> if this instance is connected; otherwise, <see langword="false"/>.
        /// </value>
        public bool IsConnected {
            get {
                // This reflects the socket state as of the last I/O operation, not a live check of
                // the peer.
                return socket.Connected;
            }
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        internal void LogMessage(TraceMessage message) {
            SendString(message.SerializeToString());
        }

        /// <summary>
        /// Sends the string.
        /// </summary>
        /// <param name="s">The string.</param>
        private void SendString(string s) {
            // Encoding.Default is the system ANSI code page, so characters it cannot map are
            // replaced, and the viewer must decode with the same code page.
            byte[] data = Encoding.Default.GetBytes(s);
            int sentBytes = socket.Send(data);

            // A short send is treated as a failure and is never retried; the rest of the message
            // is not sent and the caller gets the exception.
            if (sentBytes != data.Length) {
                throw new System.OverflowException();
            }
        }
    }
}
