/*
 * Maps a stored notification record to the Notifications table and exposes it as a data contract.
 * It also defines the key and specification types used to group notifications by Code and to match
 * only interactive ones.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace CrashReport.CrashService
{
    [DataContract]
    [Table("Notifications")]
    public class NotificationOccurence : BaseOccurence
    {
        [DataMember]
        public string JiraKey { get; set; }
        [DataMember]
        public string CallstackData { get; set; }
        /// <summary>
        /// IsNonInteractive is nullable, so older rows without the flag can load; the spec below
        /// treats null as interactive.
        /// </summary>
        [DataMember]
        public bool? IsNonInteractive { get; set; }
        [DataMember]
        public string Channel { get; set; }
        [DataMember]
        public string Level { get; set; }
        /// <summary>
        /// BoardId defaults to 0 when no board is given.
        /// </summary>
        [DataMember]
        public int BoardId { get; set; } = 0;
        [DataMember]
        public string Format { get; set; }
        [DataMember]
        public string Message { get; set; }
    }

    public class NotificationKey : OccurenceKey
    {
    }

    public class NotificationIsNonInteractiveSpec : BaseIsNonInteractiveSpec<NotificationOccurence>
    {
        public override System.Linq.Expressions.Expression<System.Func<NotificationOccurence, bool>> Predicate
        {
            // A null flag becomes false and the predicate returns true, so only rows explicitly
            // marked non-interactive fail to match.
            get { return n => !(n.IsNonInteractive ?? false); }
        }
    }

    public class NotificationAggregateKeySpec : BaseAggregateKeySpec<NotificationOccurence, NotificationKey>
    {
        public override System.Linq.Expressions.Expression<System.Func<NotificationOccurence, NotificationKey>> Generator
        {
            // Only Code forms the key, so occurrences with equal Code are grouped together
            // whatever their level, channel or board.
            get { return n => new NotificationKey() { Code = n.Code }; }
        }
    }
}
