/*
 * Abstract data-contract base for paged query results. KnownType lists the three subclasses so the
 * serializer can send them where this base type is declared.
 */
using System;
using System.Runtime.Serialization;

namespace CrashReport.CrashService
{
    [DataContract]
    [KnownType(typeof(CrashResultSet))]
    [KnownType(typeof(AssertResultSet))]
    [KnownType(typeof(NotificationResultSet))]
    public abstract class OccurenceResultSet
    {
        [DataMember]
        public int TotalCount { get; set; }

        /// <summary>
        /// Time is nullable, so a result set built without a time serializes it as empty.
        /// </summary>
        [DataMember]
        public DateTime? Time { get; set; }
        
        [DataMember]
        public int StartIndex { get; set; }

        [DataMember]
        public long QueryPerformance { get; set; }

        [DataMember]
        public string QueryError { get; set; }
    }
}
