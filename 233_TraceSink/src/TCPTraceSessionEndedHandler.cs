namespace TraceSink {
	/// <summary>
	/// Represents a method that will handle the event notifying a TCP Trace session has ended.
	/// </summary>
	/// <param name="session">Session that has ended.</param>
	internal delegate void TCPTraceSessionEndedHandler(TCPTraceReceiverSession session);
}
