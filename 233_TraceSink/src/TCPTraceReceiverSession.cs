using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using Thread = System.Threading.Thread;

namespace TraceSink
{
    /// <summary>
    /// One session per connected sender. Receives run on socket completion threads, while
    /// GetPendingPackets is called by the consumer, so each side guards its data with its own
    /// mutex.
    /// </summary>
    internal sealed class TCPTraceReceiverSession : IDisposable, IPacketQueue<string>
    {
        private const string CRASH_DUMP_FILENAME = "TraceSink_CrashDump.txt";
        private const int SOCKET_RECEIVE_BUFFER_LENGTH = 65536;
        private EndianSwapper endianSwapper = null;
        private readonly int id;

        private sealed class SocketData
        {
            public readonly object mutex = new object();
            public SocketAsyncEventArgs socketAsyncEventArgs = null;
            public Socket socket = null;
            public readonly byte[] socketReceiveBuffer = new byte[SOCKET_RECEIVE_BUFFER_LENGTH];
        }
        private readonly SocketData socketData = new SocketData();

        private sealed class PacketBufferData
        {
            public readonly object mutex = new object();
            public PacketQueueQueue<string> packetArrivalHub = null;
            public readonly List<string> packets = new List<string>();
        }
        private readonly PacketBufferData packetBuffer = new PacketBufferData();

        public TCPTraceReceiverSession(Socket socket, PacketQueueQueue<string> packetArrivalHub, int id)
        {
            socketData.socket = socket;
            packetBuffer.packetArrivalHub = packetArrivalHub;
            this.id = id;

            socketData.socketAsyncEventArgs = new SocketAsyncEventArgs();
            socketData.socketAsyncEventArgs.SetBuffer(socketData.socketReceiveBuffer, 0,
                socketData.socketReceiveBuffer.Length);
            socketData.socketAsyncEventArgs.Completed += OnSocketReceiveCompleted;
            ReceiveNext(socketData.socketAsyncEventArgs);
        }

        /// <summary>
        /// Starts the next receive into args. A receive that completes at once raises no Completed
        /// event, so its data is handed to the completion handler on the thread pool instead.
        /// </summary>
        private void ReceiveNext(SocketAsyncEventArgs args)
        {
            if (!socketData.socket.ReceiveAsync(args))
            {
                System.Threading.ThreadPool.QueueUserWorkItem(state => OnSocketReceiveCompleted(socketData.socket, args));
            }
        }

        public int ID { get { return id; } }

        public IEnumerable<string> GetPendingPackets()
        {
            List<string> retVal;
            lock (packetBuffer.mutex)
            {
                // Copies and clears under the lock, so packets added by the receive thread are
                // never lost between the copy and the Clear. The result is empty if nothing is
                // pending.
                retVal = new List<string>(packetBuffer.packets);
                packetBuffer.packets.Clear();
            }
            return retVal;
        }

        private void OnSocketReceiveCompleted(object sender, SocketAsyncEventArgs e)
        {
            // A zero length message means the endpoint has disconnected.
            if (e.BytesTransferred == 0 || e.SocketError != SocketError.Success)
            {
                SignalEndOfStream();                
                return;
            }

            int bufferStart = 0;
            // Leftover bytes from the previous receive sit at the front and the receive started
            // right after them, so valid data spans 0 to Offset + BytesTransferred. For example, 6
            // leftover bytes plus a 100-byte receive at offset 6 gives 106.
            int bufferLength = e.Offset + e.BytesTransferred;

            // We know the first value sent will tell us the endian-ness of
            // the sender. We can use the Endian-ness to setup our swapper.
            // The endianSwapper ensures that we interpret the lengths 
            // correctly.
            if (endianSwapper == null)
            {
                uint endianTag = BitConverter.ToUInt32(e.Buffer, e.Offset);
                // The tag is skipped so it is not parsed as a message header. This happens only on
                // the first receive, because endianSwapper is set from then on.
                bufferStart += sizeof(uint);
                bool senderIsLittleEndian = endianTag != 0xDEADBEEF;
                endianSwapper = new EndianSwapper(senderIsLittleEndian);
            }

            int messageEndIndex = ExtractMessages(e.Buffer, bufferStart, bufferLength);
            if (messageEndIndex < 0)
            {
                // A message header held a length that cannot be valid, so the
                // stream cannot be interpreted any further.
                SignalEndOfStream();
                return;
            }
            // Holding the mutex keeps Close from nulling the socket between this check and
            // ReceiveAsync below.
            lock (socketData.mutex)
            {
                // A null socket means Close already ran, so the receive is not rearmed.
                if (socketData.socket == null)
                {
                    SignalEndOfStream();
                    return;
                }

                // Copy any partial data at the end of the buffer the beginning. Otherwise just
                // tell it to receive at the beginning. Note that we always use the 
                // same socket receive buffer.
                int unprocessedBytes = bufferLength - messageEndIndex;
                // For example, with 65536 valid bytes and messageEndIndex 65530, 6 bytes move to
                // index 0 and the next receive fills offsets 6 to 65535.
                if (unprocessedBytes > 0)
                {
                    Array.Copy(e.Buffer, messageEndIndex, e.Buffer, 0, unprocessedBytes);
                    bufferLength = unprocessedBytes; // important to remember how much data was put at the beginning of the buffer!
                    int emptySpacePosition = bufferLength;
                    int emptySpaceLength = e.Buffer.Length - bufferLength;
                    // This is zero only when nothing was extracted from a full buffer, meaning one
                    // header plus its text exceeds 65536 bytes.
                    if (emptySpaceLength > 0)
                    {
                        e.SetBuffer(emptySpacePosition, emptySpaceLength);
                    }
                    else // not a lot of room after a copy - something is wrong, kill the socket
                    {
                        // There must be something wrong with the stream. The message
                        // length is longer than the socket receive length! Dump the
                        // buffer to a file.
                        string dumpText = Encoding.Default.GetString(e.Buffer).Replace("\n", Environment.NewLine);
                        using (StreamWriter writer = new StreamWriter(CRASH_DUMP_FILENAME))
                        {
                            writer.WriteLine("Receive buffer overflow occurred in TraceSink.exe on {0}. " +
                                "Contents of the buffer follows.", DateTime.Now);
                            writer.WriteLine("---------- BUFFER BEGIN ----------");
                            writer.Write(dumpText);
                            writer.WriteLine("---------- BUFFER END ----------");
                        }

                        SignalEndOfStream();
                        return;
                    }
                }
                else
                {
                    // Everything was consumed, so the next receive uses the whole buffer from the
                    // start.
                    e.SetBuffer(0, e.Buffer.Length);
                }

                // tell it to receive more data into the buffer
                ReceiveNext(e);
            }
        }

