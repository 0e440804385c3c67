using System;

namespace RENNOTIX.Tools.Connection
{
    /// <summary>
    /// A remote call or a site registration failed: timeout, unknown site or connection, the site
    /// went away, or the remote function failed (the callee sends this as the call's result).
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
