/*
 * Argument guards that throw ArgumentNullException for null and ArgumentException for an empty
 * string, plus an extension that follows InnerException links down to the deepest exception.
 */
using System;

namespace RENNOTIX.Tools.G2Utility
{
    public static class ExceptionHelper
    {
        #region Static Fields

        public static void ArgumentNull(object parameterValue, string parameterName)
        {
            if (parameterValue == null)
                throw new ArgumentNullException(parameterName);
        }


        public static void StringArgumentNullOrEmpty(string parameterValue, string parameterName)
        {
            ArgumentNull(parameterValue, parameterName);
            // The null check above runs first, so Length is never read on null.
            if (parameterValue.Length == 0)
                throw new ArgumentException(string.Format("Parameter '{0}' cannot be an empty string.", parameterName));
        }

        #endregion

        #region Static Methods

        public static Exception GetInnermostException(this Exception exception)
        {
            Exception result = exception;
            // Example: A wrapping B wrapping C yields C. An exception with no inner one yields
            // itself, and null yields null.
            for (; result != null && result.InnerException != null; result = result.InnerException)
            {
            }

            return result;
        }

        #endregion
    }
}
