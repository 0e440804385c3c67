/*
 * Shows budget spending as one stacked bar graph per target platform in a tool strip, with one bar
 * dimension per pool giving spent bytes as a fraction of the budget. The constructor creates the
 * graphs and draws them once. Changes to the live totals reach UpdateGraphs only through
 * barGraphUpdateLimiter, while owner and partition filter changes redraw at once. A double-click
 * is mapped back to its platform and raised as GraphDoubleClicked. Disposal detaches every handler
 * and removes and disposes the graphs.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using RENNOTIX.Tools.Base;

#endregion

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler {
	internal sealed class BudgetGraphBinding : DisposableUtil.ManagedStrictDisposable {
		internal event Action<TargetPlatformID?> GraphDoubleClicked;

		internal BudgetGraphBinding(
			RuntimeResourceService service,
			RuntimeResourceListFilterBinding filterBinding,
			ToolStrip graphToolStrip
			) {
			this.service = service;
			this.filterBinding = filterBinding;
			this.graphToolStrip = graphToolStrip;

			// Create graphs tool strip.
			foreach (TargetPlatform p in Singleton<TargetPlatformFactory>.Instance.All) {
				this.budgetGraphs[p.ID] = new ToolStripStackedBarGraph();
				// Each graph gets one slot for every known pool, but UpdateGraphs fills slots from
				// 0 upward in the order of that platform's own pools.
				this.budgetGraphs[p.ID].Control.DimensionCount = Singleton<PoolFactory>.Instance.All.Count();
				this.budgetGraphs[p.ID].Control.Icon = Singleton<RENNOTIX.ToolsBase.BudgetIcons.IconMap>.Instance[p.ID];
				this.budgetGraphs[p.ID].DoubleClick += this.OnBudgetGraphDoubleClick;
				graphToolStrip.Items.Add(this.budgetGraphs[p.ID]);
			}

			service.LiveManager.Totals.Changed += this.service_LiveManager_TotalsChanged;
			// Draws once here, so the graphs show data before any totals or filter event fires.
			this.UpdateGraphs();
			this.barGraphUpdateLimiter.Invoked += this.UpdateGraphs;

			// Watch filter for changes.
			filterBinding.OwnerFilterChanged += this.filter_OwnerFilterChanged;
			filterBinding.PartitionFilterChanged += this.filter_PartitionFilterChanged;
		}

		protected override void DisposeManagedResources() {
			// Detach from events.
			this.service.LiveManager.Totals.Changed -= this.service_LiveManager_TotalsChanged;
			// DisposeAndNull on the next line sets the field to null, and this check skips the
			// detach if it is already null.
			if (this.barGraphUpdateLimiter != null) {
				this.barGraphUpdateLimiter.Invoked -= this.UpdateGraphs;
			}
			DisposableUtil.DisposeAndNull(ref this.barGraphUpdateLimiter);

			// Remove graphs.
			if (this.graphToolStrip != null) {
				foreach (ToolStripStackedBarGraph g in this.budgetGraphs.Values) {
					this.graphToolStrip.Items.Remove(g);
					g.Dispose();
				}
			}
			this.budgetGraphs.Clear();
			this.graphToolStrip = null;

			// Release filter binding.
			if (this.filterBinding != null) {
				this.filterBinding.OwnerFilterChanged -= this.filter_OwnerFilterChanged;
				this.filterBinding.PartitionFilterChanged -= this.filter_PartitionFilterChanged;
				this.filterBinding = null;
			}

			// Release service.
			this.service = null;
		}

		private void OnBudgetGraphDoubleClick(Object sender, EventArgs e) {
			// Which platform?
			TargetPlatformID? targetPlatformID = null;
			ToolStripStackedBarGraph graph = (ToolStripStackedBarGraph)sender;
			// Finds the platform by matching the sender to a stored graph. If no graph matches,
			// listeners receive null.
			foreach (KeyValuePair<TargetPlatformID, ToolStripStackedBarGraph> p in this.budgetGraphs) {
				if (p.Value == graph) {
					targetPlatformID = Singleton<TargetPlatformFactory>.Instance[p.Key].ID;
					break;
				}
			}

			// Notify listeners.
			this.RaiseGraphDoubleClicked(targetPlatformID);
		}

		// Stateful services.
		private RuntimeResourceService service;
		private RuntimeResourceListFilterBinding filterBinding;
		private ToolStrip graphToolStrip;

		// Stateful UI variables.
		private readonly Dictionary<TargetPlatformID, ToolStripStackedBarGraph> budgetGraphs = new Dictionary<TargetPlatformID, ToolStripStackedBarGraph>();
		private FloodProtectedDelegate barGraphUpdateLimiter = new FloodProtectedDelegate();

		#region Event handler listeners

		private void service_LiveManager_TotalsChanged() {
			this.barGraphUpdateLimiter.Invoke();
		}

		private void filter_PartitionFilterChanged(Partition newValue, Partition oldValue) {
			this.UpdateGraphs();
		}

		private void filter_OwnerFilterChanged(RuntimeResourceOwner newValue, RuntimeResourceOwner oldValue) {
			this.UpdateGraphs();
		}

		#endregion

		#region Support methods

		private void UpdateGraphs() {
			// Globals count as included when no budget is loaded. In that case null is passed to
			// the totals lookup, and false is passed only when a loaded budget leaves globals out.
			bool includeGlobals = this.service.LiveManager.Budget == null || this.service.LiveManager.Budget.IncludeGlobalResources;
			Nullable<bool> includeGlobalResources = !includeGlobals ? (bool?)false : null;

			foreach (TargetPlatform platform in Singleton<TargetPlatformFactory>.Instance.All) {
				StackedBarGraph graph = this.budgetGraphs[platform.ID].Control;

				// Fetch budget aggregate data.
				Nullable<RuntimeResourceOwnerID> ownerID = filterBinding.OwnerFilter == null ? null : (RuntimeResourceOwnerID?)filterBinding.OwnerFilter.ID;
				DataRow totalRow = this.service.LiveManager.Totals[platform.ID, filterBinding.PartitionFilter, ownerID, includeGlobalResources];

				// Fetch budget sizes.
				Dictionary<PoolID, StorageSize> budget = new Dictionary<PoolID, StorageSize>();
				foreach (PoolID p in platform.Pools) {
					// With no budget loaded, every pool gets a zero-byte budget.
					budget[p] = this.service.LiveManager.Budget != null ? this.service.LiveManager.Budget.GetAmount(platform.ID, p, ownerID) : default(StorageSize);
				}

				// Add up aggregate pool sizes.
				Dictionary<PoolID, StorageSize> totals = new Dictionary<PoolID, StorageSize>();
				foreach (PoolID p in platform.Pools) {
					totals.Add(p, default(StorageSize));
					// Totals columns are named after pools. A missing column or a DBNull cell
					// leaves that pool's total at zero.
					int index = totalRow.Table.Columns.IndexOf(p.ToString());
					if (index != -1 && !(totalRow[index] is DBNull)) {
						totals[p] += (StorageSize)totalRow[index];
					}
				}

				// Update graph values.
				String ownerName = (filterBinding.OwnerFilter != null ? filterBinding.OwnerFilter.Name : "Any");
				String tooltip = String.Format("Budget spending for {0} on {1} ({2}) (globals {3}):", ownerName.ToLower(), platform.Name, filterBinding.PartitionFilterName, includeGlobals ? "included" : "omitted");
				int dimension = 0;
				foreach (PoolID p in platform.Pools) {
					float percentOfBudget;
					StorageSize requestedSize = budget[p];
					// For example, 150 MB spent against a 100 MB budget gives 1.5, shown as
					// 150.0%. A zero budget gives -1 when nothing is spent, shown as "?%". It
					// gives positive infinity when something is spent.
					if (requestedSize.Bytes != 0) {
						percentOfBudget = (float)(totals[p].Bytes) / (float)(budget[p].Bytes);
					} else {
						percentOfBudget = (totals[p].Bytes == 0) ? -1.0f : float.PositiveInfinity;
					}
					graph[dimension] = percentOfBudget;
					// The bar title is the first character of the pool name, so the name must not
					// be empty.
					graph.SetTitle(dimension, p.ToString().Substring(0, 1));

					// Adds one tooltip line per pool with spent and budget sizes. Negative
					// fractions are printed as "?%" instead of a percentage.
					tooltip += String.Format("\n{0}: {1}/{2} ({3})", p, totals[p].ToString(2, StorageUnit.Bytes, true), budget[p].ToString(2, StorageUnit.Bytes, true), percentOfBudget >= 0.0f ? String.Format("{0:P1}", percentOfBudget) : "?%");
					++dimension;
				}

				graph.ToolTipText = tooltip;
			}
		}

		#endregion

		#region Raise methods

		/// <summary>
		/// The null check means a double-click with no subscribers raises nothing.
		/// </summary>
		private void RaiseGraphDoubleClicked(TargetPlatformID? targetPlatformID) {
			if (this.GraphDoubleClicked != null) {
				this.GraphDoubleClicked(targetPlatformID);
			}
		}

		#endregion
	}
}
