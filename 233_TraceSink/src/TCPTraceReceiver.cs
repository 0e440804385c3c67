namespace TraceSink {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.Trace;

    /// <summary>
    /// Receives trace messages from running G2 applications using a TCP/IP socket interface.
    /// </summary>
    public sealed class TCPTraceReceiver : ITraceReceiver, IDisposable {
        /// <summary>
        /// Keep alive messages are enabled.
        /// </summary>
        public const bool ENABLE_KEEP_ALIVE = true;

        /// <summary>
        /// Time passed without any network activity before sending the first keep-alive packet.
        /// </summary>
        public const uint KEEP_ALIVE_TIME_MS = 30000;

        /// <summary>
        /// Keep alive packet retransmission interval.
        /// </summary>
        public const uint KEEP_ALIVE_INTERVAL_MS = 1000;

        /// <summary>
        /// Occurs when a <see cref="TraceMessage" /> is received.
        /// </summary>
        public event TraceMessageReceivedHandler TraceMessageReceived;

        /// <summary>
        /// Session ID seed.
        /// </summary>
        private int sessionIDSeed;

        /// <summary>
        /// Number of messages received.
        /// </summary>
        private int receivedMessages;

        /// <summary>
        /// The packet arrival hub.
        /// </summary>
        private readonly PacketQueueQueue<string> packetArrivalHub = new PacketQueueQueue<string>();

        /// <summary>
        /// The packet processor.
        /// </summary>
        private readonly TCPTraceReceiverPacketProcessor processor;

        /// <summary>
        /// The connection listener.
        /// </summary>
        private readonly TCPTraceReceiverConnectionListener connectionListener;

        /// <summary>
        /// The connection data.
        /// </summary>
        private readonly SessionsData sessions = new SessionsData();

        /// <summary>
        /// Initializes a new instance of the <see cref="TCPTraceReceiver"/> class.
        /// </summary>
        public TCPTraceReceiver() {
            connectionListener = new TCPTraceReceiverConnectionListener(15200);
            connectionListener.ConnectionAccepted += connectionListener_ConnectionAccepted;

            processor = new TCPTraceReceiverPacketProcessor(packetArrivalHub);
            processor.TraceMessageReceived += processor_TraceMessageReceived;
            processor.TCPTraceSessionEnded += processor_TCPTraceSessionEnded;

            // Add the default filters to the filter list.
            processor.MessageFilters.Add(new ResourceIdFilter());
        }

        /// <summary>
        /// Gets the number of messages received.
        /// </summary>
        /// <value>The number of messages received.</value>
        public int ReceivedMessages {
            get {
                return receivedMessages;
            }
        }

        /// <summary>
        /// Starts receiving messages.
        /// </summary>
        public void Start() {
            connectionListener.Start();
            processor.Start();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose() {
            Dispose(true);

            // Although we have a destructor, we are doing all that is necessary
            // to cleanup resources at this point. Therefore, the garbage
            // collector is directed to not invoke the destructor.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        ~TCPTraceReceiver() {
            // Only explicit disposal calls Stop, because other managed objects may already be
            // finalized when the finalizer runs.
            Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">True if called from Dispose().</param>
        public void Dispose(bool disposing) {
            if (disposing) {
                Stop();
            }
        }

        /// <summary>
        /// Called when a new connection has been accepted.
        /// </summary>
        /// <param name="socket">The socket.</param>
        private void connectionListener_ConnectionAccepted(System.Net.Sockets.Socket socket) {
            lock (sessions.mutex) {
                // With these values, a connection idle for 30000 ms gets a keep-alive probe,
                // repeated every 1000 ms until the peer answers or the connection is dropped.
                SocketUtil.SetSocketKeepAliveValues(socket, ENABLE_KEEP_ALIVE, KEEP_ALIVE_TIME_MS, KEEP_ALIVE_INTERVAL_MS);
                // Interlocked.Increment makes IDs unique and starting at 1, even if used outside
                // the lock.
                sessions.list.Add(new TCPTraceReceiverSession(socket, packetArrivalHub, Interlocked.Increment(ref sessionIDSeed)));
            }
        }

        /// <summary>
        /// Called when a new <see cref="TraceMessage"/> has been received.
        /// </summary>
        /// <param name="message">The message received.</param>
        private void processor_TraceMessageReceived(TraceMessage message) {
            // Messages may arrive on another thread while ReceivedMessages is read, so the count
            // is updated atomically; in an unchecked context it wraps to a negative value after
            // int.MaxValue.
            Interlocked.Increment(ref receivedMessages);

            // The event is raised only when at least one listener is subscribed.
            if (TraceMessageReceived != null) {
                TraceMessageReceived(message);
            }
        }

        /// <summary>
        /// Called when a <see cref="TCPTraceReceiverSession"/> has ended.
        /// </summary>
        /// <param name="session">The session terminated.</param>
        private void processor_TCPTraceSessionEnded(TCPTraceReceiverSession session) {
            lock (sessions.mutex) {
                bool wasRemoved = sessions.list.Remove(session);
                // Remove returns false if the session was already gone, which the assertion flags.
                G2Debug.Assert(wasRemoved, "Ended session was not in list!");
            }

            // The session is disposed outside the lock, so its teardown never holds the mutex that
            // accepting new connections and Stop also need.
            session.Dispose();
        }

        /// <summary>
        /// Cleanup before quitting.
        /// </summary>
        private void Stop() {
            // The listener stops first, so no new session can join the list while the open ones
            // are being closed.
            connectionListener.Stop();
            connectionListener.ConnectionAccepted -= connectionListener_ConnectionAccepted;

            // Close the open sessions.
            lock (sessions.mutex) {
                foreach (var session in sessions.list) {
                    // Sessions are only closed here. They leave the list through
                    // processor_TCPTraceSessionEnded, which stays subscribed until processor.Stop
                    // has returned.
                    session.Close();
                }
            }

            processor.Stop();
            processor.TraceMessageReceived -= processor_TraceMessageReceived;
            processor.TCPTraceSessionEnded -= processor_TCPTraceSessionEnded;
        }

        /// <summary>
        /// Holds connection-related data.
        /// </summary>
        private sealed class SessionsData {
            /// <summary>
            /// The mutex.
            /// </summary>
            public readonly object mutex = new object();

            /// <summary>
            /// The list.
            /// </summary>
            public readonly List<TCPTraceReceiverSession> list = new List<TCPTraceReceiverSession>();
        }
    }
}
