using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using RENNOTIX.Tools.Trace;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;

namespace RENNOTIX.Tools.Connection
{
    /// <summary>A TCP (Transmission Control Protocol) is a stream based two-way connection which also handles receiving and transmitting of messages.</summary>
    public class Connection : Disposable
    {
        #region Constructor and Destructor

        /// <summary>Constructs a Connection that operates on the provided existing socket.</summary>
        public Connection(
            // The socket associated with the established Connection
            Socket socket)
        {
            this.socket = socket;

            try
            {
                // Keep connection alive even if remote host goes down ungracefully
                socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
                if (!SocketUtil.SetSocketKeepAliveValues(socket, true, 600000, 1000))
                    TraceSink.TraceError("Connection", "Unable to enable KeepAlive on socket");

                // Enable blocking on the socket
                //
                // Blocking prevents the socket from throwing out exceptions if data is not immediately available when communicating.
                // The alternative would be to retry communication if we get a non-fatal exception from the Blocking socket.
                socket.Blocking = true;

                localPort = ((IPEndPoint)socket.LocalEndPoint).Port;
                remoteAddress = ((IPEndPoint)socket.RemoteEndPoint).Address;
                remotePort = ((IPEndPoint)socket.RemoteEndPoint).Port;

                // Look up the host name for the remote address.
                if (IPAddress.Loopback.Equals(remoteAddress))
                {
                    remoteHostName = "localhost";
                }
                else
                {
                    try
                    {
                        remoteHostName = Dns.GetHostEntry(remoteAddress).HostName;
                    }
                    catch (SocketException e)
                    {
                        TraceSink.TraceWarning("Connection", "Unable to lookup DNS name for {0} : {1}", remoteAddress, e.Message);
                        remoteHostName = remoteAddress.ToString();
                    }
                }

                connected = true;
            }
            catch (SocketException)
            {
                // Set the socket as null to indicate the connection failed.
                this.socket = null;
            }
        }

