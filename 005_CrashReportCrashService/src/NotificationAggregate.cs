/*
 * Builds a notification aggregate from a group of occurrences. The generic base Generate fills the
 * shared fields; then Level, Format and CallstackData are copied from the first occurrence, and
 * JiraKeys collects the distinct non-empty keys from all occurrences.
 */
using System.Collections.Generic;
using System.Linq;

namespace CrashReport.CrashService
{
    public class NotificationAggregate : BaseAggregate<NotificationOccurence>
    {
        public string Level { get; set; }
        public string Format { get; set; }
        public string CallstackData { get; set; }
        public List<string> JiraKeys { get; set; }

        public static NotificationAggregate Generate(List<NotificationOccurence> occurences, bool withDetails = true)
        {
            // An empty list returns null before the base Generate runs; the pattern binds the
            // first element to header for the copies below.
            if (occurences.FirstOrDefault() is var header && header == null)
            {
                return null;
            }

            var aggregate = Generate<NotificationOccurence, NotificationAggregate>(occurences, withDetails);
            if (aggregate == null)
            {
                return null;
            }

            // These fields come only from the first occurrence, on the assumption that every
            // member of the group shares them.
            aggregate.Level = header.Level;
            aggregate.Format = header.Format;
            aggregate.CallstackData = header.CallstackData;
            // Duplicates and null or empty keys are dropped, so [A, null, A, B] becomes [A, B].
            aggregate.JiraKeys = occurences.Select(o => o.JiraKey)
                .Distinct()
                .Where(k => !string.IsNullOrEmpty(k))
                .ToList();

            return aggregate;
        }
    }
}
