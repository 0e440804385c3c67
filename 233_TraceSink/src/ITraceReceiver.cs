namespace TraceSink {
	/// <summary>
	/// Interface that must be implemented by Trace receivers.
	/// </summary>
	public interface ITraceReceiver {
		/// <summary>
		/// Invoked when a new Trace message is received.
		/// </summary>
		event TraceMessageReceivedHandler TraceMessageReceived;

		/// <summary>
		/// Gets the total number of messages received by this Trace receiver.
		/// </summary>
		int ReceivedMessages { get; }

		/// <summary>
		/// Starts the message receiving service.
		/// </summary>
		void Start();
	}
}
