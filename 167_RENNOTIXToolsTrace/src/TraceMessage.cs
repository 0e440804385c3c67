using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;

namespace RENNOTIX.Tools.Trace
{
    /// <summary>
    /// Immutable trace message. The TypeConverter attribute is what makes
    /// TypeDescriptor.GetConverter in SerializeToString return TraceMessageConverter.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof (TraceMessageConverter))]
    public class TraceMessage
    {
        /// <summary>
        /// All bits set means the message is not pinned to a board, and IsPinnedMessage tests
        /// against exactly this value. A disposed TraceMessageBoard also reports this ID.
        /// </summary>
        public const uint NO_BOARD_ID = 0xFFFFFFFFU;
        public const uint PERMANENT_BOARD_ID = 0x00000000U;

        public enum TraceLevel
        {
            Information,
            Warning,
            Error,
            Print,
            None,
            Debug
        }

        private const string SEPARATOR = "\t";
        /// <summary>
        /// A truncated packet ends in "...\n[END]". ParseBody therefore still finds "[END]", and
        /// the lost text shows up as "...".
        /// </summary>
        private const string TERMINATOR_STRING = "...\n[END]";
        /// <summary>
        /// Encoding.Default is the system ANSI code page on .NET Framework, so the sender and
        /// receiver must share it for the byte counts to match.
        /// </summary>
        private static readonly Encoding ENCODING = Encoding.Default;
        private static readonly byte[] TERMINATOR = ENCODING.GetBytes(TERMINATOR_STRING);

        private const int SHORT_BODY_LENGTH = 200;
        /// <summary>
        /// A single character, U+2026, so it takes one of the SHORT_BODY_LENGTH characters.
        /// </summary>
        private static readonly string SHORT_BODY_ELLIPSIS = char.ConvertFromUtf32(0x2026);

        /// <summary>
        /// The extension is stripped, so process names are compared against "TraceSink" and
        /// "TraceSink.vshost" without ".exe".
        /// </summary>
        private static readonly string TRACE_SINK_PROCESS_NAME = Path.GetFileNameWithoutExtension("TraceSink.exe");
        private static readonly string TRACE_SINK_DEBUG_PROCESS_NAME = Path.GetFileNameWithoutExtension("TraceSink.vshost.exe");
        private readonly string body;
        private readonly uint boardID;
        private readonly string channel;
        private readonly string command;
        private readonly string fileName;
        private readonly string hostName;
        private readonly int id;
        private readonly int line;
        private readonly int processId;
        private readonly string processName;
        private readonly string platformName;
        private readonly TraceLevel traceLevel;
        private readonly DateTime timeStamp;

        /// <summary>
        /// True if this message indicates there is a pinned message at
        /// a certain spot on the message board.
        /// </summary>
        [Browsable(false)]
        public bool IsPinnedMessage
        {
            get { return boardID != NO_BOARD_ID; }
        }

        /// <summary>
        /// True if this message is a command to clear a message board.
        /// </summary>
        [Browsable(false)]
        public bool IsClearCommand
        {
            get { return IsPinnedMessage && command == "clear"; }
        }

        /// <summary>
        /// True if this message indicates that a remote client has signed off.
        /// </summary>
        [Browsable(false)]
        public bool IsSignOffMessage
        {
            get { return channel == "TCPTraceReceiver" && body == "Connection closed."; }
        }

        /// <summary>
        /// True if this message indicates that a remote client has signed on.
        /// </summary>
        [Browsable(false)]
        public bool IsSignOnMessage
        {
            get { return channel == "TCPTraceReceiver" && body == "Connection opened."; }
        }

        /// <summary>
        /// True if this message indicates the start of the trace sink application.
        /// </summary>
        [Browsable(false)]
        public bool IsTraceSinkStartupMessage
        {
            get
            {
                // The comparison ignores case, but processName must be non-null.
                return body == "=== TRACE SINK STARTED ==="
                       && (processName.Equals(TRACE_SINK_PROCESS_NAME, StringComparison.OrdinalIgnoreCase)
                           || processName.Equals(TRACE_SINK_DEBUG_PROCESS_NAME, StringComparison.OrdinalIgnoreCase));
            }
        }

        [DisplayName("Time")]
        public DateTime TimeStamp
        {
            get { return timeStamp; }
        }

        public int ID
        {
            get { return id; }
        }

        [DisplayName("Board ID")]
        [Category("Advanced")]
        public uint BoardID
        {
            get { return boardID; }
        }

        [DisplayName("Process ID")]
        public int ProcessID
        {
            get { return processId; }
        }

        [DisplayName("Process name")]
        public string ProcessName
        {
            get { return processName; }
        }

        [DisplayName("Platform name")]
        [Category("Advanced")]
        public string PlatformName
        {
            get { return platformName; }
        }

        [Category("Advanced")]
        [DisplayName("Hostname")]
        public string HostName
        {
            get { return hostName; }
        }

        [Category("Advanced")]
        [DisplayName("File name")]
        public string FileName
        {
            get { return fileName; }
        }

