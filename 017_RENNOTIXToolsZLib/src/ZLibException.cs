using System;

namespace RENNOTIX.Tools.ZLib
{
    /// <summary>
    /// Exception class for ZLib exceptions and decompression errors.
    /// </summary>
    public class ZLibException : Exception
    {
        /// <summary>
        /// Creates a new instance of ZLibException with the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        internal ZLibException(string message)
            : base(message)
        { }

        /// <summary>
        /// Creates a new instance of ZLibException with the specified message,
        /// formatted with the specified arguments.
        /// </summary>
        /// <param name="format">Error message format string.</param>
        /// <param name="args">Format string arguments.</param>
        internal ZLibException(string format, params object[] args)
            : base(string.Format(format, args))
        { }
    }
}
