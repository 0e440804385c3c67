/*
 * Stops Parse early; Parser catches it and marks parsing invalid.
 */
using System;

namespace SourceCodeValidator
{
    class ParsingException : Exception
    {
        public ParsingException()
        {
        }
    }
}
