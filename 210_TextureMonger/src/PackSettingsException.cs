/*
 * Exception type used for errors in loading, reading and resolving pack settings.
 */
using System;

namespace TextureMonger
{
    public class PackSettingsException : Exception
    {
        public PackSettingsException() : base()
        { }

        public PackSettingsException(string message) : base(message)
        { }

        public PackSettingsException(string message, Exception inner) : base(message, inner)
        { }
    }
}
