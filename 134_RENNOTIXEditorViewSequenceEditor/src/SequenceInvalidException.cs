/*
 * An application-level exception type that carries a message and, through its second constructor,
 * an optional underlying cause.
 */
using System;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    class SequenceInvalidException : ApplicationException
    {
        public SequenceInvalidException(String message)
            : base(message)
        {
            // Nothing else to do.
        }

        /// <summary>
        /// The wrapped exception becomes InnerException, so the failure that triggered this one
        /// stays available to handlers.
        /// </summary>
        public SequenceInvalidException(String message, Exception innerException)
            : base(message, innerException)
        {
            // Nothing else to do.
        }
    }
}
