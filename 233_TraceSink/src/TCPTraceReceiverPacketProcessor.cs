using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using RENNOTIX.Tools.Trace;

namespace TraceSink {
	/// <summary>
	/// Single worker thread that drains sessions from the hub, turns their packets into Trace
	/// messages and keeps state per session ID. Sessions, filters and events are only touched from
	/// this thread, apart from subscription.
	/// </summary>
	internal sealed class TCPTraceReceiverPacketProcessor {

		#region Events & Handlers

		private TraceMessageReceivedHandler traceMessageReceived;
		/// <summary>
		/// Invoked when a new Trace message is received.
		/// </summary>
		public event TraceMessageReceivedHandler TraceMessageReceived {
			// A lock-free compare-and-swap loop. It retries until the combined delegate is stored
			// against an unchanged field, so concurrent add and remove calls never lose a handler.
			add {
				TraceMessageReceivedHandler compareValue;
				TraceMessageReceivedHandler startValue = traceMessageReceived;
				do {
					compareValue = startValue;
					TraceMessageReceivedHandler newValue = (TraceMessageReceivedHandler)Delegate.Combine(compareValue, value);
					startValue = Interlocked.CompareExchange(ref traceMessageReceived, newValue, compareValue);
				} while (startValue != compareValue);
			}
			remove {
				TraceMessageReceivedHandler compareValue;
				TraceMessageReceivedHandler startValue = traceMessageReceived;
				do {
					compareValue = startValue;
					TraceMessageReceivedHandler newValue = (TraceMessageReceivedHandler)Delegate.Remove(compareValue, value);
					startValue = Interlocked.CompareExchange(ref traceMessageReceived, newValue, compareValue);
				} while (startValue != compareValue);
			}
		}

		private TCPTraceSessionEndedHandler tcpTraceSessionEnded;
		/// <summary>
		/// Invoked when a TCP Trace session has ended.
		/// </summary>
		public event TCPTraceSessionEndedHandler TCPTraceSessionEnded {
			add {
				TCPTraceSessionEndedHandler compareValue;
				TCPTraceSessionEndedHandler startValue = tcpTraceSessionEnded;
				do {
					compareValue = startValue;
					TCPTraceSessionEndedHandler newValue = (TCPTraceSessionEndedHandler)Delegate.Combine(compareValue, value);
					startValue = Interlocked.CompareExchange(ref tcpTraceSessionEnded, newValue, compareValue);
				} while (startValue != compareValue);
			}
			remove {
				TCPTraceSessionEndedHandler compareValue;
				TCPTraceSessionEndedHandler startValue = tcpTraceSessionEnded;
				do {
					compareValue = startValue;
					TCPTraceSessionEndedHandler newValue = (TCPTraceSessionEndedHandler)Delegate.Remove(compareValue, value);
					startValue = Interlocked.CompareExchange(ref tcpTraceSessionEnded, newValue, compareValue);
				} while (startValue != compareValue);
			}
		}


		#endregion

		#region Classes, Enums and helper structures

		/// <summary>
		/// Captures known state of a connected G2 engine.
		/// </summary>
		private sealed class SessionState {
			#region Last received packet info
			// Used to project time of a packet that is out of order or otherwise abnormal 
			// (e.g. end of session) when no authoritative data is available. This will provide 
			// the best projected packet time:
			// last packet time +  (elapsed real time since last packet time)

			// ID of last received packet
			private int lastReceivedPacketID = -1;
			// Time stamp of last received packet
			private DateTime lastReceivedPacketTimeStamp = DateTime.MinValue;
			// Real time when last packet was received
			private DateTime lastReceivedPacketLocalTimeStamp = DateTime.MinValue;

			#endregion

			private TraceMessageConverterContext converterContext;

			/// <summary>
			/// Gets the Trace message converter context.
			/// </summary>
			public TraceMessageConverterContext ConverterContext {
				get { return converterContext; }
			}
			/// <summary>
			/// Gets ID opf last received packet.
			/// </summary>
			public int LastReceivedPacketID {
				get { return lastReceivedPacketID; }
			}
			/// <summary>
			/// Gets timestamp of last received packet.
			/// </summary>
			public DateTime LastReceivedPacketTimeStamp {
				get { return lastReceivedPacketTimeStamp; }
			}

			/// <summary>
			/// Derives timestamp of last received packet by projecting timestamp of last packet and local stopwatch values.
			/// </summary>
			/// <returns>Timestamp of last received packet.</returns>
			public DateTime GetProjectedTimeStamp() {
				// Offset between the sender's clock and the local clock at the last packet. Adding
				// it to the current local time projects the sender's time. Example: sender at
				// 10:00:05 received at local 10:00:00 gives a +5s offset, so a local time of
				// 10:00:30 projects to 10:00:35.
				var timeSinceLastPacket = lastReceivedPacketTimeStamp - lastReceivedPacketLocalTimeStamp;
				return NowUTC + timeSinceLastPacket;
			}

