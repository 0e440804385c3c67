/*
 * Holds one page of crash occurrences for data-contract serialization. Generate fills the paging,
 * timing and error fields inherited from OccurenceResultSet together with the typed list in one
 * call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CrashReport.CrashService
{
    [DataContract]
    public class CrashResultSet: OccurenceResultSet
    {
        /// <summary>
        /// QueryError takes the error argument, and StartIndex and TotalCount describe where this
        /// page sits in the full result.
        /// </summary>
        public new static CrashResultSet Generate(IEnumerable<CrashOccurence> occurences, int totalCount, DateTime time, int startIndex, long queryPerformance, string error)
        {
            return new CrashResultSet() {
                Occurences = occurences,
                TotalCount = totalCount,
                Time = time,
                StartIndex = startIndex,
                QueryPerformance = queryPerformance,
                QueryError = error
            };
        }

        /// <summary>
        /// The element type is fixed by this subclass; the base carries only counts, time and
        /// error.
        /// </summary>
        [DataMember]
        public IEnumerable<CrashOccurence> Occurences { get; set; }
    }
}
