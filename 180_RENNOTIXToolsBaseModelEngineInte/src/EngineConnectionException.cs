using System;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
    /// <summary>
    /// Thrown when an attempt to connect (passively or otherwise) the the RENNOTIX Engine fails
    /// </summary>
    public sealed class EngineConnectionException : Exception
    {
        /// <summary>ctor</summary>
        public EngineConnectionException(string message)
            : base(message) { }
        /// <summary>ctor</summary>
        public EngineConnectionException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
