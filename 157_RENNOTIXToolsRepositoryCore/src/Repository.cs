/*
 * Keeps an in-memory repository of master records and records, each linked by its DefersTo id to a
 * parent entry. An added entry goes into an observable set unless the set already holds an equal
 * entry; in that case it is listed as a duplicate instead. Every added entry is then matched by id
 * against its own batch and the stored entries. An entry whose parent can't be resolved is moved
 * out of the set into an orphan list. Records may defer to records or master records, while master
 * records defer only to master records. Lookups read the main sets, and removals clear the side
 * lists too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;

namespace RENNOTIX.Tools.Repository.Core
{
    public class Repository
    {
        readonly RepositoryInfo info;
        readonly ObservableSet<MasterRecord> masterRecords = new ObservableSet<MasterRecord>();
        /// <summary>
        /// Holds master records whose parent could not be resolved; Add keeps these out of
        /// masterRecords, but AddWithoutAssigningDeferee lists entries here while they also stay in
        /// the set.
        /// </summary>
        readonly List<MasterRecord> masterRecordsWithoutMasters = new List<MasterRecord>();
        /// <summary>
        /// Holds entries rejected because the set already held an equal one, so they are never in
        /// masterRecords itself.
        /// </summary>
        readonly List<MasterRecord> masterRecordsWithDuplicateId = new List<MasterRecord>();
        readonly ObservableSet<Record> records = new ObservableSet<Record>();
        readonly List<Record> recordsWithoutMasters = new List<Record>();
        readonly List<Record> recordsWithDuplicateId = new List<Record>();

        public static Guid GenerateUID()
        {
            return Guid.NewGuid();
        }

        public Repository(string name, string description)
            : this(new RepositoryInfo
            {
                Name = name, Description = description,
            }, Enumerable.Empty<MasterRecord>(), Enumerable.Empty<Record>())
        {
            // These asserts run only after the chained constructor has already built the
            // repository from the empty sequences.
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(description);
        }

        public RepositoryInfo Info
        {
            get { return info; }
        }

        public ObservableSet<MasterRecord> MasterRecords
        {
            get { return masterRecords; }
        }

        public IEnumerable<MasterRecord> RootMasterRecords
        {
            // Lazy filter over the live set, so each enumeration reflects the current contents.
            get { return masterRecords.Where(m => m.Deferee == null); }
        }

        public IEnumerable<MasterRecord> MasterRecordsWithoutMasters
        {
            get { return masterRecordsWithoutMasters; }
        }

        public IEnumerable<MasterRecord> MasterRecordsWithDuplicateId
        {
            get { return masterRecordsWithDuplicateId; }
        }

        public ObservableSet<Record> Records
        {
            get { return records; }
        }

        public IEnumerable<Record> RecordsWithoutMasters
        {
            get { return recordsWithoutMasters; }
        }

        public IEnumerable<Record> RecordsWithDuplicateId
        {
            get { return recordsWithDuplicateId; }
        }

        public Repository(RepositoryInfo info, IEnumerable<MasterRecord> masterRecords,
            IEnumerable<Record> records)
        {
            G2Debug.AssertNotNull(info);
            G2Debug.AssertNotNull(masterRecords);
            G2Debug.AssertNotNull(records);

            this.info = info;

            // Master records go in first because adding records resolves their parents against the
            // live masterRecords set; with the order reversed, every record deferring to a master
            // record would be orphaned.
            Add(masterRecords);
            Add(records);
        }

        public IEnumerable<Record> Remove(IEnumerable<Record> itemsToRemove)
        {
            G2Debug.AssertNotNull(itemsToRemove);
            // ToList reads the sequence once and, being a List, selects the IList overload rather
            // than recursing.
            return Remove(itemsToRemove.ToList());
        }

        public IEnumerable<Record> Remove(IList<Record> recordsToRemove)
        {
            G2Debug.AssertNotNull(recordsToRemove);

            // The side lists are cleared before the main set, so an entry held only as an orphan
            // or duplicate still gets removed there.
            CollectionUtil.RemoveRange(recordsWithDuplicateId, recordsToRemove);
            CollectionUtil.RemoveRange(recordsWithoutMasters, recordsToRemove);

            // ToList forces the Where, so records.Remove runs exactly once per entry; the result
            // lists entries the main set did not hold, including ones found only in a side list.
            var unremovedItems = recordsToRemove
                .Where(entry => !records.Remove(entry))
                .ToList();
            return unremovedItems;
        }

        public IEnumerable<Guid> RemoveRecords(IEnumerable<Guid> recordIdsToRemove)
        {
            var unfoundItems = new List<Guid>();
            var recordsToRemove = new List<Record>();

            foreach (var recordId in recordIdsToRemove)
            {
                // FindRecord searches only the main set, so ids of orphans or duplicates land in
                // unfoundItems.
                var record = FindRecord(recordId);
                if (record == null)
                {
                    unfoundItems.Add(recordId);
                    continue;
                }

                recordsToRemove.Add(record);
            }

            var x = Remove(recordsToRemove);
            // Ids of found records that Remove still could not take out are appended, so the
            // result covers both kinds of failure.
            unfoundItems.AddRange(x.Select(r => r.ID_));

            return unfoundItems;
        }

        public IEnumerable<MasterRecord> Remove(IEnumerable<MasterRecord> itemsToRemove)
        {
            G2Debug.AssertNotNull(itemsToRemove);
            return Remove(itemsToRemove.ToList());
        }

        public IEnumerable<Guid> RemoveMasterRecords(IEnumerable<Guid> masterRecordIdsToRemove)
        {
            var unfoundItems = new List<Guid>();
            var recordsToRemove = new List<MasterRecord>();

            foreach (var recordId in masterRecordIdsToRemove)
            {
                // Same flow as RemoveRecords: unknown ids are collected here, and the rest are
                // removed as objects below.
                var record = FindMasterRecord(recordId);
                if (record == null)
                {
                    unfoundItems.Add(recordId);
                    continue;
                }

                recordsToRemove.Add(record);
            }

            var x = Remove(recordsToRemove);
            unfoundItems.AddRange(x.Select(r => r.ID_));

            return unfoundItems;
        }

        public IEnumerable<MasterRecord> Remove(IList<MasterRecord> masterRecordsToRemove)
        {
            G2Debug.AssertNotNull(masterRecordsToRemove);

            // Same order as the Record overload: side lists first, then a forced pass over the
            // main set.
            CollectionUtil.RemoveRange(masterRecordsWithDuplicateId, masterRecordsToRemove);
            CollectionUtil.RemoveRange(masterRecordsWithoutMasters, masterRecordsToRemove);
            
            var unremovedItems = masterRecordsToRemove
                .Where(entry => !masterRecords.Remove(entry))
                .ToList();
            return unremovedItems;
        }

        public Record FindRecord(Guid id)
        {
            // SingleOrDefault returns null when nothing matches and throws
            // InvalidOperationException if the set holds two records with this id.
            return Records.SingleOrDefault(record => record.ID_ == id);
        }

        public IEnumerable<Record> FindRecords(IEnumerable<string> tags)
        {
            G2Debug.Assert(tags != null);

            return FindRecords(tags.ToList());
        }

        public IEnumerable<Record> FindRecords(IList<string> tags)
        {
            // A record matches only if it carries every requested tag. For tags [a, b] and record
            // tags [a, b, c], the intersection {a, b} has count 2, which equals 2. An empty tag
            // list matches every record. A list repeating a tag, like [a, a], never matches, since
            // Intersect yields distinct values.
            return Records
                .Where(record => record.Tags_.Intersect(tags).Count() == tags.Count())
                .ToList();
        }

        [Obsolete("In order to find all records deferring to a given master record, some logic needs to be " + 
            "revamped. This will only resolve first order deferences.")]
        public IEnumerable<Record> FindRecords(MasterRecord masterRecord)
        {
            // Names are compared with ==, so this match is case-sensitive, unlike
            // FindMasterRecord(string).
            return Records
                .Where(record => record.MasterRecordType == masterRecord.Name_)
                .ToList();
        }

        public MasterRecord FindMasterRecord(string masterRecordName)
        {
            // OrdinalIgnoreCase treats "Base" and "BASE" as the same name; two such master records
            // make SingleOrDefault throw.
            return MasterRecords.SingleOrDefault(masterRecord =>
                masterRecord.Name_.Equals(masterRecordName, StringComparison.OrdinalIgnoreCase));
        }

        public MasterRecord FindMasterRecord(Guid id)
        {
            return MasterRecords.SingleOrDefault(template => template.ID_ == id);
        }

        public IEnumerable<ResourceID> ReferencedResources
        {
            get
            {
                // Built lazily from the live Records set; only resource-typed properties whose
                // converted id is valid contribute their payload.
                var referencedResources = Records
                    .SelectMany(r => r.Properties.Where(p => p.MetaData.IsResource))
                    .Select(p => p.ValueAsResourceID())
                    .Where(r => r.IsValid)
                    .Select(r => r.Payload);

                return referencedResources;
            }
        }

        public IEnumerable<Record> Add(IEnumerable<Record> items)
        {
            G2Debug.AssertNotNull(items);

            // Concat is lazy over both live sets. Because records come first, a record wins over a
            // master record that shares its id when the id map is built.
            var deferees = records.Concat<PropertyHolder>(masterRecords);
            return Add(items, records, recordsWithDuplicateId, recordsWithoutMasters,
                deferees, AssignDeferee);
        }

        internal IEnumerable<Record> AddWithoutAssigningDeferee(IEnumerable<Record> itemsToAdd)
        {
            G2Debug.AssertNotNull(itemsToAdd);

            return AddWithoutAssigningDeferee(itemsToAdd.ToList());
        }

        internal IEnumerable<Record> AddWithoutAssigningDeferee(IList<Record> itemsToAdd)
        {
            G2Debug.AssertNotNull(itemsToAdd);

            // Every item is listed as an orphan before any parent is looked for, including those
            // that then enter the main set and those rejected as duplicates.
            recordsWithoutMasters.AddRange(itemsToAdd);
            return AddWithoutAssigningDeferee(itemsToAdd, records, recordsWithDuplicateId);
        }

        public IEnumerable<MasterRecord> Add(IEnumerable<MasterRecord> items)
        {
            G2Debug.AssertNotNull(items);

            var deferees = masterRecords;
            return Add(items, masterRecords, masterRecordsWithDuplicateId,
                masterRecordsWithoutMasters, deferees, AssignDeferee);
        }

        internal IEnumerable<MasterRecord> AddWithoutAssigningDeferee(IEnumerable<MasterRecord> itemsToAdd)
        {
            G2Debug.AssertNotNull(itemsToAdd);

            return AddWithoutAssigningDeferee(itemsToAdd.ToList());
        }

        internal IEnumerable<MasterRecord> AddWithoutAssigningDeferee(IList<MasterRecord> itemsToAdd)
        {
            G2Debug.AssertNotNull(itemsToAdd);

            masterRecordsWithoutMasters.AddRange(itemsToAdd);
            return AddWithoutAssigningDeferee(itemsToAdd, masterRecords, masterRecordsWithDuplicateId);
        }

        static IEnumerable<TItem> Add<TItem, TDeferee>(IEnumerable<TItem> itemsToAdd,
            ObservableSet<TItem> itemDestination, ICollection<TItem> itemsWithDuplicateId,
            ICollection<TItem> orphanedItems, IEnumerable<TDeferee> deferees, Func<TItem, TDeferee, VoidResult> assignDeferee)
            where TItem : PropertyHolder
            where TDeferee : PropertyHolder
        {
            G2Debug.AssertNoneNull(itemsToAdd, itemDestination, itemsWithDuplicateId, orphanedItems, deferees,
                assignDeferee);

            // Duplicates are settled before parents are resolved. itemsToAdd is enumerated again
            // below, so it must yield the same items each time.
            var unadded = AddWithoutAssigningDeferee(itemsToAdd, itemDestination, itemsWithDuplicateId);
            // All items, duplicates included, go through parent resolution, and only failures come
            // back.
            var itemsWithoutDeferees = AssignDefereesOn(itemsToAdd, deferees, assignDeferee);

            foreach (var itemWithoutDeferee in itemsWithoutDeferees)
            {
                // A duplicate that was never added stays only in the duplicate-id list: removing
                // it would take the stored entry with its id out of the main set.
                if (unadded.Any(item => ReferenceEquals(item, itemWithoutDeferee)))
                    continue;
                orphanedItems.Add(itemWithoutDeferee);
                // An entry whose parent cannot be resolved is taken back out of the main set and
                // kept only in the orphan list.
                itemDestination.Remove(itemWithoutDeferee);
            }

            // Only the duplicates are returned; orphans are reported through the side lists.
            return unadded;
        }

        /// <summary>
        /// Adds the item unless the set holds an equal one; true if it was added.
        /// </summary>
        static bool AddIfAbsent<TItem>(ObservableSet<TItem> itemDestination, TItem item)
        {
            // Within one batch, a later item equal to an earlier one is caught. For [A, A2] with
            // A2 equal to A, A is added, and then A2 returns false.
            if (itemDestination.Contains(item))
                return false;
            itemDestination.Add(item);
            return true;
        }

        static IEnumerable<TItem> AddWithoutAssigningDeferee<TItem>(IEnumerable<TItem> itemsToAdd,
            ObservableSet<TItem> itemDestination, ICollection<TItem> itemsWithDuplicateId)
            where TItem : PropertyHolder
        {
            G2Debug.AssertNoneNull(itemsToAdd, itemDestination, itemsWithDuplicateId);

            // AddIfAbsent mutates the set inside Where; ToList forces it to run once per item, in
            // order.
            var unadded = itemsToAdd
                .Where(item => !AddIfAbsent(itemDestination, item))
                .ToList();

            CollectionUtil.AddRange(itemsWithDuplicateId, unadded);
            return unadded;
        }

        internal static IEnumerable<Record> AssignDefereesOn(IEnumerable<Record> candidates,
            IEnumerable<PropertyHolder> deferees)
        {
            G2Debug.AssertNoneNull(candidates, deferees);

            // The method group binds to AssignDeferee(Record, PropertyHolder), so a record with an
            // empty DefersTo counts as unresolved.
            return AssignDefereesOn(candidates, deferees, AssignDeferee);
        }

        static IEnumerable<MasterRecord> AssignDefereesOn(IEnumerable<MasterRecord> candidates,
            IEnumerable<MasterRecord> deferees)
        {
            G2Debug.AssertNoneNull(candidates, deferees);

            return AssignDefereesOn(candidates, deferees, AssignDeferee);
        }

        /// <summary>
        /// One static instance shared by every repository and given to each record that defers to
        /// nothing.
        /// </summary>
        static readonly PropertyHolder NIL_MASTER_RECORD = new MasterRecord(new Guid())
        {
            Name_ = "NIL"
        };

        static VoidResult AssignDeferee(Record candidate, PropertyHolder deferee)
        {
            // A non-null deferee is assigned and counts as success.
            if (deferee != null)
            {
                candidate.AssignDeferee(deferee);
                return Result.VoidSuccess();
            }

            // A null deferee arrives only for an empty DefersTo. The record gets the NIL master,
            // but the failure makes the caller list it as an orphan and take it out of the set.
            candidate.AssignDeferee(NIL_MASTER_RECORD);
            return (VoidResult)Result.Failure("Can not assign empt guid to Record '{0}', assigning NIL MasterRecord instead", candidate.ID_);
        }

        static VoidResult AssignDeferee(MasterRecord candidate, MasterRecord deferee)
        {
            // Never reports failure, so a master record with an empty DefersTo is passed null and
            // stays in the set rather than being orphaned.
            candidate.AssignDeferee(deferee);
            return Result.VoidSuccess();
        }

        static IEnumerable<TCandidate> AssignDefereesOn<TCandidate, TDeferee>(IEnumerable<TCandidate> candidates,
            IEnumerable<TDeferee> deferees, Func<TCandidate, TDeferee, VoidResult> assignDefereeToCandidate)
            where TCandidate : PropertyHolder
            where TDeferee : PropertyHolder
        {
            G2Debug.AssertNoneNull(candidates, deferees, assignDefereeToCandidate);

            var unresolvedDeferees = new List<TCandidate>();
            // The map is built from the candidates first, so an entry can defer to another in the
            // same batch regardless of order. The first entry seen with an id wins, and the
            // ContainsKey check keeps Dictionary.Add from throwing on a repeated id.
            var idsToEntries = new Dictionary<Guid, PropertyHolder>();
            foreach (var propertyHolder in candidates.Concat<PropertyHolder>(deferees))
            {
                if (!idsToEntries.ContainsKey(propertyHolder.ID_))
                {
                    idsToEntries.Add(propertyHolder.ID_, propertyHolder);
                }
            }

            foreach (var candidate in candidates)
            {
                if (candidate.DefersTo == Guid.Empty)
                {
                    // With no parent id, the callback alone decides whether the candidate counts
                    // as resolved.
                    var unassigned = assignDefereeToCandidate(candidate, default(TDeferee));
                    if (unassigned.HasFailed)
                    {
                        unresolvedDeferees.Add(candidate);
                    }
                    continue;
                }

                PropertyHolder propertyHolderDeferee;
                if (idsToEntries.TryGetValue(candidate.DefersTo, out propertyHolderDeferee))
                {
                    // The cast is only valid if the mapped entry is a TDeferee; in the two shown
                    // uses it is.
                    var unassigned = assignDefereeToCandidate(candidate, (TDeferee) propertyHolderDeferee);
                    if (!unassigned.HasFailed)
                    {
                        continue;
                    }
                }

                // Reached when the parent id is not in the map or when assigning the found parent
                // failed.
                unresolvedDeferees.Add(candidate);
            }

            return unresolvedDeferees;
        }
    }
}
