namespace TraceSink {
    /// <summary>
    /// Represent a packet format error.
    /// </summary>
    public class PacketSyntaxException : System.Exception {
        /// <summary>
        /// Initializes a new instance of the <see cref="PacketSyntaxException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public PacketSyntaxException(string message)
            : base(message) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PacketSyntaxException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a <see langword="null"/>.</param>
        public PacketSyntaxException(string message, System.Exception innerException)
            : base(message, innerException) {
        }
    }
}
