/*
 * Immutable description of the process a trace comes from: its timestamp, process id and name,
 * platform and host. The TypeConverter attribute makes TypeDescriptor return
 * TraceContextMessageConverter, which both serialization methods use to build the tagged text
 * packet.
 */
using System;
using System.ComponentModel;
using System.Text;

namespace RENNOTIX.Tools.Trace
{
    [Serializable]
    [TypeConverter(typeof(TraceContextMessageConverter))]
    public sealed class TraceContextMessage
    {
        private readonly DateTime timeStamp;
        private readonly int processID;
        private readonly string processName;
        private readonly string platformName;
        private readonly string hostName;
        private static readonly Encoding ENCODING = System.Text.Encoding.Default;

        public TraceContextMessage(DateTime timeStamp, int processId, string processName, string platformName, string hostName)
        {
            this.timeStamp = timeStamp;
            this.processID = processId;
            this.processName = processName;
            this.platformName = platformName;
            this.hostName = hostName;
        }

        #region getter

        public DateTime TimeStamp
        {
            get { return timeStamp; }
        }

        public int ProcessID
        {
            get { return processID; }
        }

        public string ProcessName
        {
            get { return processName; }
        }

        public string PlatformName
        {
            get { return platformName; }
        }

        public string HostName
        {
            get { return hostName; }
        }

        #endregion

        public string SerializeToString()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(TraceContextMessage));
            return converter.ConvertToString(this);
        }

        /// <summary>
        /// Encodes the packet with the platform default encoding into buffer starting at offset and
        /// returns the number of bytes written; the buffer must have room for the whole packet, or
        /// GetBytes throws.
        /// </summary>
        public int SerializeToBytes(byte[] buffer, int offset)
        {
            string packet = SerializeToString();
            return ENCODING.GetBytes(packet, 0, packet.Length, buffer, offset);
        }
    }
}
