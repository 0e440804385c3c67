/*
 * Defines the reply returned by both ICrashService operations: a ResultCode outcome, a message,
 * and, when a ticket is involved, its key, verb, URL and notified user details.
 */
using System;

namespace CrashReport.CrashService
{
    [Serializable]
    public class JiraResult
    {
        public enum ResultCode
        {
            Success,
            Failed,
            /// <summary>
            /// The enum values are implicit, with Success 0, Failed 1, LoginRequired 2 and
            /// FatalException 3; removing this member would change FatalException to 2.
            /// </summary>
            [Obsolete("This value is deprecated (remains for backward compatibility)")]
            LoginRequired,
            FatalException
        }

        public ResultCode Code { get; set; }

        public string Message { get; set; }

        public string JiraKey { get; set; }

        public string JiraVerb { get; set; }

        public string JiraUrl { get; set; }
        
        public string NotifiedUser { get; set; }

        public string NotifiedUserName { get; set; }

        public string NotifiedEmail { get; set; }
    }
}
