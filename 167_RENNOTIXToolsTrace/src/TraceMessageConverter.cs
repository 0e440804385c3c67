/*
 * Turns TraceMessage objects into newline-separated text packets and parses such packets back,
 * reading older layouts as well as the current version 6. ConvertFrom splits the text on '\n',
 * checks the line count and the opening and closing tags, then picks a parser from the second
 * line: no number means version 0, 1 has its own parser, and 2 through 6 share one that reads
 * optional fields by version. When a TraceMessageConverterContext is used, ConvertTo writes six
 * empty process lines and the parser skips them and copies those values from the context message.
 * Number-format errors are rethrown as PacketSyntaxException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace RENNOTIX.Tools.Trace
{
    /// <summary>
    /// A converter that can transform trace messages back and forth between
    /// the network serialization format and the native object format.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Each message is formatted as plain text lines as follows.
    /// </para>
    /// <list>
    /// <item>Parser.MESSAGE_TAG - packet type tag</item>
    /// <item>VERSION - packet format version number</item>
    /// <item>TimeStamp.ToFileTimeUtc()</item>
    /// <item>ID - unique message ID</item>
    /// <item>BoardID - message board ID</item>
    /// <item>Command - message board command</item>
    /// <item>ProcessID - process ID</item>
    /// <item>Thread ID - always 0</item>
    /// <item>ProcessName</item>
    /// <item>Unused line</item>
    /// <item>PlatformName - name of the platform we're running on.</item>
    /// <item>HostName - name of the network host.</item>
    /// <item>FileName</item>
    /// <item>Line - line number</item>
    /// <item>Level - the log level enum</item>
    /// <item>Channel - identifies the logging category</item>
    /// <item>Body - (multiline) message content</item>
    /// <item>Parser.END_TAG - end of packet marker</item>
    /// </list>
    /// <para>
    /// When a conversion context is given, the six process related lines are
    /// left empty and taken from the context message instead.
    /// </para>
    /// </remarks>
    public class TraceMessageConverter : TypeConverter
    {
        /// <summary>
        /// The minimum conceivable packet has this many lines.
        /// It may be longer if the message body has newlines or fields have been added.
        /// </summary>
        private const int MIN_LINES = 10;

        /// <summary>
        /// Written as the second line of every packet by ConvertTo; ConvertFrom still reads
        /// versions 0 through 6.
        /// </summary>
        private const int PACKET_VERSION = 6;

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof (string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context,
            CultureInfo culture, object value)
        {
            string text;
            if (value is string)
            {
                text = (string) value;
                // The body may contain newlines, so it can span several of these lines; ParseBody
                // joins them again.
                string[] lines = text.Split('\n');
                if (lines.Length < MIN_LINES)
                    throw new PacketSyntaxException(@"Not enough lines in trace message packet");

                if (lines[0] != Parser.MESSAGE_TAG || lines[lines.Length - 1] != Parser.END_TAG)
                    throw new PacketSyntaxException(string.Format("Trace message packet is not " +
                                                                  @"surrounded by {0} and {1}",
                        Parser.MESSAGE_TAG, Parser.END_TAG));

                try
                {
                    int version;
                    // A second line that is not an integer marks the version 0 layout, where that
                    // line is already the timestamp. An integer outside 1 to 6 matches no case and
                    // falls through to base.ConvertFrom.
                    if (int.TryParse(lines[1], out version))
                    {
                        switch (version)
                        {
                            case 1:
                                return ParseVersionOnePacket(lines, 1);

                            case 2:
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                                // The context is cast here, so a context passed to ConvertFrom
                                // must be a TraceMessageConverterContext or null.
                                return ParseVersionTwoToSixPacket((TraceMessageConverterContext) context, lines, 1);
                        }
                    }
                    else
                    {
                        return ParseVersionZeroPacket(lines, 1);
                    }
                }
                catch (FormatException e)
                {
                    // Failures parsing numeric lines reach callers as PacketSyntaxException with
                    // the original as inner exception.
                    throw new PacketSyntaxException("Syntax error in packet", e);
                }
                catch (OverflowException e)
                {
                    throw new PacketSyntaxException("Syntax error in packet", e);
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        private static TraceMessage ParseVersionZeroPacket(string[] lines, int startingLine)
        {
            // Version 0 packets carry no ID, process ID, board, command or host, so those get 0,
            // NO_BOARD_ID or empty values below.
            int j = startingLine;
            DateTime timeStamp = DateTime.FromFileTimeUtc(long.Parse(lines[j++]));
            string processName = lines[j++];
            j++; // skip unused line
            string platformName = string.Empty;
            string fileName = lines[j++];
            int lineNumber = int.Parse(lines[j++]);
            TraceMessage.TraceLevel traceLevel = ParseTraceLevel(lines[j++]);
            string channel = lines[j++];
            string body = ParseBody(lines, j);

            return new TraceMessage(timeStamp, 0, TraceMessage.NO_BOARD_ID, string.Empty, 0,
                processName, platformName, string.Empty, fileName, lineNumber, traceLevel, channel, body);
        }

        private static TraceMessage ParseVersionOnePacket(string[] lines, int startingLine)
        {
            int j = startingLine;
            // Parses the version line only to step past it; its value is already known to be 1.
            int.Parse(lines[j++]);
            DateTime timeStamp = DateTime.FromFileTimeUtc(long.Parse(lines[j++]));
            int id = int.Parse(lines[j++]);
            int processId = int.Parse(lines[j++]);
            int.Parse(lines[j++]); // ignore thread ID
            string processName = lines[j++];
            j++; // skip unused line
            string platformName = string.Empty;
            string fileName = lines[j++];
            int lineNumber = int.Parse(lines[j++]);
            TraceMessage.TraceLevel traceLevel = ParseTraceLevel(lines[j++]);
            string channel = lines[j++];
            string body = ParseBody(lines, j);

            return new TraceMessage(timeStamp, id, TraceMessage.NO_BOARD_ID, string.Empty,
                processId, processName, platformName, string.Empty, fileName, lineNumber, traceLevel, channel, body);
        }

        private static TraceMessage ParseVersionTwoToSixPacket(TraceMessageConverterContext context, string[] lines,
            int startingLine)
        {
            int j = startingLine;
            // Line order: version, timestamp, ID, board ID from version 3, command from version 4,
            // six process lines, then file, line number, level, channel and body.
            int version = int.Parse(lines[j++]);
            DateTime timeStamp = DateTime.FromFileTimeUtc(long.Parse(lines[j++]));
            int id = int.Parse(lines[j++]);
            uint boardID = TraceMessage.NO_BOARD_ID;
            // Version 6 writes the board ID unsigned; versions 3 to 5 wrote it signed, so "-1" is
            // parsed as an int and cast to 0xFFFFFFFF, which equals NO_BOARD_ID. Version 2 has no
            // board line and keeps NO_BOARD_ID.
            if (version >= 6)
            {
                boardID = uint.Parse(lines[j++]);
            }
            else if (version >= 3)
            {
                boardID = (uint) int.Parse(lines[j++]);
            }
            string command = string.Empty;
            if (version >= 4)
            {
                command = lines[j++];
            }

            int processId;
            string processName;
            string platformName;
            string hostName;

            // With a context the six process lines are present but empty, as ConvertTo writes them
            // for a context, so j moves past them and the values come from the context message.
            if (context != null)
            {
                processId = context.ContextMessage.ProcessID;
                processName = context.ContextMessage.ProcessName;
                platformName = context.ContextMessage.PlatformName;
                hostName = context.ContextMessage.HostName;
                j += 6;
            }
            else
            {
                // An empty process ID line gives -1 instead of a parse error; an empty thread ID
                // line is likewise accepted and skipped.
                processId = lines[j] != string.Empty ? int.Parse(lines[j]) : -1;
                j++;
                if (lines[j] != string.Empty)
                    int.Parse(lines[j]); // ignore thread ID
                j++;
                processName = lines[j++];
                j++; // skip unused line
                platformName = lines[j++];
                hostName = lines[j++];
            }

            string fileName = lines[j++];
            int lineNumber = int.Parse(lines[j++]);
            TraceMessage.TraceLevel traceLevel = ParseTraceLevel(lines[j++]);
            string channel = lines[j++];
            // j now points at the body's first line; everything from there to the end, including
            // the end tag, goes to ParseBody.
            string body = ParseBody(lines, j);

            // Backwards compatibility hack for "clear" command.
            if (version < 4 && body == string.Empty && traceLevel == TraceMessage.TraceLevel.None)
                command = "clear";

            return new TraceMessage(timeStamp, id, boardID, command,
                processId, processName, platformName, hostName, fileName, lineNumber, traceLevel, channel, body);
        }

        /// <summary>
        /// Writes the lines in the order the version 2 to 6 parser reads them back; every field
        /// line, the body included, ends with '\n' before the end tag.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof (string))
            {
                TraceMessage msg = (TraceMessage) value;

                StringBuilder text = new StringBuilder();
                text.Append(Parser.MESSAGE_TAG).Append("\n");
                text.Append(PACKET_VERSION).Append("\n");
                text.Append(msg.TimeStamp.ToFileTimeUtc()).Append("\n");
                text.Append(msg.ID).Append("\n");
                text.Append(msg.BoardID).Append("\n");
                text.Append(msg.Command).Append("\n");
                // Any non-null context drops the process fields, not only a
                // TraceMessageConverterContext; a receiver parsing without a context then gets
                // empty names and process ID -1.
                if (context != null)
                {
                    for (int i = 0; i < 6; i++)
                        text.Append("\n");
                }
                else
                {
                    text.Append(msg.ProcessID).Append("\n");
                    // Thread ID is always written as 0; every parser skips it.
                    text.Append(0).Append("\n");
                    text.Append(msg.ProcessName).Append("\n");
                    text.Append(" ").Append("\n"); // workaround for not sending empty lines
                    text.Append(msg.PlatformName).Append("\n");
                    text.Append(msg.HostName).Append("\n");
                }
                text.Append(msg.FileName).Append("\n");
                text.Append(msg.Line).Append("\n");
                text.Append(msg.Level).Append("\n");
                text.Append(msg.Channel).Append("\n");
                text.Append(msg.Body).Append("\n");
                text.Append(Parser.END_TAG);

                return text.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Legacy level names map onto current levels: P1Error to Error, P2 to P5 warnings to
        /// Warning, Message to Information. Any other text goes to Enum.Parse, which is
        /// case-sensitive here and also accepts a numeric string, so "2" gives Error.
        /// </summary>
        private static TraceMessage.TraceLevel ParseTraceLevel(string s)
        {
            try
            {
                if (s == "P1Error")
                    return TraceMessage.TraceLevel.Error;

                if (s == "P2Warning" || s == "P3Warning" || s == "P4Warning" || s == "P5Warning")
                    return TraceMessage.TraceLevel.Warning;

                if (s == "Message")
                    return TraceMessage.TraceLevel.Information;

                return (TraceMessage.TraceLevel) Enum.Parse(typeof (TraceMessage.TraceLevel), s);
            }
            catch (ArgumentException e)
            {
                // Enum.Parse throws ArgumentException for an unknown name, turned into the same
                // packet error type ConvertFrom uses.
                throw new PacketSyntaxException(@"Unknown trace level in message packet", e);
            }
        }

        /// <summary>
        /// Rebuilds the body from the lines at bodyStartLine onward. Example: remaining lines "a",
        /// "b", "[END]" join to "a\nb\n[END]", and cutting the last six characters gives "a\nb".
        /// The check looks for "[END]" anywhere in the text, while the cut always removes the
        /// length of "\n[END]".
        /// </summary>
        private static string ParseBody(IEnumerable<string> lines, int bodyStartLine)
        {
            List<string> cut = new List<string>(lines);
            cut = RemoveTopLines(cut, bodyStartLine);

            string rest = string.Join("\n", cut.ToArray());
            if (!rest.Contains("[END]"))
                throw new PacketSyntaxException(@"Missing [END] tag in packet");

            return rest.Substring(0, rest.Length - "\n[END]".Length);
        }

        private static List<string> RemoveTopLines(IEnumerable<string> lines, int count)
        {
            List<string> newLines = new List<string>(lines);
            // Removes from the front one line at a time; count must not exceed the list length or
            // RemoveAt throws.
            while (count-- > 0)
                newLines.RemoveAt(0);

            return newLines;
        }
    }
}