        [Category("Advanced")]
        public int Line
        {
            get { return line; }
        }

        [DisplayName("Trace level")]
        public TraceLevel Level
        {
            get { return traceLevel; }
        }

        public string Channel
        {
            get { return channel; }
        }

        [Browsable(false)]
        public string Body
        {
            get { return body; }
        }

        [DisplayName("Body (abbr.)")]
        public string ShortBody
        {
            get
            {
                // Only the first SHORT_BODY_LENGTH characters are searched for a newline. A
                // newline at index 50 yields the first 50 characters. A 250-character body with no
                // early newline yields 199 characters plus the ellipsis, 200 in all.
                int newlineIndex = body.IndexOf('\n', 0, Math.Min(body.Length, SHORT_BODY_LENGTH));
                if (newlineIndex != -1)
                    return body.Substring(0, newlineIndex);

                if (body.Length <= SHORT_BODY_LENGTH)
                    return body;

                return body.Substring(0, SHORT_BODY_LENGTH - SHORT_BODY_ELLIPSIS.Length) + SHORT_BODY_ELLIPSIS;
            }
        }

        [Category("Advanced")]
        public string Command
        {
            get { return command; }
        }

        public TraceMessage(DateTime timeStamp, int id, uint boardID, string command,
            int processId, string processName, string platformName, string hostName, string fileName, int line,
            TraceLevel traceLevel, string channel, string body)
        {
            this.timeStamp = timeStamp;
            this.boardID = boardID;
            this.command = command;
            this.id = id;
            this.processId = processId;
            this.processName = processName;
            this.platformName = platformName;
            this.hostName = hostName;
            this.fileName = fileName;
            this.line = line;
            this.traceLevel = traceLevel;
            this.channel = channel;
            this.body = body;
        }

        /// <summary>
        /// Converts the format into a packet.
        /// </summary>
        /// <returns>The packet text.</returns>
        public string SerializeToString()
        {
            return SerializeToString(null);
        }

        /// <summary>
        /// Converts the format into a packet.
        /// </summary>
        /// <param name="context">The conversion context.</param>
        /// <returns>The packet text.</returns>
        public string SerializeToString(TraceMessageConverterContext context)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof (TraceMessage));
            // A null context writes the process fields inline. A non-null context leaves those six
            // lines empty for the receiver to fill.
            return converter.ConvertToString(context, CultureInfo.CurrentCulture, this);
        }

        /// <summary>
        /// Serializes the message into a buffer.
        /// </summary>
        /// <param name="buffer">The buffer to serialize into.</param>
        /// <param name="offset">The offset in the buffer.</param>
        /// <param name="context">The conversion context.</param>
        /// <returns>The actual consumed length of the buffer.</returns>
        public int SerializeToBytes(byte[] buffer, int offset, TraceMessageConverterContext context)
        {
            string packet = SerializeToString(context);

            // Encode the bytes.
            int bufferAvailLength = buffer.Length - offset;
            // The length check is in bytes, not characters, because with a multi-byte code page
            // the two can differ.
            int byteCount = ENCODING.GetByteCount(packet);
            if (byteCount > bufferAvailLength)
            {
                // When we overrun the buffer, we must truncate the message field, encode it and then leave an indicator that
                // we have truncated it so the receiver will know to discard the body.
                int truncatedByteCount = byteCount - bufferAvailLength + TERMINATOR.Length;
                // GetMaxCharCount gives at least as many characters as the bytes to shed, and
                // every character takes at least one byte. Dropping that many characters from the
                // end therefore frees enough room. Example: 120 bytes into 100 with a 9-byte
                // terminator means shedding at least 29 bytes, so at most 91 bytes plus 9 are
                // written. The cut removes the end tag along with the tail, and the terminator
                // replaces it. If the buffer cannot hold even the terminator, newCharCount goes
                // negative and GetBytes throws.
                int maxTruncatedCharCount = ENCODING.GetMaxCharCount(truncatedByteCount);
                int newCharCount = packet.Length - maxTruncatedCharCount;
                int consumedBytes = ENCODING.GetBytes(packet, 0, newCharCount, buffer, offset);
                Array.Copy(TERMINATOR, 0, buffer, consumedBytes + offset, TERMINATOR.Length);

                return consumedBytes + TERMINATOR.Length;
            }

            // Returns the number of bytes written, starting at offset.
            return ENCODING.GetBytes(packet, 0, packet.Length, buffer, offset);
        }

        public string ToChannelAndBodyString()
        {
            return Channel + SEPARATOR + Body;
        }

        public override string ToString()
        {
            string text;
            // Milliseconds are not zero-padded, so 5 ms prints as ".5" and 50 ms as ".50".
            text = timeStamp.ToLocalTime().ToLongTimeString() + "." + timeStamp.Millisecond;
            text += SEPARATOR + traceLevel;
            text += SEPARATOR + processName;
            text += SEPARATOR + channel;
            text += SEPARATOR + body;

            return text;
        }
    }
}
