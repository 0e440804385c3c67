/*
 * Exception with no message or inner exception; only its type carries meaning.
 */
namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
using System;

    public class DuplicateUniqueHumanReadableIdException : Exception
    {
        public DuplicateUniqueHumanReadableIdException()
        {
        }
    }
}
