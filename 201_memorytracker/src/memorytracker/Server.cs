/*
 * Listens on TCP for a monitored application, reads its handshake, then decodes its binary stream
 * of allocation, deallocation and command packets into event objects queued for the Processor.
 * Start opens the listener and then starts the processor. Each accepted connection is handled in
 * the accept callback, which reads the handshake, queues a ProcessInfoEvent and starts a receiver
 * thread that loops until stopStreaming is set or the socket fails. Every packet begins with a
 * 64-bit header whose low two bits pick the packet type; command packets hold a command type in
 * the next six bits and often a payload length in the bits above. Stop raises the flags, closes
 * the listener and socket so blocking calls end, waits for the receiver thread and then stops the
 * processor.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

using Microsoft.Win32;

namespace memorytracker
{
	/// <summary>
	/// Parser and Processor are created together in the constructor, and every decoded event
	/// reaches the Processor through AtomicAppendToEventsQueue.
	/// </summary>
	public sealed class Server
	{
		public const int DEFAULT_LISTENER_PORT_NUMBER = 15400;

		const bool INCLUDE_HISTORY = true;

		// protocol spec:
		// bits 0:1		packet type
		// bits 2:7		command type
		// bits 8:63	command data
		const int		STACKSIZE_BITS	= 7;
		/// <summary>
		/// A shift of 57 keeps the top 7 bits of an Allocation packet's third word, so the stack
		/// depth is 0 to 127 frames; for example, a word of 0x0600000000000000 gives 3.
		/// </summary>
		const int		STACKSIZE_SHIFT	= 64 - STACKSIZE_BITS;
		const ulong		STACKSIZE_MASK	= 0xFE00000000000000UL;

		const int		PACKET_TYPE_BITS	= 2;
		/// <summary>
		/// The low two bits of every header select the PacketType; for allocation and deallocation
		/// packets the remaining bits are the address, so these two bits are cleared before use.
		/// </summary>
		const ulong		PACKET_TYPE_MASK	= 0x3UL;

		const int		COMMAND_TYPE_BITS	= 6;
		const ulong		COMMAND_TYPE_MASK	= 0x3FUL;  // always first after the packet type

		/// <summary>
		/// The client sends this marker first. If the host-order value, byte-swapped, equals this
		/// constant, the client's byte order differs and swapEndian is set.
		/// </summary>
		const uint		SWAP_ENDIAN_CONSTANT = 0xDEADBEEF;

		/// <summary>
		/// Set only by Stop. It tells the accept callback not to re-arm and tells the receiver
		/// thread not to report a disconnect; it is volatile because different threads write and
		/// read it.
		/// </summary>
		volatile bool quit;
		/// <summary>
		/// Checked once per receiver loop iteration; a thread blocked inside Receive wakes only
		/// when Stop closes the socket.
		/// </summary>
		volatile bool stopStreaming;

		IMemoryTrackerContext context;
		Processor processor;
		Parser parser;

		/// <summary>
		/// Becomes true once a connection has been served or the listener failed to start; after
		/// that, a new connection needs context.AllowReset and triggers a ResetEvent, and
		/// SetCustomSymbolPath warns.
		/// </summary>
		bool running;
		Thread streamerThread;

		TcpListener listener;
		Socket streamSocket;
		/// <summary>
		/// Decided per connection during the handshake, before the receiver thread starts, and read
		/// by each Read/Parse helper.
		/// </summary>
		bool swapEndian;
		bool sizeinmb = false;
		bool offline;

		readonly int listenerPortNumber;
		/// <summary>
		/// The most recently queued event, used only as context in the unknown-message failure
		/// text.
		/// </summary>
		object lastReceivedEvent;

		public Server(IMemoryTrackerContext context, DomainStatistics domainStatistics, int listenerPortNumber, ProcessorStartupOptions processorStartupOptions)
		{
			this.context	= context;
			this.listenerPortNumber = listenerPortNumber;

			stopStreaming = false;
			quit = false;

			// The parser is created first because the processor takes it. The processor also
			// receives this server and a DefaultAllocationCategorizer over the same
			// domainStatistics, but it does not start until Start.
			parser	= new Parser(context);
			processor = new Processor(this, parser, processorStartupOptions, domainStatistics, new DefaultAllocationCategorizer(domainStatistics, ScopeMode.None), context);
		}

		/// <summary>
		/// Starts the memorytracking server, listining for a connecting from a remote client
		/// </summary>
		public void Start()
		{
			// The listener comes up before the processor starts; if listening fails, the instance
			// is marked offline and the processor still starts.
			StartListeningForIncomingConnections();

			processor.Start();
		}

		/// <summary>
		/// Whether this instance is offline (i.e. waiting for a remote client to connect)
		/// </summary>
		public bool IsOffline {
			get {
				return offline;
			}
		}

		/// <summary>
		/// The processor is responsible for processing incoming memory tracker events
		/// </summary>
		public IProcessor Processor {
			get {
				return this.processor;
			}
		}

		public string RemoteAddress {
			get {
				// Meaningful only after a client has connected, because streamSocket stays null
				// until OnIncomingConnection assigns it.
				return streamSocket.RemoteEndPoint.ToString();
			}
		}

		internal bool IsSizeInMB {
			get {
				return sizeinmb;
			}
		}

		/// <summary>
		/// Stops the processor if it is running, disconnecting any connections in the process
		/// </summary>
		public void Stop()
		{
			// Both flags are raised before anything is closed, so the exceptions those closes
			// cause on other threads are treated as a requested shutdown rather than reported as a
			// disconnect.
			this.quit			= true;
			this.stopStreaming	= true;

			// Stopping the listener makes a pending EndAcceptSocket throw ObjectDisposedException,
			// which the accept callback expects when quit is set.
			listener.Stop();
			if (streamSocket != null) {
				// Closing the socket breaks the receiver thread out of a blocking Receive; without
				// this, the Join below would wait until the client sent more data.
				streamSocket.Close();
			}

			if (streamerThread != null) {
				streamerThread.Join();
			}

			// The processor stops last, after the receiver thread can no longer append events.
			processor.Stop();
		}

		/// <summary>
		/// Sets a custom path for symbols. Must call before connecting to the engine.
		/// </summary>
		/// <param name="path">the path to the user .pdb file</param>
		public void SetCustomSymbolPath(string path)
		{
			// The path is stored on the parser even when running is set; the box below only warns.
			parser.UserSymbolPath = path;

			if(running)
			{
				System.Windows.Forms.MessageBox.Show(
					"Symbol path must be set BEFORE connecting to the engine.\n" +
					"Path ignored!",
					"Path ignored",
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Warning,
					System.Windows.Forms.MessageBoxDefaultButton.Button1);
			}
		}

		void StartListeningForIncomingConnections()
		{
			try {
				// Binds all local interfaces on listenerPortNumber. Any exception here, in Start
				// or in BeginAcceptSocket leaves the server offline with running set and no accept
				// pending.
				listener = new TcpListener(new IPEndPoint(IPAddress.Any, listenerPortNumber));
				listener.Start();
				listener.BeginAcceptSocket(OnIncomingConnection, null);
			} catch (Exception) {
				context.SetTitle("OFFLINE");
				context.SetStatusMessage("OFFLINE");
				offline = true;

				running = true;
			}
		}

		/// <summary>
		/// The accept callback, run by the socket layer on a pool thread. It performs the whole
		/// handshake synchronously before handing the socket to a dedicated receiver thread.
		/// </summary>
		void OnIncomingConnection(IAsyncResult asyncResult)
		{
			// Get the socket that handles the client.
			Socket s;

			try {
				s = listener.EndAcceptSocket(asyncResult);
			} catch (ObjectDisposedException) {
				// Expected if Stop() was called quickly.
				G2Debug.Assert(quit);
				return;
			}

			if (!quit) {
				// Re-arming at once keeps accepting while this client is served, so a later client
				// can still arrive and is either closed or causes a reset.
				listener.BeginAcceptSocket(OnIncomingConnection, null);
			}

			// Just in case they specified the custom convert file, but then turned on the listen
			if (parser.UserSymbolPath != "") {
				System.Windows.Forms.MessageBox.Show(
					"Custom custom symbol file has been set. Please remember that results will be incorrect if the executable and symbol file mismatch.",
					"Warning", System.Windows.Forms.MessageBoxButtons.OK);
			}

			// A later connection is refused when the context disallows reset; otherwise a
			// ResetEvent is queued ahead of the new ProcessInfoEvent so the processor sees the
			// reset first.
			if (running) {
				if (!context.AllowReset) {
					s.Close();
					return;
				}
				AtomicAppendToEventsQueue(new ResetEvent());
			}

			// We've starting serving now. Anything more after this means we should ignore.
			running = true;

			// Kept so that Stop can close it and RemoteAddress can report its peer.
			streamSocket = s;

			// Receive size of packet and then the packet.
			byte[] temporaryReceiveBuffer = new byte[128 * 1024];

			// Determine endianness - start off big to compare to 0xDEADBEEF.
			ReceiveAll(s, temporaryReceiveBuffer, 4);
			// Read in host byte order. Byte-swapping it and matching SWAP_ENDIAN_CONSTANT shows
			// the client uses the other order; any other value leaves swapEndian false.
			UInt32 endianness = BitConverter.ToUInt32(temporaryReceiveBuffer, 0);
			if (SwapEndian(endianness) == SWAP_ENDIAN_CONSTANT) {
				swapEndian = true;
			} else {
				swapEndian = false;
			}

			// Now parse actual data.
			UInt32 processId	= ReadUInt32(s, temporaryReceiveBuffer);
			UInt32 ticksPerSecond = ReadUInt32(s, temporaryReceiveBuffer);

			UInt64 platformSize = ReadUInt64(s, temporaryReceiveBuffer);
			// Lengths are cast to Int32 and read into the 128 KB buffer, so each string must fit
			// in it.
			ReceiveAll(s, temporaryReceiveBuffer, (Int32) platformSize);
			string platform = Encoding.ASCII.GetString(temporaryReceiveBuffer, 0, (Int32) platformSize);

			UInt64 moduleListSize = ReadUInt64(s, temporaryReceiveBuffer);
			ReceiveAll(s, temporaryReceiveBuffer, (Int32) moduleListSize);
			// Modules arrive newline-separated and empty entries are dropped, so "a\n\nb\n" yields
			// two modules.
			string[] modules = Encoding.ASCII.GetString(temporaryReceiveBuffer, 0, (Int32) moduleListSize).Split(new char[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);

			context.SetTitle(string.Format("{0} at {1}", platform, s.RemoteEndPoint.ToString()));

			ProcessInfoEvent processInfo = new ProcessInfoEvent();
			processInfo.processId		= processId;
			processInfo.ticksPerSecond	= ticksPerSecond;
			processInfo.platform		= platform;
			processInfo.modules			= modules;

			// Queued before the receiver thread starts, so the processor gets the process info
			// before any other event from this connection.
			AtomicAppendToEventsQueue(processInfo);

			streamerThread = new Thread(ReceiveMessagesFromMonitoredApplication);
			streamerThread.Name = "ReceiverThread";
			streamerThread.Start(s);
		}

		#region Receiving of FFI packets.

		UInt16 ReadUInt16(Socket connection, byte[] buffer)
		{
			ReceiveAll(connection, buffer, 2);
			if (swapEndian) {
				Array.Reverse(buffer, 0, 2);
			}
			return BitConverter.ToUInt16(buffer, 0);
		}

		/// <summary>
		/// A blocking read of exactly 4 bytes into the start of buffer, byte-swapped when
		/// swapEndian is set; whatever the buffer held there before is overwritten.
		/// </summary>
		UInt32 ReadUInt32(Socket connection, byte[] buffer)
		{
			ReceiveAll(connection, buffer, 4);
			UInt32 r = BitConverter.ToUInt32(buffer, 0);
			return Swap(r);
		}

		UInt64 ReadUInt64(Socket connection, byte[] buffer)
		{
			ReceiveAll(connection, buffer, 8);
			UInt64 r = BitConverter.ToUInt64(buffer, 0);
			return Swap(r);
		}

		/// <summary>
		/// Unlike the 32- and 64-bit parsers, this reverses the bytes inside buffer itself before
		/// converting, which changes the buffer but gives the same result. offset advances by 2 in
		/// either byte order.
		/// </summary>
		UInt16 ParseUInt16(byte[] buffer, ref int offset)
		{
			if (swapEndian) {
				Array.Reverse(buffer, offset, 2);
			}
			UInt16 r = BitConverter.ToUInt16(buffer, offset);
			offset += 2;
			return r;
		}

		/// <summary>
		/// Converts at offset in host order, advances offset by 4, then applies Swap; the caller
		/// must already have received these bytes into buffer.
		/// </summary>
		UInt32 ParseUInt32(byte[] buffer, ref int offset)
		{
			UInt32 r = BitConverter.ToUInt32(buffer, offset);
			offset += 4;
			return Swap(r);
		}

		UInt64 ParseUInt64(byte[] buffer, ref int offset)
		{
			UInt64 r = BitConverter.ToUInt64(buffer, offset);
			offset += 8;
			return Swap(r);
		}

		/// <summary>
		/// Socket.Receive may return fewer bytes than asked, so this loops until size bytes fill
		/// buffer from index 0. A return of 0 means the peer closed the connection and becomes a
		/// SocketException, which the receiver loop catches. A size of 0 returns at once.
		/// </summary>
		static void ReceiveAll(Socket connection, byte[] buffer, int size)
		{
			int offset = 0;
			while (offset < size) {
				int received = connection.Receive(buffer, offset, size - offset, SocketFlags.None);
				if (received == 0) {
					// The monitored application closed the connection.
					throw new SocketException((int) SocketError.ConnectionReset);
				}
				offset += received;
			}
		}

		/// <summary>
		/// Reads one byte per Receive until a zero byte arrives, mapping each byte straight to a
		/// char and leaving out the terminator; it blocks until the terminator comes.
		/// </summary>
		static string ReadString(Socket connection, byte[] buffer)
		{
			StringBuilder stringBuilder = new StringBuilder();
			while (true) {
				ReceiveAll(connection, buffer, 1);
				char c = (char) buffer[0];
				if (c == '\0') {
					break;
				}
				stringBuilder.Append(c);
			}
			return stringBuilder.ToString();
		}

		void ReceiveMessagesFromMonitoredApplication2(object o)
		{
			Socket connection = (Socket) o;

			// Buffer we receive into.
			const int	receiveBufferSize = 32 * 1024;
			const ulong	receiveBlockSize = 1024 * 1024;
			byte[] data = new byte[receiveBufferSize];

			connection.Blocking = false;
			connection.ReceiveBufferSize = 512 * 1024;

			try {
				ulong receivedSize = 0;
				ulong nextBlock = receiveBlockSize;

				while (!this.stopStreaming) {
					int receivedThisIteration = 0;

					while (connection.Available > 0 && receivedThisIteration < receiveBufferSize) {
						int requested = (int) receiveBufferSize - receivedThisIteration;
						int available = connection.Available;
						int toreceive = Math.Min(requested, available);
						int read = connection.Receive(data, receivedThisIteration, toreceive, SocketFlags.None);
						receivedThisIteration += read;
					}

					receivedSize += (ulong) receivedThisIteration;
					if (receivedSize >= nextBlock) {
						context.SetReceived(0, receivedSize);
						nextBlock += receiveBlockSize;
					}

					Thread.Sleep(1);
				}
			} catch (SocketException) {
				if (!quit) {
					context.SetStatusMessage("client disconnected");
					context.SetTitle("");
				}
			} catch (ObjectDisposedException) {
				if (!quit) {
					context.SetStatusMessage("client disconnected");
					context.SetTitle("");
				}
			}
		}

		/// <summary>
		/// The receiver thread body. Each iteration reads one 8-byte header, dispatches on its
		/// packet type, reads the payload that type defines and queues one event. Both caught
		/// exception types end the thread, and they update the UI only when no stop was requested.
		/// </summary>
		void ReceiveMessagesFromMonitoredApplication(object o)
		{
			Socket connection = (Socket)o;

			// Buffer we receive into.
			const int	receiveBufferSize = 32 * 1024;
			byte[]		data = new byte[receiveBufferSize];
			// A shared empty stack passed to GetCanonicalStackInstance for events that carry no
			// frames.
			ulong[]		noStack = new ulong[0];

			// Determine endianness, write packets.
			int currentOffset = 0;

			// This only enlarges the OS receive buffer; reads stay blocking through ReceiveAll.
			connection.ReceiveBufferSize = 512 * 1024;

			// A sequence number for each allocation on this connection, counted from 0 in arrival
			// order.
			ulong allocationNumber = 0;

			try {
				int totalEventsProcessed = 0;
				// Counts header and payload bytes as they are decoded; together with
				// totalEventsProcessed it goes to context.SetReceived every 5000 packets.
				ulong totalBytesProcessed = 0;

				while (!stopStreaming) {
					ulong header = ReadUInt64(connection, data);
					totalBytesProcessed += 8;
					PacketType packetType = (PacketType) (header & PACKET_TYPE_MASK);
				switch (packetType)
				{
					case PacketType.Allocation:
						{
							AllocationEvent allocation = new AllocationEvent();
							// The address is the header with its two type bits cleared, so headers
							// 0x7F0012340003 and 0x7F0012340000 give the same address.
							allocation.address = header & ~PACKET_TYPE_MASK;
							allocation.number = allocationNumber++;
							// A fixed 20-byte payload: threadID (4), size (8) and a word whose top
							// 7 bits are the stack depth; the frames follow as 8-byte values.
							ReceiveAll(connection, data, 20);
							currentOffset = 0;
							allocation.threadID = ParseUInt32(data, ref currentOffset);
							allocation.size = ParseUInt64(data, ref currentOffset);

							UInt64 allocationWord = ParseUInt64(data, ref currentOffset);
							UInt32 stackSize = (UInt32) (allocationWord >> STACKSIZE_SHIFT);
							if (stackSize > 0) {
								ulong[] stack = new ulong[stackSize];
								// At most 127 frames, or 1016 bytes, which fits in the 32 KB
								// buffer; the buffer is reused from offset 0.
								ReceiveAll(connection, data, 8 * (int) stackSize);
								currentOffset = 0;
								for (int s = 0; s < stackSize; ++s) {
									stack[s] = ParseUInt64(data, ref currentOffset);
								}
								// The event keeps the instance that GetCanonicalStackInstance
								// returns, not the local array.
								allocation.stack = processor.GetCanonicalStackInstance(stack);
							} else {
								allocation.stack = processor.GetCanonicalStackInstance(noStack);
							}
							// Counts the 20 payload bytes plus 8 per frame, so three frames give
							// 20 + 24 = 44; the header was counted already.
							totalBytesProcessed += 20 + 8 * stackSize;

							AtomicAppendToEventsQueue(allocation);
						}
						break;

					case PacketType.AllocationEx:
						{
							// Same layout as the regular alloc packet, except we also have header, footer and alignment.
							AllocationEvent allocation = new AllocationEvent();
							allocation.address = header & ~PACKET_TYPE_MASK;
							allocation.number = allocationNumber++;
							// The same 20 bytes split differently: threadID (4), size (8), then
							// four 16-bit fields for headerSize, footerSize, alignment and stack
							// depth.
							ReceiveAll(connection, data, 20);
							currentOffset = 0;
							allocation.threadID = ParseUInt32(data, ref currentOffset);
							allocation.size = ParseUInt64(data, ref currentOffset);
							allocation.headerSize = ParseUInt16(data, ref currentOffset);
							allocation.footerSize = ParseUInt16(data, ref currentOffset);
							allocation.alignment = ParseUInt16(data, ref currentOffset);
							UInt32 stackSize = ParseUInt16(data, ref currentOffset);
							if (stackSize > 0) {
								ulong[] stack = new ulong[stackSize];
								ReceiveAll(connection, data, 8 * (int) stackSize);
								currentOffset = 0;
								for (int s = 0; s < stackSize; ++s) {
									stack[s] = ParseUInt64(data, ref currentOffset);
								}
								allocation.stack = processor.GetCanonicalStackInstance(stack);
							} else {
								allocation.stack = processor.GetCanonicalStackInstance(noStack);
							}
							totalBytesProcessed += 20 + 8 * stackSize;

							AtomicAppendToEventsQueue(allocation);
						}
						break;
					case PacketType.Deallocation:
						{
							DeallocationEvent deallocation = new DeallocationEvent();
							deallocation.address = header & ~PACKET_TYPE_MASK;
							// Only a 4-byte thread ID follows; the address comes from the header,
							// as for allocations.
							deallocation.threadID = ReadUInt32(connection, data);
							totalBytesProcessed += 4;

							AtomicAppendToEventsQueue(deallocation);
						}
						break;
					case PacketType.Command:
						{
							// Bits 2 to 7 of the header hold the CommandType, and many commands
							// use bits 8 and up as a payload length.
							CommandType commandType = (CommandType) ((header >> 2) & COMMAND_TYPE_MASK);
							switch (commandType)
							{
								case CommandType.ThreadName:
									{
									// The name length is header bits 8 to 63; the payload is a
									// 4-byte thread ID followed by that many ASCII bytes.
									UInt32 threadNameSize = (UInt32) (header >> 8);
									ThreadNameEvent threadNameEvent = new ThreadNameEvent();
									threadNameEvent.threadID = ReadUInt32(connection, data);
									ReceiveAll(connection, data, (Int32) threadNameSize);
									threadNameEvent.threadName = Encoding.ASCII.GetString(data, 0, (Int32) threadNameSize);
									totalBytesProcessed += 4 + threadNameSize;
									AtomicAppendToEventsQueue(threadNameEvent);
									}
									break;
								case CommandType.Available:
									{
									// Unlike most commands, the count comes from the payload: a
									// 4-byte count, then that many 8-byte values, so three values
									// take 4 + 24 bytes.
									UInt32 statsSize = ReadUInt32(connection, data);
									AvailableEvent availableEvent = new AvailableEvent();
									availableEvent.freeMemory = new UInt64[statsSize];
									ReceiveAll(connection, data, (Int32) statsSize * 8);
									currentOffset = 0;
									for (UInt32 i = 0; i < statsSize; ++i) {
										availableEvent.freeMemory[i] = ParseUInt64(data, ref currentOffset);
									}
									totalBytesProcessed += 4 + statsSize * 8;
									AtomicAppendToEventsQueue(availableEvent);
									}
									break;
								case CommandType.SaveSnapshot:
									{
									UInt32 fnameSize = (UInt32) (header >> 8);
									ReceiveAll(connection, data, (Int32) fnameSize);
									string fname = Encoding.ASCII.GetString(data, 0, (Int32) fnameSize);
									totalBytesProcessed += fnameSize;

									// The client's file name gets its extension replaced, so
									// "dump.bin" becomes "dump.mtsnapshot.gz".
									SaveSnapshotEvent saveSnapshotEvent = new SaveSnapshotEvent(Path.ChangeExtension(fname, "mtsnapshot.gz"), false);
									AtomicAppendToEventsQueue(saveSnapshotEvent);
									}
									break;
								case CommandType.PushScopeRid:
									{

									// Fixed 12 bytes: a thread ID (4) followed by the rid (8).
									ReceiveAll(connection, data, 12);
									currentOffset = 0;

									PushScopeRidEvent pushScopeRidEvent = new PushScopeRidEvent();
									pushScopeRidEvent.threadID = ParseUInt32(data, ref currentOffset);
									pushScopeRidEvent.rid = ParseUInt64(data, ref currentOffset);
									totalBytesProcessed += 12;
									AtomicAppendToEventsQueue(pushScopeRidEvent);
									}
									break;
								case CommandType.PushScope:
									{
									UInt32 scopeNameSize = (UInt32) (header >> 8);
									PushScopeEvent pushScopeEvent = new PushScopeEvent();
									pushScopeEvent.threadID		= ReadUInt32(connection, data);
									ReceiveAll(connection, data, (Int32) scopeNameSize);
									pushScopeEvent.scopeName = Encoding.ASCII.GetString(data, 0, (Int32) scopeNameSize);
									totalBytesProcessed += 4 + scopeNameSize;
									AtomicAppendToEventsQueue(pushScopeEvent);
									}
									break;
								case CommandType.PopScope:
									{
									PopScopeEvent popScopeEvent = new PopScopeEvent();
									popScopeEvent.threadID		= ReadUInt32(connection, data);
									totalBytesProcessed += 4;
									AtomicAppendToEventsQueue(popScopeEvent);
									}
									break;
								case CommandType.AppState:
									{
									// The header packs two lengths: bits 24 and up give the key
									// length and bits 8 to 23 the value length. With 5 in the
									// upper field and 0x10 in the lower, a 5-byte key and then a
									// 16-byte value are read; no thread ID is sent.
									UInt32 keySize	= (UInt32) (header >> 24);
									UInt32 valueSize = (UInt32)((header >> 8) & 0xFFFF);

									AppStateEvent appStateEvent = new AppStateEvent();
									ReceiveAll(connection, data, (Int32) keySize);
									appStateEvent.key = Encoding.ASCII.GetString(data, 0, (Int32) keySize);
									// The value overwrites the key bytes in the buffer, which is
									// why the key string is decoded first.
									ReceiveAll(connection, data, (Int32) valueSize);
									appStateEvent.value = Encoding.ASCII.GetString(data, 0, (Int32) valueSize);
									totalBytesProcessed += keySize + valueSize;

									AtomicAppendToEventsQueue(appStateEvent);
									}
									break;
								case CommandType.FreeWithStack:
									{
										DeallocationEvent deallocation = new DeallocationEvent();
										// The depth is header bits 8 and up. The address (8),
										// thread ID (4) and all frames are read in one ReceiveAll,
										// so two frames need 12 + 16 = 28 bytes.
										UInt32 stackSize = (UInt32) (header >> 8);
										ReceiveAll(connection, data, 12 + (Int32) stackSize * 8);
										currentOffset = 0;
										deallocation.address = ParseUInt64(data, ref currentOffset);
										deallocation.threadID = ParseUInt32(data, ref currentOffset);
										if (stackSize > 0) {
											ulong[] stack = new ulong[stackSize];
											for (int s = 0; s < stackSize; ++s) {
												stack[s] = ParseUInt64(data, ref currentOffset);
											}
											deallocation.stack = processor.GetCanonicalStackInstance(stack);
										} else {
											deallocation.stack = processor.GetCanonicalStackInstance(noStack);
										}
										totalBytesProcessed += 12 + stackSize * 8;
										AtomicAppendToEventsQueue(deallocation);
									}
									break;
								case CommandType.NewModule:
									{
										// The info length is header bits 8 and up, and the text is
										// stored unsplit as moduleInfo.
										UInt32 infoSize = (UInt32)(header >> 8);
										NewModuleEvent newModule = new NewModuleEvent();
										ReceiveAll(connection, data, (Int32)infoSize);
										newModule.moduleInfo = Encoding.ASCII.GetString(data, 0, (Int32) infoSize);
										totalBytesProcessed += infoSize;
										AtomicAppendToEventsQueue(newModule);
									}
									break;
								case CommandType.LoadResource:
									{
										// Each resource command from here through
										// EndInstallingResource has the same 12-byte
										// thread-ID-plus-rid payload and differs only in the event
										// type queued.
										ReceiveAll(connection, data, 12);
										currentOffset = 0;
										LoadResourceEvent evt = new LoadResourceEvent();
										evt.threadId = ParseUInt32(data, ref currentOffset);
										evt.rid = ParseUInt64(data, ref currentOffset);
										totalBytesProcessed += 12;
										AtomicAppendToEventsQueue(evt);
									}
									break;
								case CommandType.UnloadResource:
									{
										ReceiveAll(connection, data, 12);
										currentOffset = 0;
										UnloadResourceEvent evt = new UnloadResourceEvent();
										evt.threadId = ParseUInt32(data, ref currentOffset);
										evt.rid = ParseUInt64(data, ref currentOffset);
										totalBytesProcessed += 12;
										AtomicAppendToEventsQueue(evt);
									}
									break;
								case CommandType.AddRefResource:
									{
										ReceiveAll(connection, data, 12);
										currentOffset = 0;
										AddRefResourceEvent evt = new AddRefResourceEvent();
										evt.threadId = ParseUInt32(data, ref currentOffset);
										evt.rid = ParseUInt64(data, ref currentOffset);
										totalBytesProcessed += 12;
										AtomicAppendToEventsQueue(evt);
									}
									break;
								case CommandType.ReleaseResource:
									{
										ReceiveAll(connection, data, 12);
										currentOffset = 0;
										ReleaseResourceEvent evt = new ReleaseResourceEvent();
										evt.threadId = ParseUInt32(data, ref currentOffset);
										evt.rid = ParseUInt64(data, ref currentOffset);
										totalBytesProcessed += 12;
										AtomicAppendToEventsQueue(evt);
									}
									break;
								case CommandType.HeaderAddRefResource:
									{
										ReceiveAll(connection, data, 12);
										currentOffset = 0;
										HeaderAddRefResourceEvent evt = new HeaderAddRefResourceEvent();
										evt.threadId = ParseUInt32(data, ref currentOffset);
										evt.rid = ParseUInt64(data, ref currentOffset);
										totalBytesProcessed += 12;
										AtomicAppendToEventsQueue(evt);
									}
									break;
								case CommandType.HeaderReleaseResource:
									{
										ReceiveAll(connection, data, 12);
										currentOffset = 0;
										HeaderReleaseResourceEvent evt = new HeaderReleaseResourceEvent();
										evt.threadId = ParseUInt32(data, ref currentOffset);
										evt.rid = ParseUInt64(data, ref currentOffset);
										totalBytesProcessed += 12;
										AtomicAppendToEventsQueue(evt);
									}
									break;
								case CommandType.BeginInstallingResource:
									{
										ReceiveAll(connection, data, 12);
										currentOffset = 0;
										BeginInstallingResourceEvent evt = new BeginInstallingResourceEvent();
										evt.threadId = ParseUInt32(data, ref currentOffset);
										evt.rid = ParseUInt64(data, ref currentOffset);
										totalBytesProcessed += 12;
										AtomicAppendToEventsQueue(evt);
									}
									break;
								case CommandType.EndInstallingResource:
									{
										ReceiveAll(connection, data, 12);
										currentOffset = 0;
										EndInstallingResourceEvent evt = new EndInstallingResourceEvent();
										evt.threadId = ParseUInt32(data, ref currentOffset);
										evt.rid = ParseUInt64(data, ref currentOffset);
										totalBytesProcessed += 12;
										AtomicAppendToEventsQueue(evt);
									}
									break;
								case CommandType.MemoryRange:
									{
										MemoryRangeEvent evt = new MemoryRangeEvent();
										// The name is zero-terminated rather than length-prefixed;
										// start, length and pageSize follow as three 8-byte
										// values.
										evt.name = ReadString(connection, data);
										ReceiveAll(connection, data, 24);
										currentOffset = 0;
										evt.start = ParseUInt64(data, ref currentOffset);
										evt.length = ParseUInt64(data, ref currentOffset);
										evt.pageSize = ParseUInt64(data, ref currentOffset);
										// The + 1 counts the terminator, which ReadString consumed
										// but did not keep.
										totalBytesProcessed += (ulong) evt.name.Length + 1 + 24;
										AtomicAppendToEventsQueue(evt);
									}
									break;
								case CommandType.NamedMarker:
									{
										NamedMarkerEvent evt = new NamedMarkerEvent();
										evt.name = ReadString(connection, data);
										totalBytesProcessed += (ulong) evt.name.Length + 1;
										AtomicAppendToEventsQueue(evt);
									}
									break;
								case CommandType.Commit:
									{
										// Commit and Decommit carry only start and length, 16
										// bytes in all, with no thread ID.
										ReceiveAll(connection, data, 16);
										currentOffset = 0;
										CommitEvent evt = new CommitEvent();
										evt.start = ParseUInt64(data, ref currentOffset);
										evt.length = ParseUInt64(data, ref currentOffset);
										totalBytesProcessed += 16;
										AtomicAppendToEventsQueue(evt);
									}
									break;
								case CommandType.Decommit:
									{
										ReceiveAll(connection, data, 16);
										currentOffset = 0;
										DecommitEvent evt = new DecommitEvent();
										evt.start = ParseUInt64(data, ref currentOffset);
										evt.length = ParseUInt64(data, ref currentOffset);
										totalBytesProcessed += 16;
										AtomicAppendToEventsQueue(evt);
									}
									break;
								default:
									// Reported through G2Debug.Fail; no payload is read and the
									// loop goes on to the next header.
									G2Debug.Fail(string.Format("Unknown command type received! {0}", commandType));
									break;
							}
							break;
						}
					default:
						// The raw header and the last queued event are formatted into the message
						// for diagnosis.
						G2Debug.Fail(string.Format("Unknown message received! header: {0:X16}. last received event: {1}", header, lastReceivedEvent));
						break;
				}

				// Progress goes to the context on every 5000th packet, and unknown packets count
				// too.
				if (++totalEventsProcessed % 5000 == 0) {
					context.SetReceived(totalEventsProcessed, totalBytesProcessed);
				}

				}
			} catch (SocketException) {
				// Reached when ReceiveAll sees the peer close or on any socket error; after Stop
				// sets quit, the UI is left alone.
				if (!quit) {
					context.SetStatusMessage("client disconnected");
					context.SetTitle("");
				}
			} catch (ObjectDisposedException) {
				// Thrown when Stop closes the socket while a read is pending.
				if (!quit) {
					context.SetStatusMessage("client disconnected");
					context.SetTitle("");
				}
			}
		}

		public void ToggleSizeInMB()
		{
			// Flips the flag read through IsSizeInMB; the stream decoding does not depend on it.
			sizeinmb = !sizeinmb;
		}
		#endregion

		#region Swapping endian

		/// <summary>
		/// Returns v unchanged unless the handshake found that the client's byte order differs.
		/// </summary>
		UInt64 Swap(UInt64 v)
		{
			if (!swapEndian) {
				return v;
			}
			return SwapEndian(v);
		}

		UInt32 Swap(UInt32 v)
		{
			if (!swapEndian) {
				return v;
			}
			return SwapEndian(v);
		}

		static UInt32 SwapEndian(UInt32 v)
		{
			// Moves each byte to its mirrored position, so 0x11223344 becomes 0x44332211. Shifting
			// a uint by 24 drops the other bytes, so those two terms need no mask.
			return (v << 24) | ((v & 0x0000FF00) << 8) | ((v & 0x00FF0000) >> 8) | ((v) >> 24);
		}

		static UInt64 SwapEndian(UInt64 v)
		{
			// Reverses the 8 bytes through an array; the result is the same whatever the host byte
			// order.
			byte[] foo = BitConverter.GetBytes(v);
			Array.Reverse(foo);
			return BitConverter.ToUInt64(foo, 0);
		}

		#endregion

		void AtomicAppendToEventsQueue(Object event_)
		{
			// Called from both the accept callback and the receiver thread; lastReceivedEvent is
			// read only for the unknown-message text.
			processor.IncomingEventQueue.AtomicAppendEvent(event_);
			lastReceivedEvent = event_;
		}
	}

}
