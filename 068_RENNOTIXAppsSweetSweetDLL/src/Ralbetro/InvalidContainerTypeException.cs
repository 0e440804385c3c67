/*
 * Exception that carries only a caller-supplied message and adds no other data.
 */
using System;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    public class InvalidContainerTypeException : Exception
    {
        public InvalidContainerTypeException(string message) : base(message)
        { }
    }
}
