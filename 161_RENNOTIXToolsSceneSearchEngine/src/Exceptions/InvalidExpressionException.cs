/*
 * Exception that carries only a message, used when a search expression is invalid.
 */
using System;

namespace RENNOTIX.Tools.SceneSearchEngine.Exceptions
{
    public class InvalidExpressionException : Exception
    {
        public InvalidExpressionException(string message)
            : base(message)
        {
        }
    }
}
