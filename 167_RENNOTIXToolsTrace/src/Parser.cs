/*
 * Recognizes the tagged text packets that traces are serialized into and turns them back into
 * objects. A packet opens with [MESSAGE] or [CONTEXT_MESSAGE] and closes with [END].
 * ExtractFirstPacket cuts one packet out of a longer string, ParseType classifies a packet by its
 * opening tag, and the parse methods pass it to the TypeConverter that TypeDescriptor finds for
 * the target type.
 */
using System.ComponentModel;
using System.Globalization;

namespace RENNOTIX.Tools.Trace
{
    public static class Parser
    {
        public static readonly string MESSAGE_TAG = "[MESSAGE]";
        public static readonly string CONTEXT_MESSAGE_TAG = "[CONTEXT_MESSAGE]";
        public static readonly string END_TAG = "[END]";

        public static string ExtractFirstPacket(string input)
        {
            // A [MESSAGE] tag anywhere takes priority over an earlier [CONTEXT_MESSAGE];
            // 'x[CONTEXT_MESSAGE]a[END][MESSAGE]b[END]' yields '[MESSAGE]b[END]'.
            int startIndex = input.IndexOf(MESSAGE_TAG);
            if (startIndex == -1)
                startIndex = input.IndexOf(CONTEXT_MESSAGE_TAG);
            if (startIndex == -1)
                return "";

            // The search for [END] starts at the opening tag; the result includes [END] itself,
            // and an empty string means no complete packet was found.
            int endIndex = input.IndexOf(END_TAG, startIndex);
            if (endIndex == -1)
                return "";
            return input.Substring(startIndex, endIndex - startIndex + END_TAG.Length);
        }

        public static TraceType ParseType(string packet)
        {
            if (packet.StartsWith(MESSAGE_TAG))
                return TraceType.Message;
            if (packet.StartsWith(CONTEXT_MESSAGE_TAG))
                return TraceType.ContextMessage;
            return TraceType.Unknown;
        }

        public static TraceMessage ParseMessage(string packet)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(TraceMessage));
            return (TraceMessage)converter.ConvertFrom(packet);
        }

        public static TraceMessage ParseMessage(string packet, TraceMessageConverterContext context)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(TraceMessage));
            // Passes the context on to the converter and parses with the current culture.
            return (TraceMessage)converter.ConvertFrom(context, CultureInfo.CurrentCulture, packet);
        }

        public static TraceContextMessage ParseContextMessage(string packet)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(TraceContextMessage));
            return (TraceContextMessage)converter.ConvertFrom(packet);
        }
    }

    public class PacketSyntaxException : System.Exception
    {
        public PacketSyntaxException(string message)
            : base(message) { }

        public PacketSyntaxException(string message, System.Exception innerException)
            : base(message, innerException) { }
    }
}