			/// <summary>
			/// Updates state with a context message information
			/// </summary>
			/// <param name="contextMessage"></param>
			public void Update(TraceContextMessage contextMessage) {
				lastReceivedPacketLocalTimeStamp = NowUTC;
				lastReceivedPacketTimeStamp = contextMessage.TimeStamp;
				// A new context replaces the converter, but it does not reset the last packet ID.
				converterContext = new TraceMessageConverterContext(contextMessage);
			}
			/// <summary>
			/// Updates state with a regular message information
			/// </summary>
			/// <param name="message"></param>
			public void Update(TraceMessage message) {
				lastReceivedPacketLocalTimeStamp = NowUTC;
				lastReceivedPacketTimeStamp = message.TimeStamp;
				lastReceivedPacketID = message.ID;
			}

			private static DateTime NowUTC {
				get { return DateTime.Now.ToUniversalTime(); }
			}
		}

		#endregion

		#region Attributes

		private readonly Thread thread;
		private readonly AutoResetEvent quitEvent = new AutoResetEvent(false);
		private readonly PacketQueueQueue<string> packetArrivalHub;

		private readonly Dictionary<int, SessionState> sessions = new Dictionary<int, SessionState>();
		private readonly List<IReceiverMessageFilter> messageFilters = new List<IReceiverMessageFilter>();

		#endregion

		#region Methods

		/// <summary>
		/// Constructs this TCP Trace message receiver
		/// </summary>
		/// <param name="packetArrivalHub">Hub where packets are received from connected sessions.</param>
		public TCPTraceReceiverPacketProcessor(PacketQueueQueue<string> packetArrivalHub) {
			this.packetArrivalHub = packetArrivalHub;
			thread = new Thread(ProcessIncomingPackets);
			thread.Name = "TCP Packet Processor";
		}

		/// <summary>
		/// Starts the packet processing engine.
		/// </summary>
		public void Start() {
			thread.Start();
		}
		/// <summary>
		/// Stops the packet processing engine.
		/// </summary>
		public void Stop() {
			quitEvent.Set();
			thread.Join();
		}

		/// <summary>
		/// Gets the message filter list.
		/// </summary>
		public List<IReceiverMessageFilter> MessageFilters {
			get { return messageFilters; }
		}

		private void ProcessIncomingPackets() {
			for (; ; ) {
				// The quit event comes first, so WaitAny reports quit ahead of data when both are
				// signaled.
				var handles = new WaitHandle[] { quitEvent, packetArrivalHub.DataArrived };
				var signaledEvent = WaitHandle.WaitAny(handles);
				switch (signaledEvent) {
					case 0: /* quit event */
						return;
					case 1: /* data arrived */
						// One dequeue per signal. Each dequeued session is drained of all of its
						// pending packets at once.
						var session = ((TCPTraceReceiverSession)packetArrivalHub.Dequeue());
						ProcessPendingData(session);
						break;
				}
			}
		}

		private void ProcessPendingData(TCPTraceReceiverSession session) {
			var packets = session.GetPendingPackets();
			// With no subscriber, the pending packets are still taken from the session and then
			// dropped without being parsed. A null packet is also ignored then, so sign-off,
			// session cleanup and the session-ended event do not happen.
			if (traceMessageReceived != null) {
				foreach (var packet in packets) {
					// A null packet marks the end of the stream for this session.
					if (packet == null) {
						ReceiveEndOfStream(session);
						continue;
					}
					switch (Parser.ParseType(packet)) {
						case TraceType.Message:
							ReceiveMessage(session, packet);
							break;
						case TraceType.ContextMessage:
							ReceiveContextMessage(session, packet);
							break;
						default:
							// Packets of any other type are skipped silently.
							continue;
					}
				}
			}
		}

		private void ReceiveContextMessage(TCPTraceReceiverSession session, string packet) {
			TraceContextMessage context;
			try {
				context = Parser.ParseContextMessage(packet);
			} catch (RENNOTIX.Tools.Trace.PacketSyntaxException e) {
				SessionState state;
				if (!this.sessions.TryGetValue(session.ID, out state)) {
					state = new SessionState();
				}
				this.traceMessageReceived(CreateBrokenPacketMessage(session, state, e, packet));
				return;
			}
			var newState = new SessionState();
			// A context message always starts fresh state, discarding the previous ID and
			// timestamps of this session.
			this.sessions[session.ID] = newState;
			newState.Update(context);
			this.traceMessageReceived(CreateSignOnMessage(newState));
		}