        /// <summary>Starts the receive thread and allows messages to be sent and received.</summary>
        public void Start()
        {
            if (connected)
            {
                receiveThread = new Thread(ReceiveThreadFunc, 128 * 512) { IsBackground = true, Name = "ConnectionReceiver: " + remoteHostName + ":" + remotePort };
                receiveThread.Start();

                // Also start a thread to send outgoing messages.
                sendThread = new Thread(SendThreadFunc, 128 * 512) { IsBackground = true, Name = "ConnectionSender: " + remoteHostName + ":" + remotePort };
                sendThread.Start();
            }
            else
            {
                // Pretend to get a disconnect
                if (disconnected != null)
                    disconnected();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Cleanup();
        }

        #endregion

        #region Event: Disconnected

        /// <summary>Notifies registered listeners of a Connection closure on the remote end.</summary>
        public event VoidFunc Disconnected
        {
            add
            {
                lock (disconnectLockObj)
                    disconnected += value;
            }
            remove
            {
                lock (disconnectLockObj)
                    disconnected -= value;
            }
        }
        private event VoidFunc disconnected;

        #endregion

        #region Property: Connected

        /// <returns>True if the connection is currently active.</returns>
        public bool Connected
        {
            get { return connected; }
        }

        /// <summary>Closes the TCP connection but does not invoke the Disonnected callbacks.</summary>
        public void Disconnect()
        {
            Cleanup();
        }

        #endregion

        #region Post - Used to send a message to the remote side.

        /// <summary>Used to send a message to the remote host.</summary>
        public void Post(
            // The data to send.
            byte[] message)
        {
            G2Debug.Assert(Thread.CurrentThread != receiveThread);

            // The connection cannot send messages once it is closed
            if (!connected)
                throw new ConnectionException("Post attempted on a disconnected Connection");

            lock(sendLockObj)
                sendQueue.Enqueue(message);

            sendQueueSemaphore.Release();
        }

        #endregion

        #region Property: Remote End Point

        /// <returns>The local port used by the socket.</returns>
        public int LocalPort { get { return localPort; } }

        /// <returns>The IP address of the remote host.</returns>
        public IPAddress RemoteAddress { get { return remoteAddress; } }

        /// <returns>The TCP port used by the remote host.</returns>
        public int RemotePort { get { return remotePort; } }

        /// <return>The remote host name, usually a DNS name.</return>
        public string RemoteHostName { get { return remoteHostName; } }
        #endregion

        #region Event Pump and Parser

        /// <summary>Thread function for the receive thread.  Pulls data from the socket and invokes the parser on each new complete message.</summary>
        private void ReceiveThreadFunc()
        {
            try
            {
                while (true)
                {
                    // Preallocate a small work buffer
                    var workBuffer = new byte[512 * 4];

                    // Read data from the socket
                    int dataLength;
                    try
                    {
                        // Read the data length
                        if (!ReceiveInt32(workBuffer, out dataLength))
                            return;
                        if (dataLength < 0)
                        {
                            PrintWarning(string.Format("Invalid message length {0}", dataLength));
                            return;
                        }

                        // Read the packet from the socket, growing the buffer as data arrives
                        if (!ReceiveMessageData(ref workBuffer, dataLength))
                        {
                            PrintWarning("Unexpected incomplete message");
                            return;
                        }
                    }
                    catch (SocketException e)
                    {
                        PrintWarning(string.Format("Unexpected socket exception on Receive(): {0}\nError code: {1}\nStack trace: {2}", e.Message, e.ErrorCode, e.StackTrace));
                        return;
                    }
                    catch (ObjectDisposedException e)
                    {
                        // We expect this exception when closing the socket on our side while reading it
                        PrintWarning(string.Format("Connection was forcefully closed while reading : {0}", e.Message));
                        return;
                    }

                    Singleton<RemoteCallManager>.Instance.ReceiveMessage(this, workBuffer, dataLength);
                }
            }
            finally
            {
                lock (disconnectLockObj)
                {
                    connected = false;
                    // Connection has been lost, notify about remote end disconnect
                    if (disconnected != null)
                        disconnected();
                }
                receiveThreadEnded.Set();
            }
        }

        /// <summary>Thread function to send out messages as they are queued, avoids need to lock the send function.</summary>
        private void SendThreadFunc()
        {
            var waitHandles = new WaitHandle[] { sendStopEvent, sendQueueSemaphore };
            while (WaitHandle.WaitAny(waitHandles) != 0)
            {
                byte[] message;
                lock (sendLockObj)
                    message = sendQueue.Dequeue();

                // Attempt to send the data out
                try
                {
                    socket.Send(BitConverter.GetBytes(message.Length));
                    socket.Send(message);
                }
                catch (SocketException e)
                {
                    PrintWarning(string.Format("Unexpected socket exception on Send(): {0}\nError code: {1}\nStack trace: {2}", e.Message, e.ErrorCode, e.StackTrace));
                    break;
                }
                catch (ObjectDisposedException e)
                {
                    PrintWarning(string.Format("Socket was unexpectedly closed : {0}", e.Message));
                    break;
                }
            }
            sendThreadEnded.Set();
        }

        /// <summary>Reads an integer from the socket.</summary>
        /// <returns>True if the integer was successfully read, false otherwise.</returns>
        private bool ReceiveInt32(byte[] workBuffer, out int readValue)
        {
            if (!ReceiveData(workBuffer, 4))
            {
                readValue = 0;
                return false;
            }

            readValue = BitConverter.ToInt32(workBuffer, 0);
            return true;
        }

        /// <summary>Reads a full message from the socket, enlarging the buffer only as data is actually received.</summary>
        /// <returns>True if all of the data was successfully read, false otherwise.</returns>
        private bool ReceiveMessageData(ref byte[] workBuffer, int totalDataToReceive)
        {
            int dataReceived = 0;

            while (dataReceived != totalDataToReceive)
            {
                if (dataReceived == workBuffer.Length)
                    Array.Resize(ref workBuffer, (int)Math.Min((long)workBuffer.Length * 2, totalDataToReceive));

                int chunk = Math.Min(totalDataToReceive, workBuffer.Length) - dataReceived;
                int r = socket.Receive(workBuffer, dataReceived, chunk, SocketFlags.None);
                if (r == 0)
                    return false;
                dataReceived += r;
            }

            return true;
        }

        /// <summary>Reads the full amount of data requested from the socket.</summary>
        /// <returns>True if all of the data was successfully read, false otherwise.</returns>
        private bool ReceiveData(byte[] workBuffer, int totalDataToReceive)
        {
            int dataReceived = 0;

            while (dataReceived != totalDataToReceive)
            {
                int r = socket.Receive(workBuffer, dataReceived, totalDataToReceive - dataReceived, SocketFlags.None);
                if (r == 0)
                    return false;
                dataReceived += r;
            }

            return true;
        }

        #endregion

        #region Private - Helpers

        private void Cleanup()
        {
            lock (cleanupLockObj)
            {
                if (isClean)
                {
                    return;
                }

                connected = false;

                sendStopEvent.Set();

                try
                {
                    if (socket != null)
                        socket.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException e)
                {
                    PrintWarning(string.Format("Shutdown of socket failed: {0}", e));
                }

                if (receiveThread != null && !receiveThreadEnded.WaitOne(TimeSpan.FromSeconds(1)))
                {
                    PrintWarning(string.Format("Unable to close connection receiver thread"));
                }

                if (sendThread != null && !sendThreadEnded.WaitOne(TimeSpan.FromSeconds(1)))
                {
                    PrintWarning(string.Format("Unable to close connection send thread"));
                }

                try
                {
                    if (socket != null)
                        socket.Close();
                }
                catch (SocketException e)
                {
                    PrintWarning(string.Format("Closing socket failed: {0}", e));
                }
                
                isClean = true;
            }
        }

        private void PrintWarning(string warning)
        {
            TraceSink.TraceWarning("Connection", "{0}:{1}: {2}", remoteHostName, remotePort, warning);
        }

        #endregion

        #region Private - Data

        private readonly object disconnectLockObj = new object();
        private Thread receiveThread;
        private readonly Socket socket;
        private readonly IPAddress remoteAddress = new IPAddress(0);
        private readonly int remotePort = -1;
        private readonly int localPort = -1;
        private readonly string remoteHostName;
        private readonly object cleanupLockObj = false;
        private volatile bool connected;
        private bool isClean;

        private readonly object sendLockObj = new object();
        private Thread sendThread;
        private readonly Queue<byte[]> sendQueue = new Queue<byte[]>();
        private readonly Semaphore sendQueueSemaphore = new Semaphore(0, int.MaxValue);
        private readonly ManualResetEvent sendStopEvent = new ManualResetEvent(false);

        /// <summary>
        /// Set as each thread function ends; Cleanup waits for these rather than joining the
        /// threads, as Mono can crash (SIGSEGV) joining a thread that is ending at that moment.
        /// </summary>
        private readonly ManualResetEvent receiveThreadEnded = new ManualResetEvent(false);
        private readonly ManualResetEvent sendThreadEnded = new ManualResetEvent(false);

        #endregion
    }
}