        public void Close()
        {
            lock (socketData.mutex)
            {
                DisposableUtil.DisposeAndNull(ref socketData.socket);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~TCPTraceReceiverSession()
        {
            Dispose(false);
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (socketData.mutex)
                {
                    // Close takes the same mutex, and C# locks are reentrant, so nesting is
                    // allowed.
                    Close();

                    if (socketData.socketAsyncEventArgs != null)
                    {
                        socketData.socketAsyncEventArgs.Completed -= OnSocketReceiveCompleted;
                        DisposableUtil.DisposeAndNull(ref socketData.socketAsyncEventArgs);
                    }
                }
            }
        }

        // Extracts as many messages from the buffer as it can.
        // Messages begin with length headers that are 4 bytes long.
        // The length of the message tells how long the following
        // text block is. After the text block is the next message.
        // In rare cases we don't the full 4 bytes of a message's length.
        // However, in practice this is a temporary condition. The
        // code won't be able to extract the message until it receives more
        // data from the socket.
        // The function returns the index of the char after the last char
        // in the last message. If there is leftover data at the end of the
        // buffer that can't becomes a message yet it will again be the first
        // data placed in the buffer when there is more data to read
        // from the socket.
        // If a message header holds a negative length the function returns -1.
        private int ExtractMessages(byte[] buffer, int bufferStart, int bufferLength)
        {
            int messageHeaderStart = bufferStart;
            while (true)
            {
                // make sure we have a message length header
                int messageHeaderEnd = messageHeaderStart + sizeof(Int32);
                // A partial header is left for the caller to move to the front of the buffer.
                if (messageHeaderEnd > bufferLength)
                {
                    // not enough space in the buffer for int aka Int32
                    return messageHeaderStart;
                }

                // extract message length header
                int messageTextLength = endianSwapper.Swap(BitConverter.ToInt32(buffer, messageHeaderStart));
                if (messageTextLength < 0)
                {
                    return -1;
                }

                // Comparing against the remaining byte count avoids the int overflow that
                // messageHeaderEnd + messageTextLength could hit with a huge length.
                if (messageTextLength > bufferLength - messageHeaderEnd)
                {
                    // not everything for the entire message is in the buffer. 
                    // try receiving again to get the rest
                    return messageHeaderStart;
                }
                int messageEndIndex = messageHeaderEnd + messageTextLength;

                // extract message text, may contain an exception attached to the end of it
                string messageTextAndException = Encoding.Default.GetString(buffer, messageHeaderEnd,
                    messageTextLength);

                AddPacketToBuffer(messageTextAndException);

                messageHeaderStart = messageEndIndex; // for next round
            }
        }

        private void AddPacketToBuffer(string messageText)
        {
            lock (packetBuffer.mutex)
            {
                packetBuffer.packets.Add(messageText);
                // The hub gets one entry per packet, but GetPendingPackets drains every packet at
                // once, so later entries may yield an empty list.
                packetBuffer.packetArrivalHub.Enqueue(this);
            }
        }

        private void SignalEndOfStream()
        {
            // A null packet is the end-of-stream marker, and consumers must treat it as a
            // disconnect.
            AddPacketToBuffer(null);
        }
    }
}
