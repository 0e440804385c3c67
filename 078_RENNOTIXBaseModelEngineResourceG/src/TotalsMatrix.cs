/*
 * Keeps running totals of a source resource table, with one destination row per combination of
 * target platform, partition, owner and global flag. A source row change is applied by subtracting
 * the old version from the matching rows and adding the new one. Partitions are counted, so a
 * partition's block of rows exists only while some source row uses it. The indexer combines these
 * rows into a fresh row for a query, summing over whichever owners and global values are left
 * open. A default partition, with an empty streaming state and a null template root, is present
 * from construction and again after Clear.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RENNOTIX.Tools.BudgetModel;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Base.Model.Budgets;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
    public sealed class TotalsMatrix : Totals, ITotalsMatrix
    {
        public TotalsMatrix(System.Data.DataTable srcTable, int nonDataColumnCount) :
            base(srcTable, nonDataColumnCount)
        {
            // Existing source rows are not replayed here; the assert requires an empty table.
            G2Debug.Assert(srcTable.Rows.Count == 0, "Creating from non-empty table not supported.");
            AddPartition(new Partition(EntityID.Empty, (EntityID)null));
        }

        public DataRow this[TargetPlatformID platformID, Partition partition, bool? global]
        {
            get
            {
                return this[platformID, partition, null, global];
            }
        }

        public DataRow this[TargetPlatformID platformID, Partition partition, RuntimeResourceOwnerID? ownerID, bool? global]
        {
            get
            {
                G2Debug.Assert(partition != null);

                // The result starts as a fresh row from CreateDetachedRow; a partition with
                // wildcards gets it back with nothing added.
                var result = CreateDetachedRow();

                if (partition.ContainsWildcards)
                {
                    return result;
                }

                // A null global sums both the true and false rows, and a null ownerID sums every
                // registered owner. Example: global null with three owners adds six rows per
                // partition queried.
                IEnumerable<bool> globalCandidates = global.HasValue ? new[] { global.Value } : allGlobalValues;
                IEnumerable<RuntimeResourceOwner> ownerCandidates = ownerID.HasValue ? new[] { Singleton<RuntimeResourceOwnerFactory>.Instance[ownerID.Value] } : Singleton<RuntimeResourceOwnerFactory>.Instance.Owners;
                foreach (var globalCandidate in globalCandidates)
                {
                    foreach (var ownerCandidate in ownerCandidates)
                    {
                        // First adds the totals shared by the template root, which are stored
                        // under the partition with an empty streaming state.
                        AddAllowDBNull(result, FindRow(platformID, new Partition(EntityID.Empty, partition.TemplateRootID), ownerCandidate.ID, globalCandidate));
                    }
                }

                // The specific streaming state's own rows are added on top only when that
                // partition is counted; an uncounted partition has no rows of its own.
                if (partition.StreamingStateID != EntityID.Empty && partitions.Keys.Contains(partition))
                {
                    foreach (var globalCandidate in globalCandidates)
                    {
                        foreach (var ownerCandidate in ownerCandidates)
                        {
                            AddAllowDBNull(result, FindRow(platformID, partition, ownerCandidate.ID, globalCandidate));
                        }
                    }
                }

                return result;
            }
        }

        public IEnumerable<Partition> Partitions
        {
            get
            {
                return partitions.Keys;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void Clear()
        {
            base.Clear();
            partitions.Clear();
            // The default partition is restored after clearing, so its rows exist again.
            AddPartition(new Partition(EntityID.Empty, (EntityID)null));
        }

        protected override void Reset()
        {
            base.Reset();

            // Rebuilds the totals by adding every current source row again.
            foreach (DataRow srcRow in SrcTable.Rows)
            {
                Update(srcRow, DataRowVersion.Current, true);
            }
        }

        protected override void tableChangeEventAdapter_TableChanged(object source, TableChangeEventArgs e)
        {
            switch (e.ChangeType)
            {
                case RENNOTIX.Tools.BudgetModel.TableChangeType.Add:
                case RENNOTIX.Tools.BudgetModel.TableChangeType.Change:
                case RENNOTIX.Tools.BudgetModel.TableChangeType.Remove:
                    // Whichever versions the event carries are applied, the old one subtracted and
                    // the new one added, and listeners are then notified once.
                    if (e.OldVersion != null)
                    {
                        Update(e.Row, e.OldVersion.Value, false);
                    }
                    if (e.NewVersion != null)
                    {
                        Update(e.Row, e.NewVersion.Value, true);
                    }
                    RaiseChanged();
                    break;

                case RENNOTIX.Tools.BudgetModel.TableChangeType.Reset:
                    Reset();
                    RaiseChanged();
                    break;
            }
        }

        protected override void Update(DataRow srcRow, DataRowVersion version, bool add)
        {
            var targetPlatform = srcRow[RuntimeResourceList.TARGET_PLATFORM, version];
            var ownerID = srcRow[RuntimeResourceList.OWNER, version];

            // A row without a platform or an owner cannot be placed in any total and is ignored.
            if (targetPlatform is System.DBNull
                || ownerID is System.DBNull)
            {
                return;
            }

            // Missing partitions or global values fall back to the list's default partitions and
            // to false.
            var partitions = DataRowUtil.GetValueOrDefault<IList<Partition>>(srcRow, RuntimeResourceNode.PARTITIONS.Name, version, RuntimeResourceList.defaultPartitionsValue);
            var global = DataRowUtil.GetValueOrDefault(srcRow, RuntimeResourceNode.GLOBAL.Name, version, false);

            foreach (var partition in partitions)
            {
                if (add)
                {
                    // When adding, the partition is counted first, so its rows exist before
                    // FindRow.
                    AddPartition(partition);
                }

                var dstRow = FindRow(
                    (TargetPlatformID)targetPlatform,
                    partition,
                    (RuntimeResourceOwnerID)ownerID,
                    global);

                G2Debug.Assert(dstRow != null);

                dstRow.BeginEdit();
                AddAllowDBNull(dstRow, srcRow, version, add);
                dstRow.EndEdit();

                if (!add)
                {
                    // When removing, the partition is released only after subtraction, so the row
                    // still exists when found; the last release deletes the rows.
                    RemovePartition(partition);
                }
            }
        }

        void AddPartition(Partition partition)
        {
            // Only the first use of a partition creates rows: two global values times every
            // platform times every owner, for example 2 × 3 × 4 = 24 rows with three platforms and
            // four owners.
            if (partitions.Add(partition) > 1)
            {
                return;
            }

            foreach (var globalValue in allGlobalValues)
            {
                foreach (var platform in Singleton<TargetPlatformFactory>.Instance.All)
                {
                    foreach (var owner in Singleton<RuntimeResourceOwnerFactory>.Instance.Owners)
                    {
                        AddRow(platform.ID, partition, owner.ID, globalValue);
                    }
                }
            }
        }

        void RemovePartition(Partition partition)
        {
            // Rows are deleted only when the count returned by Remove reaches zero.
            if (partitions.Remove(partition) != 0)
            {
                return;
            }

            foreach (var globalValue in allGlobalValues)
            {
                foreach (var platform in Singleton<TargetPlatformFactory>.Instance.All)
                {
                    foreach (var owner in Singleton<RuntimeResourceOwnerFactory>.Instance.Owners)
                    {
                        DeleteRow(platform.ID, partition, owner.ID, globalValue);
                    }
                }
            }
        }

        readonly CounterSet<Partition> partitions = new CounterSet<Partition>();
        /// <summary>
        /// Both global values, used whenever rows are created, deleted or summed without a given
        /// flag.
        /// </summary>
        readonly bool[] allGlobalValues = { true, false };
    }
}