		private void ReceiveMessage(TCPTraceReceiverSession session, string packet) {
			SessionState state;
			if (!this.sessions.TryGetValue(session.ID, out state)) {
				// Handle mising context
				this.sessions[session.ID] = state = new SessionState();
			}
			try {
				var message = Parser.ParseMessage(packet, state.ConverterContext);
				// State is updated before filtering, so dropped messages still advance the last ID
				// and timestamps.
				state.Update(message);
				foreach (var filter in this.messageFilters) {
					// Filters run in list order. Each one may replace the message or return null
					// to drop it for good.
					message = filter.FilterMessage(message, session.ID);
					if (message == null) return;
				}
				this.traceMessageReceived(message);
			} catch (RENNOTIX.Tools.Trace.PacketSyntaxException e) {
				this.traceMessageReceived(CreateBrokenPacketMessage(session, state, e, packet));
				return;
			}
		}

		private void ReceiveEndOfStream(TCPTraceReceiverSession session) {
			SessionState state;
			if (this.sessions.TryGetValue(session.ID, out state)) {
				this.traceMessageReceived(CreateSignOffMessage(state));
				// The sign-off is only sent if the session has state. The session-ended event is
				// raised either way.
				this.sessions.Remove(session.ID);
			}
			RaiseTCPTraceSessionEnded(session);
		}

		private void RaiseTCPTraceSessionEnded(TCPTraceReceiverSession session) {
			if (this.tcpTraceSessionEnded != null) {
				this.tcpTraceSessionEnded(session);
			}
			// Filters are told of the end after the event handlers have run, so they can release
			// their per-session data.
			foreach (var filter in this.messageFilters) {
				filter.SessionEnded(session.ID);
			}
		}

		private static TraceMessage CreateSignOffMessage(SessionState sessionState) {
			// One past the last ID, so the close notice sorts after the session's last message.
			// With no message yet, -1 + 1 gives 0.
			var id = sessionState.LastReceivedPacketID + 1;
			var timeStamp = sessionState.GetProjectedTimeStamp();
			var body = "Connection closed.";
			return CreateContextBasedMessage(sessionState.ConverterContext != null
				? sessionState.ConverterContext.ContextMessage : null,
				id, timeStamp, body);
		}

		private static TraceMessage CreateSignOnMessage(SessionState sessionState) {
			// One before the last ID, so the open notice sorts ahead of the messages that follow.
			// A fresh state gives -1 - 1 = -2.
			var id = sessionState.LastReceivedPacketID - 1;
			DateTime timeStamp = sessionState.LastReceivedPacketTimeStamp;
			var body = "Connection opened.";
			// This needs a non-null converter context. Only the context-message path calls it,
			// right after Update has set one.
			return CreateContextBasedMessage(sessionState.ConverterContext.ContextMessage, id, timeStamp, body);
		}

		private static TraceMessage CreateBrokenPacketMessage(TCPTraceReceiverSession session, SessionState sessionState, RENNOTIX.Tools.Trace.PacketSyntaxException e, string packetContents) {
			var bodyBuilder = new StringBuilder();
			bodyBuilder.AppendLine(string.Format("Broken packet received in session {0}. Error message:", session.ID));
			bodyBuilder.Append(e);
			bodyBuilder.AppendLine();
			bodyBuilder.AppendLine("Packet contents (terminated by '<<<HERE ENDS THE PACKET>>>'):");
			bodyBuilder.Append(packetContents);
			bodyBuilder.AppendLine("<<<HERE ENDS THE PACKET>>>");
			// Broken-packet notices always carry ID -1, whatever the session's sequence.
			const int id = -1;
			return CreateContextBasedMessage(sessionState.ConverterContext != null
				? sessionState.ConverterContext.ContextMessage : null,
				id, sessionState.GetProjectedTimeStamp(), bodyBuilder.ToString());
		}

		private static TraceMessage CreateContextBasedMessage(TraceContextMessage contextMessage, int id, DateTime timeStamp, string body) {
			return new TraceMessage(timeStamp, id,
					uint.MaxValue, // TID
					string.Empty, // owner name
					contextMessage != null ? contextMessage.ProcessID : -1,
					contextMessage != null ? contextMessage.ProcessName : "N/A",
					contextMessage != null ? contextMessage.PlatformName : "N/A",
					contextMessage != null ? contextMessage.HostName : "N/A",
					null, // file name
					-1, // line number
					TraceMessage.TraceLevel.Information,
					"TCPTraceReceiver",
					body);
		}
		#endregion
	}
}
