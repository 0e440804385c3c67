/*
 * Exception thrown for build failures; it carries only a message.
 */
using System;

namespace CreateSushiBuild
{
    public class CreateSushiBuildException : Exception
    {
        public CreateSushiBuildException(string message) : base(message) { }
    }
}
