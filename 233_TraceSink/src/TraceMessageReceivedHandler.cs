using RENNOTIX.Tools.Trace;

namespace TraceSink {
	/// <summary>
	/// Represents a method that will handle Trace messages.
	/// </summary>
	/// <param name="message">Received message.</param>
	public delegate void TraceMessageReceivedHandler(TraceMessage message);
}
