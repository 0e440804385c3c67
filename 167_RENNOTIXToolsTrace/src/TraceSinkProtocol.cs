/*
 * Constants shared by the trace sender and viewer: the byte-order mark that opens a connection,
 * the clear command, channel and banner texts, the 64 KiB packet limit, and the writer and reader
 * ports.
 */
namespace RENNOTIX.Tools.Trace
{
    public static class TraceSinkProtocol
    {
        public const uint BYTE_ORDER_MARK = 0xDEADBEEFu;
        public const string CLEAR_MESSAGE_COMMAND = "clear";
        public const string META_CHANNEL_NAME = "TCPTraceReceiver";
        public const string SIGN_OFF_BODY = "Connection closed.";
        public const string SIGN_ON_BODY = "Connection opened.";
        public const string TRACE_SINK_STARTUP_BODY = "=== TRACE SINK STARTED ===";

        public const int MAXIMUM_PACKET_SIZE = 64 * 1024;
        public const int WRITER_PORT = 15200;
        public const int READER_PORT = 15201;
    }
}
