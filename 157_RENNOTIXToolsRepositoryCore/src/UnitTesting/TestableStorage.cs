/*
 * Parses a records JSON string and, when parsing succeeds, passes the records and the given
 * templates, or none when null, to Repository.AssignDefereesOn before returning the same result.
 */
using RENNOTIX.Tools.Base;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.Repository.Core.UnitTesting
{
    public static class TestableStorage
    {
        /// <summary>
        /// FOR TESTING / DEBUGGING ONLY.
        /// </summary>
        public static Result<IEnumerable<Record>> ReadRecords( string recordsJson, IEnumerable<MasterRecord> templates )
        {
            var result = Storage.ParseRecords( recordsJson ); if ( result.IsInvalid ) return result;
            Repository.AssignDefereesOn( result.Payload, templates ?? Enumerable.Empty<MasterRecord>() );
            return result;
        }
    }
}
