using System;

namespace RENNOTIX.Tools.Connection
{
    /// <summary>
    /// A remote call or a site registration failed: timeout, unknown site or connection, or the
    /// site went away.
    /// </summary>
    public class RemoteCallException : Exception
    {
        public RemoteCallException(string message)
            : base(message)
        {
        }

        public RemoteCallException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
