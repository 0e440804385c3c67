/*
 * Defines the deprecated request for SendReportToJira, kept serializable for older clients. It
 * carries a CrashData alongside flat text fields for application, version, message, callstack,
 * log, reporter and description.
 */
using System;

namespace CrashReport.CrashService
{
    [Serializable]
    [Obsolete("This data structure is deprecated (remains for backward compatibility)")]
    public class JiraRequest
    {
        public CrashData CrashData { get; set; }

        public string Application { get; set; }

        public string Version { get; set; }

        public string Message { get; set; }

        public string Callstack { get; set; }

        public string CrashLog { get; set; }

        public string Username { get; set; }

        public string MachineName { get; set; }
        
        public string Description { get; set; }
    }
}
