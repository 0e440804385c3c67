/*
 * Sends trace messages from this process to a separate viewer process over a loopback TCP socket,
 * and launches that viewer when its named mutex is not found. Initialize starts a background
 * thread that launches the viewer and then retries the connection. Once connected, that thread
 * sends a byte-order mark and a context message, switches the state to Connected and flushes
 * messages queued meanwhile. Each Trace and Post overload goes through SendMessage, which stamps a
 * fresh id, the cached process context and the calling method, then queues, drops or sends the
 * message as a length-prefixed frame. The shared send buffer is also the lock that guards state
 * changes and all socket writes.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JetBrains.Annotations;

namespace RENNOTIX.Tools.Trace
{
    /// <summary>
    /// This class provides a collection of static methods and properties useful for communicating with
    /// a TraceSink reader process.
    /// </summary>
    public static class TraceSink
    {
        /// <summary>
        /// The state starts at Connecting and is changed once, by ConnectToTraceSink under the
        /// lock, to either Connected or Failed. It never returns to Connecting, so if Initialize is
        /// never called, messages wait in the queue.
        /// </summary>
        enum ConnectionState
        {
            Connecting,
            Connected,
            Failed,
        }

        /// <summary>
        /// Only the local machine is tried, and the port equals TraceSinkProtocol.WRITER_PORT.
        /// </summary>
        static readonly System.Net.IPAddress CONNECTION_ADDRESS = System.Net.IPAddress.Loopback;
        const int CONNECTION_ATTEMPT_INTERVAL = 1000;
        /// <summary>
        /// Attempts one through nine are each followed by a sleep, and a failure on the tenth sets
        /// the state to Failed.
        /// </summary>
        const int CONNECTION_ATTEMPTS = 10;
        const int CONNECTION_PORT = 15200;

        /// <summary>
        /// Holds one frame: bytes 0 to 3 carry the serialized length and the message starts at
        /// offset 4. The array is also the lock object for the state, the socket writes and the
        /// queue flush.
        /// </summary>
        static readonly byte[] socketSendBuffer = new byte[RENNOTIX.Tools.Trace.TraceSinkProtocol.MAXIMUM_PACKET_SIZE];
#pragma warning disable 414
        /// <summary>
        /// Written only under the lock, but read without it by SendMessage's first check and by
        /// IsTraceSinkConnected.
        /// </summary>
        static ConnectionState connectionState = ConnectionState.Connecting;
#pragma warning restore 414

        /// <summary>
        /// A concurrent queue because callers on any thread enqueue here without taking the lock.
        /// </summary>
        static readonly ConcurrentQueue<TraceMessage> bufferedMessages = new ConcurrentQueue<TraceMessage>();

        /// <summary>
        /// Raised with Interlocked.Increment, so concurrent callers get distinct ids starting at 1.
        /// Past int.MaxValue the value wraps to int.MinValue.
        /// </summary>
        static int id;
        static TraceMessageConverterContext converterContext;
        /// <summary>
        /// Stays null until the connection thread creates it, which is why SendMessage tests for
        /// null first.
        /// </summary>
        static System.Net.Sockets.Socket socket;

        /// <summary>
        /// Returns at once. Starting the viewer and the retry loop, which has up to nine 1000 ms
        /// sleeps, run on a background thread of their own, and messages traced meanwhile are
        /// queued. At process exit, queued messages wait for that thread to end and are sent if it
        /// connected.
        /// </summary>
        public static void Initialize(string binPath, bool nonInteractive)
        {
            // A background thread, so a viewer that never answers cannot keep the process alive.
            var connection = new Thread(delegate()
            {
                try
                {
                    // The viewer is launched before the first connect so the retry loop can cover
                    // its startup time.
                    StartTraceSink(binPath);
                    ConnectToTraceSink();
                }
                catch (Exception e) when (Environment.HasShutdownStarted || e.GetBaseException() is System.Threading.ThreadAbortException)
                {
                    // The process ended while this thread was still starting the sink, connecting
                    // or loading the diagnostics settings for Debug.Write; Mono aborts it and may
                    // report that abort wrapped (in a TargetInvocationException or a
                    // ConfigurationErrorsException) or as the failure of the call it cut short,
                    // which would fail the exit.
                }
            }) { IsBackground = true };
            // With a non-empty queue, exit waits at most (10 + 1) × 1000 = 11000 ms for the
            // connection thread. This covers the nine retry sleeps plus the attempts themselves.
            AppDomain.CurrentDomain.ProcessExit += delegate
            {
                if (!bufferedMessages.IsEmpty)
                    connection.Join((CONNECTION_ATTEMPTS + 1) * CONNECTION_ATTEMPT_INTERVAL);
                // A message can be queued through the unlocked path just after the connection
                // thread has flushed. This final locked flush sends any such message if the
                // connection succeeded.
                lock(socketSendBuffer)
                {
                    if(connectionState == ConnectionState.Connected)
                        SendBufferedMessages();
                }
            };
            connection.Start();
        }

        /// <summary>
        /// Trace overloads pass board id uint.MaxValue and Post overloads pass 0. Otherwise the two
        /// families are identical.
        /// </summary>
        public static void TraceInfo(string channel, string message)
        {
            SendMessage(uint.MaxValue, TraceMessage.TraceLevel.Information, channel, message);
        }

        [StringFormatMethod("format")]
        public static void TraceInfo(string channel, string format, params object[] args)
        {
            SendMessage(uint.MaxValue, TraceMessage.TraceLevel.Information, channel, format, args);
        }

        public static void TraceWarning(string channel, string message)
        {
            SendMessage(uint.MaxValue, TraceMessage.TraceLevel.Warning, channel, message);
        }

        [StringFormatMethod("format")]
        public static void TraceWarning(string channel, string format, params object[] args)
        {
            SendMessage(uint.MaxValue, TraceMessage.TraceLevel.Warning, channel, format, args);
        }

        public static void TraceError(string channel, string message)
        {
            SendMessage(uint.MaxValue, TraceMessage.TraceLevel.Error, channel, message);
        }

        [StringFormatMethod("format")]
        public static void TraceError(string channel, string format, params object[] args)
        {
            SendMessage(uint.MaxValue, TraceMessage.TraceLevel.Error, channel, format, args);
        }

        public static void TracePrint(string channel, string message)
        {
            SendMessage(uint.MaxValue, TraceMessage.TraceLevel.Print, channel, message);
        }

        [StringFormatMethod("format")]
        public static void TracePrint(string channel, string format, params object[] args)
        {
            SendMessage(uint.MaxValue, TraceMessage.TraceLevel.Print, channel, format, args);
        }

        public static void Trace(TraceMessage.TraceLevel level, string channel, string message)
        {
            SendMessage(uint.MaxValue, level, channel, message);
        }

        [StringFormatMethod("format")]
        public static void Trace(TraceMessage.TraceLevel level, string channel, string format, params object[] args)
        {
            SendMessage(uint.MaxValue, level, channel, format, args);
        }

        /// <summary>
        /// The context is built on first use and then reused. It records local time through
        /// DateTime.Now, while each message carries DateTime.UtcNow.
        /// </summary>
        public static TraceMessageConverterContext GetContext()
        {
            if (converterContext != null)
            {
                return converterContext;
            }

            int processId = RENNOTIX.Tools.Base.ProcessUtilities.GetCurrentProcessID();
            string processName = RENNOTIX.Tools.Base.ProcessUtilities.GetProcessName(processId);
            string platformName = RENNOTIX.Tools.Base.ProcessUtilities.GetPlatformName();
            string hostName = RENNOTIX.Tools.Base.ProcessUtilities.GetHostName();
            converterContext = new TraceMessageConverterContext(new TraceContextMessage(DateTime.Now, processId, processName, platformName, hostName));
            return converterContext;
        }

        // Posts
        public static void PostError(string channel, string message)
        {
            // The Post family differs from the Trace family only by passing board id 0.
            SendMessage(0, TraceMessage.TraceLevel.Error, channel, message);
        }

        [StringFormatMethod("format")]
        public static void PostError(string channel, string format, params object[] args)
        {
            SendMessage(0, TraceMessage.TraceLevel.Error, channel, format, args);
        }

        public static void PostWarning(string channel, string message)
        {
            SendMessage(0, TraceMessage.TraceLevel.Warning, channel, message);
        }

        [StringFormatMethod("format")]
        public static void PostWarning(string channel, string format, params object[] args)
        {
            SendMessage(0, TraceMessage.TraceLevel.Warning, channel, format, args);
        }

        public static void PostInfo(string channel, string message)
        {
            SendMessage(0, TraceMessage.TraceLevel.Information, channel, message);
        }

        [StringFormatMethod("format")]
        public static void PostInfo(string channel, string format, params object[] args)
        {
            SendMessage(0, TraceMessage.TraceLevel.Information, channel, format, args);
        }

        public static void PostPrint(string channel, string message)
        {
            SendMessage(0, TraceMessage.TraceLevel.Print, channel, message);
        }

        [StringFormatMethod("format")]
        public static void PostPrint(string channel, string format, params object[] args)
        {
            SendMessage(0, TraceMessage.TraceLevel.Print, channel, format, args);
        }

        public static void Post(TraceMessage.TraceLevel level, string channel, string message)
        {
            SendMessage(0, level, channel, message);
        }

        [StringFormatMethod("format")]
        public static void Post(TraceMessage.TraceLevel level, string channel, string format, params object[] args)
        {
            SendMessage(0, level, channel, format, args);
        }

        // Helper
        public static string GetFunc()
        {
            // Frame 0 is GetFunc itself. The loop returns the first frame whose method belongs to
            // a module other than this library's, which is the outside code that called a trace
            // method. If no such frame is found, the outermost frame is used.
            StackTrace stackTrace = new StackTrace(0);
            StackFrame stackFrame = stackTrace.GetFrame(stackTrace.FrameCount - 1);
            for (int i=0; i<stackTrace.FrameCount-1; ++i)
            {
                StackFrame checkFrame = stackTrace.GetFrame(i);
                {
                    System.Reflection.MethodBase checkMember = checkFrame.GetMethod();
                    if (checkMember.Module != typeof(TraceSink).Module)
                    {
                        stackFrame = checkFrame;
                        break;
                    }
                }
            }

            System.Reflection.MethodBase method = stackFrame.GetMethod();
            string methodAsString = method.ToString();
            int firstOpenParen = methodAsString.IndexOf('(');
            // Example: for "Void Foo(Int32)" the paren is at index 8, and the space before it at
            // index 4 gives lastSpace 5. The parts are "Void" and "Foo(Int32)", so the result is
            // "Void Ns.Type.Foo(Int32)".
            int lastSpace = methodAsString.LastIndexOf(' ', firstOpenParen - 1) + 1;

            return string.Format("{0} {1}.{2}.{3}",
                methodAsString.Substring(0, lastSpace - 1),
                method.DeclaringType.Namespace,
                method.DeclaringType.Name,
                methodAsString.Substring(lastSpace));
        }

        // Internal
        [StringFormatMethod("format")]
        internal static void SendMessage(uint boardID, TraceMessage.TraceLevel traceLevel, string channel, string format, params object[] args)
        {
            // Formatting happens on the caller's thread before anything is queued, so arguments
            // are captured as text immediately. A bad format string throws to the caller.
            SendMessage(boardID, traceLevel, channel, string.Format(format, args));
        }

        internal static void SendMessage(uint boardID, TraceMessage.TraceLevel traceLevel, string channel, string message)
        {
            // GetContext is called four times but returns the cached object. GetFunc runs here, so
            // the stack depth it walks includes these wrapper frames.
            TraceMessage traceMessage = new TraceMessage(
                DateTime.UtcNow,
                Interlocked.Increment(ref id),
                boardID,
                string.Empty,
                TraceSink.GetContext().ContextMessage.ProcessID,
                TraceSink.GetContext().ContextMessage.ProcessName,
                TraceSink.GetContext().ContextMessage.PlatformName,
                TraceSink.GetContext().ContextMessage.HostName,
                GetFunc(),
                0,
                traceLevel,
                channel,
                message);
            SendMessage(traceMessage);
        }

        /// <summary>
        /// Builds a message of level None with empty channel and body, carrying
        /// CLEAR_MESSAGE_COMMAND for the given board. It is queued, dropped or sent exactly like an
        /// ordinary message.
        /// </summary>
        internal static void ClearMessageBoard(uint boardID)
        {
            TraceMessage traceMessage = new TraceMessage(
                DateTime.UtcNow,
                Interlocked.Increment(ref id),
                boardID,
                TraceSinkProtocol.CLEAR_MESSAGE_COMMAND,
                TraceSink.GetContext().ContextMessage.ProcessID,
                TraceSink.GetContext().ContextMessage.ProcessName,
                TraceSink.GetContext().ContextMessage.PlatformName,
                TraceSink.GetContext().ContextMessage.HostName,
                GetFunc(),
                0,
                TraceMessage.TraceLevel.None,
                string.Empty,
                string.Empty);
            SendMessage(traceMessage);
        }

        // Private internal

        static bool IsNewlineTerminated(string s)
        {
            // The length is tested first, so an empty string returns false instead of indexing
            // position -1.
            return s.Length != 0 && s[s.Length - 1] == '\n';
        }

        static void SendMessage(TraceMessage m)
        {
            // Checked without the lock. While the socket is unconnected and the connection is still
            // being made, messages go straight to the queue. Once the connection has failed or
            // dropped, nothing drains the queue, so they are dropped, as the locked branch below
            // drops them once the connection has failed.
            if (socket == null || !socket.Connected)
            {
                if (connectionState == ConnectionState.Connecting)
                    bufferedMessages.Enqueue(m);
                return;
            }

            // Holding the lock stops concurrent callers from overwriting the shared buffer and
            // from interleaving frames on the stream.
            lock(socketSendBuffer)
            {
                if(connectionState == ConnectionState.Connected)
                {
                    int length = m.SerializeToBytes(socketSendBuffer, 4, GetContext());
                    // The length prefix uses this machine's byte order, the same order as the
                    // byte-order mark sent at connect.
                    Array.Copy(BitConverter.GetBytes(length), socketSendBuffer, 4);
                    SendAll(socket, socketSendBuffer, length + 4);
                }
                else if(connectionState == ConnectionState.Connecting)
                {
                    // Reached when the socket is already connected but the connection thread has
                    // not yet taken the lock. The message is queued, and that thread's flush sends
                    // it after the context message.
                    bufferedMessages.Enqueue(m);
                }
            } // End lock(socketSendBuffer)
        }

        /// <summary>
        /// Starts the TraceSink process, given the path to the TraceSink binary.
        /// </summary>
        public static void StartTraceSink(string binPath)
        {
            if(!IsTraceSinkRunning)
            {
               // The file name matches TraceSinkProcess.TRACE_SINK_EXECUTABLE_NAME.
               string tracesinkPath = System.IO.Path.Combine(binPath, "TraceSink.exe");

                // Started as a shell launch starts it on Windows: without this process's console
                // streams, so the sink, which outlives this process, does not hold the pipes of a
                // caller reading this process's output.
                var startInfo = new ProcessStartInfo(tracesinkPath)
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };

                // Only the Process handle is disposed, and the started viewer keeps running. A
                // viewer that is missing or cannot be started is reported, and the connection is
                // still tried, as for a viewer that started and failed.
                try
                {
                    using (Process tracesinkProc = Process.Start(startInfo)) { };
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    System.Console.Error.WriteLine("Failed to start tracesink {0}: {1}", tracesinkPath, e.Message);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="TraceSink"/> class
        /// has established a connection with the TraceSink process. This property is
        /// <code>true</code> if the two are currently connected, <code>false</code>
        /// if not.
        /// </summary>
        public static bool IsTraceSinkConnected
        {
            get
            {
                // Reports the state field, not the socket's own connected flag.
                return connectionState == ConnectionState.Connected;
            }
        }

        static void ConnectToTraceSink()
        {           
            // One socket object is reused across all connection attempts.
            socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            int connectionAttempt = 0;
            do
            {
                LogTraceSinkStart("Connecting to tracesink at {0}:{1} (attempt #{2})...", CONNECTION_ADDRESS, CONNECTION_PORT, connectionAttempt);

                try
                {
                    // The count is raised before Connect, so it includes the attempt that fails.
                    // For example, the tenth failure sees 10 and gives up.
                    connectionAttempt++;
                    socket.Connect(CONNECTION_ADDRESS, CONNECTION_PORT);
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    if (connectionAttempt < CONNECTION_ATTEMPTS)
                    {
                        System.Console.Error.WriteLine(
                            "Failed to connect to tracesink at {0}:{1} (attempt #{2}). Trying again in {3} ms...",
                            CONNECTION_ADDRESS, CONNECTION_PORT, connectionAttempt, CONNECTION_ATTEMPT_INTERVAL);

                        Thread.Sleep(CONNECTION_ATTEMPT_INTERVAL);
                    }
                    else
                    {
                        System.Console.Error.WriteLine(
                            "Failed to connect to tracesink at {0}:{1} after {2} attempts, giving up. Exception on final attempt:\n{3}",
                            CONNECTION_ADDRESS, CONNECTION_PORT, connectionAttempt, e);

                        lock(socketSendBuffer)
                        {
                            // After Failed, SendMessage drops new messages, and messages already
                            // queued are never sent.
                            connectionState = ConnectionState.Failed;
                        }

                        return;
                    }
                }
            }
            while (!socket.Connected);

            // The lock is held across the handshake and the flush, so no message frame can reach
            // the stream ahead of the mark and context message.
            lock(socketSendBuffer)
            {
                // The mark is sent alone, as four raw bytes with no length prefix.
                byte[] byteOrderMark = BitConverter.GetBytes(TraceSinkProtocol.BYTE_ORDER_MARK);
                SendAll(socket, byteOrderMark, byteOrderMark.Length);

                // Set up initial connection state message
                int length = TraceSink.GetContext().ContextMessage.SerializeToBytes(socketSendBuffer, 4);
                // The context message uses the same 4-byte length framing as ordinary messages.
                Array.Copy(BitConverter.GetBytes(length), socketSendBuffer, 4);
                SendAll(socket, socketSendBuffer, length + 4);

                
                // The state changes only after the handshake bytes have been handed to SendAll, so
                // locked senders begin after them.
                connectionState = ConnectionState.Connected;

                // Send any queued messages.
                SendBufferedMessages();
            }

            LogTraceSinkStart("Connected to tracesink at {0}:{1} (attempt #{2}).", CONNECTION_ADDRESS, CONNECTION_PORT, connectionAttempt);
        }

        /// <summary>
        /// Called while holding the socketSendBuffer lock, once connected.
        /// </summary>
        static void SendBufferedMessages()
        {
            // Drains in first-in first-out order until the queue is empty, including entries added
            // by other threads while it runs.
            while (bufferedMessages.TryDequeue(out TraceMessage item))
            {
                int length = item.SerializeToBytes(socketSendBuffer, 4, TraceSink.GetContext());
                Array.Copy(BitConverter.GetBytes(length), socketSendBuffer, 4);
                SendAll(socket, socketSendBuffer, length + 4);
            }
        }

        [StringFormatMethod("format")]
        static void LogTraceSinkStart(string format, params object[] args)
        {
            // Debug.Write is a conditional method, so these lines appear only when the DEBUG
            // symbol is defined.
            Debug.Write(string.Format("[{0}] ", DateTime.UtcNow));
            Debug.Write(string.Format(format, args));
        }

        static bool IsTraceSinkRunning
        {
            get
            {
                // The mutex is opened and closed at once, purely to test whether the viewer
                // exists. WaitHandleCannotBeOpenedException means no viewer holds it.
                try
                {
                    // Use a named Mutex (TraceSinkProcess.SINGLETON_APPLICATION_MUTEX_NAME)
                    // See: http://msdn.microsoft.com/en-us/library/z6zx3e9t.aspx
                    System.Threading.Mutex.OpenExisting(TraceSinkProcess.SINGLETON_APPLICATION_MUTEX_NAME).Close();
                    return true;
                }
                catch (System.Threading.WaitHandleCannotBeOpenedException)
                {
                    return false;
                }
            }
        }

        static void SendAll(Socket socket, byte[] buffer, int length)
        {
            try
            {
                int offset = 0;
                while (offset < length)
                {
                    // Send may accept fewer bytes than offered, so the offset advances by the
                    // count actually sent until the whole length is out.
                    int sent = socket.Send(buffer, offset, length - offset, SocketFlags.None);
                    offset += sent;
                }
            }
            catch (SocketException e)
            {
                // The error goes to standard error and the method returns normally, so callers
                // continue as if the bytes had been sent.
                Console.Error.WriteLine("Failed sending data to the TraceSink server:\n{0}", e);
            }
        }
    }
}
