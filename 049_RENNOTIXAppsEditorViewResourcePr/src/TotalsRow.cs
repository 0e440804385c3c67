/*
 * Shows a single totals line in an Xceed grid. The title appears in the column named by
 * titleFieldName, and each other column shows a storage-size total read from the SimpleTotals data
 * row, optionally as used/budget with a percentage taken from the manager's budget. Changing
 * Manager, Totals, ShowBudgets or the budget filter invalidates the row. Change events from the
 * totals and budget changes go through updateLimiter, which calls Refresh when it fires. The row
 * subscribes to events on the objects it is given, so Dispose must be called to detach those
 * handlers; the finalizer reports a missed call.
 */
using System;
using Xceed.Grid;
using G2Utility = RENNOTIX.Tools.G2Utility;
using RuntimeResourceGraph = RENNOTIX.Base.Model.EngineResourceGraph;
using Budgets = RENNOTIX.Base.Model.Budgets;
using ToolsBase = RENNOTIX.Tools.Base;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    internal sealed class TotalsRow : CellRow, System.IDisposable
    {
        public TotalsRow(string title, string titleFieldName)
        {
            this.title = title;
            this.titleFieldName = titleFieldName;
            this.updateLimiter = new RENNOTIX.Tools.G2Utility.FloodProtectedDelegate();
            this.updateLimiter.Invoked += new G2Utility.GenericDelegates.VoidFunc(this.updateLimiter_Invoked);
        }

        public RuntimeResourceGraph.RuntimeResourceManager Manager
        {
            get { return this.manager; }
            // The old manager is unsubscribed before being replaced, so a manager the row no
            // longer uses cannot keep invalidating it; assigning null only detaches.
            set
            {
                if (this.manager != null)
                {
                    this.manager.BudgetChanged -= this.manager_BudgetChanged;
                }
                this.manager = value;
                if (this.manager != null)
                {
                    this.manager.BudgetChanged += this.manager_BudgetChanged;
                }
                this.Refresh();
            }
        }

        public RuntimeResourceGraph.SimpleTotals Totals
        {
            get { return this.totals; }
            set
            {
                // Detaching before reassigning keeps at most one Changed subscription, even when
                // the same totals object is assigned twice.
                if (this.totals != null)
                {
                    this.totals.Changed -= this.totals_Changed;
                    this.totals = null;
                }
                if (value != null)
                {
                    this.totals = value;
                    this.totals.Changed += this.totals_Changed;
                }
                this.Refresh();
            }
        }

        public bool ShowBudgets
        {
            get { return this.showBudgets; }
            set
            {
                this.showBudgets = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// The filters only matter in GetValue when ShowBudgets is on and a manager with a budget
        /// is set; a null owner filter is passed to GetAmount as is.
        /// </summary>
        public void SetBudgetFilter(G2Utility.TargetPlatformID newTargetPlatformFilter, Budgets.RuntimeResourceOwnerID? newOwnerFilter)
        {
            this.targetPlatformFilter = newTargetPlatformFilter;
            this.ownerFilter = newOwnerFilter;

            this.Refresh();
        }

        public object GetValue(string fieldName)
        {
            // The title column wins, even when no totals are set.
            if (fieldName == titleFieldName)
            {
                return this.title;
            }
            else if (this.totals == null)
            {
                return System.DBNull.Value;
            }
            else
            {
                int index = this.totals.Value.Table.Columns.IndexOf(fieldName);
                // A column missing from the totals table, or a null value in it, shows as an empty
                // cell.
                if (index == -1 || this.totals.Value[index] is System.DBNull)
                {
                    return System.DBNull.Value;
                }
                else if (this.totals.Value.Table.Columns[index].DataType != typeof(Budgets.StorageSize))
                {
                    return System.DBNull.Value;
                }
                else
                {
                    Budgets.StorageSize value = (Budgets.StorageSize)this.totals.Value[index];
                    G2Utility.Pool memoryPool;
                    // The pool is looked up by the column name, so the column names must match
                    // pool keys; without a pool the plain size is shown.
                    G2Utility.Singleton<G2Utility.PoolFactory>.Instance.TryGetValue(fieldName, out memoryPool);
                    if (this.showBudgets == false || this.manager == null || this.manager.Budget == null || memoryPool == null)
                    {
                        return value;
                    }
                    else
                    {
                        Budgets.StorageSize budget = this.manager.Budget.GetAmount(this.targetPlatformFilter, memoryPool.ID, this.ownerFilter);
                        float percent;
                        // For example, 3 MB used against a 4 MB budget gives 0.75, shown as 75.0%.
                        if (budget.Bytes != 0)
                        {
                            percent = (float)value.Bytes / (float)budget.Bytes;
                        }
                        else
                        {
                            // A zero budget has no ratio: zero usage counts as 0%, and any usage
                            // counts as infinite.
                            percent = value.Bytes == 0 ? 0 : float.PositiveInfinity;
                        }
                        // A negative ratio is shown as "?%" rather than a percentage.
                        return string.Format("{0}/{1} ({2})",
                            value.ToString(2u, Budgets.StorageUnit.MB, false),
                            budget.ToString(2u, Budgets.StorageUnit.MB, false),
                            percent >= 0 ? string.Format("{0:P1}", percent) : "?%");
                    }
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~TotalsRow()
        {
            // Passes false so that no managed members are touched from the finalizer thread.
            RENNOTIX.Tools.Base.G2Debug.Fail("Dispose was not called.");
            this.Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // The setters detach the event handlers. Totals is cleared before the limiter is
            // disposed, so no totals event can reach a disposed limiter.
            if (disposing && this.updateLimiter != null)
            {
                this.Totals = null;
                G2Utility.DisposableUtil.DisposeAndNull(ref this.updateLimiter);
                this.Manager = null;
            }
        }

        /// <summary>
        /// Copies only the manager reference and does not subscribe to its events; used only by
        /// CreateInstance.
        /// </summary>
        private TotalsRow(TotalsRow template)
            : base(template)
        {
            this.manager = template.manager;
        }

        protected sealed override System.Type CellType
        {
            get { return typeof(TotalsCell); }
        }

        protected sealed override Xceed.Grid.Cell CreateCell(Xceed.Grid.Column parentColumn)
        {
            // Each cell gets this row so it can reach its owning TotalsRow.
            return new TotalsCell(parentColumn, this);
        }

        protected sealed override Xceed.Grid.Row CreateInstance()
        {
            // Duplication is reported as unexpected, but a copy is still returned.
            RENNOTIX.Tools.Base.G2Debug.Fail("Not designed to be duplicated.");
            return new TotalsRow(this);
        }

        #region Event Handlers
        void manager_BudgetChanged(object sender, Budgets.Budget newBudget)
        {
            // Budget changes are ignored while budgets are hidden, because the cells do not show
            // them then.
            if (this.showBudgets == true)
            {
                this.updateLimiter.Invoke();
            }
        }

        void totals_Changed()
        {
            // Routed through updateLimiter rather than refreshing directly.
            this.updateLimiter.Invoke();
        }

        void updateLimiter_Invoked()
        {
            this.Refresh();
        }
        #endregion Event Handlers

        #region Implementation
        private void Refresh()
        {
            // Only marks the row for repainting; no values are cached here.
            this.Invalidate();
        }
        #endregion Implementation

        #region Private Data

        private RENNOTIX.Tools.G2Utility.FloodProtectedDelegate updateLimiter = new RENNOTIX.Tools.G2Utility.FloodProtectedDelegate();
        private RuntimeResourceGraph.SimpleTotals totals;
        private RuntimeResourceGraph.RuntimeResourceManager manager;
        private G2Utility.TargetPlatformID targetPlatformFilter;
        private Budgets.RuntimeResourceOwnerID? ownerFilter = null;
        private readonly string title;
        private readonly string titleFieldName;
        private bool showBudgets = false;
        #endregion Private Data
    }
}
