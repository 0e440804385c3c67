/*
 * Stored occurrence records for the crash service, shaped for DataContractSerializer, and the
 * aggregate that sums up occurrences sharing one code. CrashOccurence and AssertOccurence extend
 * BaseOccurence with their own fields. BaseAggregate.Generate turns a list of occurrences into a
 * count, a first and a last timestamp and, on request, the list itself. The two abstract spec
 * classes hold expression trees over occurrences that subclasses supply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace CrashReport.CrashService
{
    /// <summary>
    /// What every stored occurrence (crash, assert, notification) has.
    /// </summary>
    [DataContract]
    public abstract class BaseOccurence
    {
        [DataMember]
        public long id { get; set; }
        [DataMember]
        public Guid SessionId { get; set; }
        [DataMember]
        public string Project { get; set; }
        [DataMember]
        public Platform Platform { get; set; }
        [DataMember]
        public ulong Code { get; set; }
        [DataMember]
        public string ModuleName { get; set; }
        [DataMember]
        public string CommandLine { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string MachineName { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string VersionChangelist { get; set; }
        [DataMember]
        public string BaseChangelist { get; set; }
        /// <summary>
        /// Held as one string here, while CrashData keeps patched changelists as an array.
        /// </summary>
        [DataMember]
        public string PatchedChangelists { get; set; }
        [DataMember]
        public DateTime Timestamp { get; set; }
    }

    [DataContract]
    public class CrashOccurence : BaseOccurence
    {
        [DataMember]
        public ulong SubCode { get; set; }
        [DataMember]
        public string JiraKey { get; set; }
        [DataMember]
        public string MiniDumpPath { get; set; }
        [DataMember]
        public string LogArchivePath { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string ContextData { get; set; }
        [DataMember]
        public string ExceptionData { get; set; }
        [DataMember]
        public string CrashLog { get; set; }
    }

    [DataContract]
    public class AssertOccurence : BaseOccurence
    {
        [DataMember]
        public string Condition { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public string CallstackData { get; set; }
    }

    [DataContract]
    public class AssertResultSet : OccurenceResultSet
    {
        [DataMember]
        public IEnumerable<AssertOccurence> Occurences { get; set; }
    }

    /// <summary>
    /// What occurrences are grouped by.
    /// </summary>
    public class OccurenceKey
    {
        public ulong Code { get; set; }
    }

    /// <summary>
    /// Expression&lt;Func&lt;...&gt;&gt; rather than a delegate, so a LINQ query provider can
    /// translate the predicate, or the caller can compile it.
    /// </summary>
    public abstract class BaseIsNonInteractiveSpec<T> where T : BaseOccurence
    {
        public abstract Expression<Func<T, bool>> Predicate { get; }
    }

    /// <summary>
    /// Generator builds an OccurenceKey from an occurrence, the key that occurrences are grouped
    /// by.
    /// </summary>
    public abstract class BaseAggregateKeySpec<T, K> where T : BaseOccurence where K : OccurenceKey
    {
        public abstract Expression<Func<T, K>> Generator { get; }
    }

    /// <summary>
    /// Occurrences of one code taken together: how many, first and last seen, and (with details)
    /// the occurrences themselves.
    /// </summary>
    [DataContract]
    public class BaseAggregate<T> where T : BaseOccurence
    {
        [DataMember]
        public ulong Code { get; set; }
        [DataMember]
        public int Count { get; set; }
        [DataMember]
        public DateTime FirstOccurence { get; set; }
        [DataMember]
        public DateTime LastOccurence { get; set; }
        [DataMember]
        public List<T> Occurences { get; set; }

        /// <summary>
        /// Returns null for a null or empty list. Code is taken from the first element without
        /// checking the others, so the caller must pass occurrences of one code only. For
        /// timestamps 10:00, 09:00 and 11:00 the result has Count 3, FirstOccurence 09:00 and
        /// LastOccurence 11:00.
        /// </summary>
        public static TAgg Generate<TOcc, TAgg>(List<TOcc> occurences, bool withDetails)
            where TOcc : T
            where TAgg : BaseAggregate<T>, new()
        {
            if (occurences == null || occurences.Count == 0)
            {
                return null;
            }

            // Occurences stays null unless withDetails is set; Cast<T>() is needed because a
            // List<TOcc> is not a List<T>, even though TOcc derives from T.
            return new TAgg()
            {
                Code = occurences[0].Code,
                Count = occurences.Count,
                FirstOccurence = occurences.Min(o => o.Timestamp),
                LastOccurence = occurences.Max(o => o.Timestamp),
                Occurences = withDetails ? occurences.Cast<T>().ToList() : null
            };
        }
    }

    [DataContract]
    public class CrashAggregate : BaseAggregate<CrashOccurence>
    {
        /// <summary>
        /// Generate leaves this list null.
        /// </summary>
        [DataMember]
        public List<string> JiraKeys { get; set; }
    }
}
