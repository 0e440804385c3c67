/*
 * Declares a tool-specific exception that hands its message and optional inner cause straight to
 * Exception.
 */
using System;

namespace XMDConfigBatchTool
{
    class XMDConfigBatchToolException : Exception
    {
        public XMDConfigBatchToolException(String message) : base(message) { }
        public XMDConfigBatchToolException(String message, Exception innerException) : base(message, innerException) { }
    }
}
