/*
 * Holds one page of notification occurrences for data-contract serialization, filled in one call
 * by Generate in the same way as the crash result set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CrashReport.CrashService
{
    [DataContract]
    public class NotificationResultSet : OccurenceResultSet
    {
        /// <summary>
        /// The error argument goes to QueryError, and an empty page still carries TotalCount for
        /// the whole query.
        /// </summary>
        public new static NotificationResultSet Generate(IEnumerable<NotificationOccurence> occurences, int totalCount, DateTime time, int startIndex, long queryPerformance, string error)
        {
            return new NotificationResultSet() {
                Occurences = occurences,
                TotalCount = totalCount,
                Time = time,
                StartIndex = startIndex,
                QueryPerformance = queryPerformance,
                QueryError = error
            };
        }

        [DataMember]
        public IEnumerable<NotificationOccurence> Occurences { get; set; }
    }
}
