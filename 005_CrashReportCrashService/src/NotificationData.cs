/*
 * NotificationData is the JSON payload of a notification, read with Json.NET.
 * NotificationFingerPrint turns such a payload into a CRC64 Code built from its level, its format
 * and the first callstack method that passes the same filters CrashFingerPrint uses. Notifications
 * that share a level, a format and a top unfiltered frame therefore share a Code, and the message
 * text does not affect it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Linq;

namespace CrashReport.CrashService
{
    public class NotificationData
    {
        public static NotificationData Deserialize(string stringData) => JsonConvert.DeserializeObject<NotificationData>(stringData);

        public Guid SessionGuid { get; set; }
        public string UserName { get; set; }
        public string MachineName { get; set; }
        public string ModuleName { get; set; }
        public string CommandLine { get; set; }
        /// <summary>
        /// StringEnumConverter lets Platform arrive as a name such as "Win64"; numeric values are
        /// still accepted when reading.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Platform Platform { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsNonInteractive { get; set; }
        public string Version { get; set; }
        public string VersionKey { get; set; }
        public string VersionChangelist { get; set; }
        public string BaseChangelist { get; set; }
        public string[] PatchedChangelists { get; set; }
        public string Channel { get; set; }
        public string Level { get; set; }
        public int BoardId { get; set; }
        public string Format { get; set; }
        public string Message { get; set; }
        public CallstackData Callstack { get; set; }
        public ContextData[] Contexts { get; set; }
    }

    public class NotificationFingerPrint
    {
        public NotificationFingerPrint(NotificationData data)
        {
            var sb = new System.Text.StringBuilder();
            // For example, Level "Error" and Format "Missing {0}" start the hash text as
            // "Error-Missing {0};", so the raw format, not the filled-in message, is hashed.
            sb.AppendFormat("{0}-{1};", data.Level, data.Format);

            // Unlike CrashFingerPrint, there is no fallback to the first line: if every line is
            // filtered out, the hash covers only level and format.
            var lineToUse = data.Callstack.Lines.FirstOrDefault(FilterCallstackLine);
            if (lineToUse != null)
            {
                sb.AppendFormat("{0}|", lineToUse.MethodName);
            }

            Code = RENNOTIX.Tools.Base.Crc64.Compute(System.Text.Encoding.UTF8.GetBytes(sb.ToString()));
        }

        public ulong Code { get; private set; }

        /// <summary>
        /// This applies the same rules as CrashFingerPrint.FilterCallstackLine, written out again,
        /// so a change to one should be made in both.
        /// </summary>
        private bool FilterCallstackLine(CallstackLineData line)
        {
            if (string.IsNullOrEmpty(line.MethodName) ||
                CrashFingerPrint.FilteredMethodNameParts.Any(f => line.MethodName.Contains(f)) ||
                (!string.IsNullOrEmpty(line.ModuleName) && CrashFingerPrint.FilteredModuleNames.Any(m => line.ModuleName.Equals(m, StringComparison.InvariantCultureIgnoreCase))))
            {
                return false;
            }

            return true;
        }
    }
}
