/*
 * Converts TraceContextMessage to and from a ten-line text packet. ConvertTo writes the opening
 * tag, version 0, the timestamp as a UTC file time, the process id, a constant id type, the
 * process name, a blank placeholder, the platform and the host, then [END], all joined by '\n'.
 * ConvertFrom checks the framing and the version, then ParseVersionZeroPacket reads the fields
 * back in the same order.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace RENNOTIX.Tools.Trace
{
    public class TraceContextMessageConverter : TypeConverter
    {
        /// <summary>
        /// Equals the line count that ConvertTo produces: eight content lines between the two tags.
        /// </summary>
        private const int MIN_LINES = 10;

        private static readonly int PACKET_VERSION = 0;

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture,
            object value)
        {
            if (value is string)
            {
                // Lines must be separated by a bare '\n'; any other character left on a tag line
                // makes the exact tag comparisons below fail.
                string[] lines = ((string)value).Split('\n');
                if (lines.Length < MIN_LINES)
                    throw new PacketSyntaxException("Not enough lines in trace message packet");
                if (lines[0] != Parser.CONTEXT_MESSAGE_TAG || lines[lines.Length - 1] != Parser.END_TAG)
                    throw new PacketSyntaxException(
                        String.Format("Trace message packet is not surrounded by {0} and {1}",
                            Parser.CONTEXT_MESSAGE_TAG, Parser.END_TAG));
                try
                {
                    // Parsing starts at the version line, which ParseVersionZeroPacket reads again
                    // to step past it.
                    int currentLine = 1;
                    int versionNumber = int.Parse(lines[currentLine]);
                    // Only version 0 is handled; any other version, like a non-string value, falls
                    // through to the base converter.
                    if (versionNumber == 0)
                        return ParseVersionZeroPacket(lines, currentLine);
                }
                catch (FormatException e)
                {
                    // Number-format and range errors from the parse calls are rethrown as
                    // PacketSyntaxException, with the original kept as the inner exception.
                    throw new PacketSyntaxException("Syntax error in packet", e);
                }
                catch (OverflowException e)
                {
                    throw new PacketSyntaxException("Syntax error in packet", e);
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        private static TraceContextMessage ParseVersionZeroPacket(string[] lines, int startingLine)
        {
            // this code looks strange on purpose
            // inlining it would produce ugly code, because the counter already has to be incremented
            // in the initialization of this object
            int i = startingLine;
            int.Parse(lines[i++]); // version number
            // The file time comes back as a UTC DateTime, whatever kind the original timestamp
            // had.
            DateTime timeStamp = DateTime.FromFileTimeUtc(long.Parse(lines[i++]));
            int processId = int.Parse(lines[i++]);
            int.Parse(lines[i++]); // process id type
            string processName = lines[i++];
            // The log-file-name line, a single space written by ConvertTo, is skipped.
            i++; // log file name is not used
            string platformName = lines[i++];
            string hostName = lines[i++];

            return new TraceContextMessage(timeStamp, processId,
                processName, platformName, hostName);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                TraceContextMessage message = (TraceContextMessage)value;

                StringBuilder sb = new StringBuilder();
                sb.Append(Parser.CONTEXT_MESSAGE_TAG);
                sb.Append("\n");
                sb.Append(PACKET_VERSION.ToString());
                sb.Append("\n");
                // Written as decimal UTC file-time ticks, which ParseVersionZeroPacket reads back
                // with long.Parse.
                sb.Append(message.TimeStamp.ToFileTimeUtc().ToString());
                sb.Append("\n");
                sb.Append(message.ProcessID.ToString());
                sb.Append("\n");
                sb.Append("0"); // process id type
                sb.Append("\n");
                sb.Append(message.ProcessName);
                sb.Append("\n");
                sb.Append(" "); // no log file name
                sb.Append("\n");
                sb.Append(message.PlatformName);
                sb.Append("\n");
                sb.Append(message.HostName);
                sb.Append("\n");
                // The packet ends without a trailing newline, so splitting on '\n' leaves [END] as
                // the last element, which ConvertFrom requires.
                sb.Append(Parser.END_TAG);                return sb.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
