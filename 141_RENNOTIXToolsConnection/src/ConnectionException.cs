using System;

namespace RENNOTIX.Tools.Connection
{
    /// <summary>
    /// Sending on a Connection failed, e.g. because it is disconnected.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message)
            : base(message)
        {
        }
    }
}
