/*
 * Defines an exception hierarchy whose two subclasses derive from TargetException, so one catch of
 * the base type handles all three; every constructor only passes the message, and optionally an
 * inner exception, to its base class.
 */
using System;

namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
    public class TargetException : Exception
    {
        public TargetException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the wrapped exception as InnerException, so the original cause and its stack trace
        /// remain reachable.
        /// </summary>
        public TargetException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class TargetAlreadyInUseException : TargetException
    {
        public TargetAlreadyInUseException(string message)
            : base(message)
        {
        }

        public TargetAlreadyInUseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class TargetConfigurationException : TargetException
    {
        public TargetConfigurationException(string message)
            : base(message)
        {
        }

        public TargetConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
