/*
 * Keeps every engine-connection entry and mirrors a filtered, sorted view of them into the list
 * box. Settings updates create and drop entries, and each per-key setter finds an entry, changes
 * it and passes it to RefreshItems. RefreshItems hides non-connectable entries while the filter
 * condition is on and compares the result with the list box contents. It replaces the items only
 * when the two differ or a changed entry is visible. The order is connectable first, then most
 * recently used, then name or id, and listEmpty follows the visible count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.ToolsBase.Model.EngineInterface;

namespace RENNOTIX.Tools.Editor.Views.EngineConnections
{
	/// <summary>
	/// Encapsulates the Connection model and View Model.
	/// Updating the Model should make the View update itself.
	/// Every call to the Model should up-date the View accordingly.
	/// </summary>
	internal sealed class EngineConnectionsBinder : DisposableUtil.ManagedStrictDisposable
	{
		#region fields

		EngineConnectionsListBox enginesListBox;

		readonly ActionGroup contextMenuActions = new ActionGroup("EngineConnectionsView.ContextMenuGroup");

		readonly ObservableProperty<bool> listEmpty = new ObservableProperty<bool>(true);
		readonly SimpleCondition filterUnavailableEntries = new SimpleCondition((string)null);

		/// <summary>
		/// Every known entry, visible or not; the list box holds only those that pass PassesFilter.
		/// </summary>
		readonly List<EngineConnectionsEntry> allEntries = new List<EngineConnectionsEntry>();

		#endregion

		public EngineConnectionsBinder(EngineConnectionsListBox enginesListBox)
		{
			// Actions added to this group show up in the list box's context menu, and any change
			// to the filter refreshes the visible set.
			contextMenuActions.RegisterToolStrip(enginesListBox.ContextMenuStrip);
			filterUnavailableEntries.Changed += filterUnavailableEntries_Changed;

			this.enginesListBox = enginesListBox;
		}

		public ReadOnlyObservableProperty<bool> ListEmpty { get { return listEmpty; } }
		public SimpleCondition FilterUnavailableEntries { get { return filterUnavailableEntries; } }

		public EngineConnectionsDiagnostics Diagnostics { get; set; }

		public ActionGroup ContextMenuActions { get { return contextMenuActions; } }

		/// <summary>
		/// Returns a copy, so callers can enumerate it while entries change.
		/// </summary>
		public IEnumerable<EngineConnectionsEntry> Entries { get { return allEntries.ToList(); } }
		/// <summary>
		/// Indexes the visible, sorted list box items rather than allEntries, so an index matches
		/// what the user sees.
		/// </summary>
		public EngineConnectionsEntry this[int index] { get { return (EngineConnectionsEntry)enginesListBox.Items[index]; } }

		#region Model updateing methods

		/// <summary>
		/// Unknown keys are skipped, and all found entries are refreshed in one pass.
		/// </summary>
		public void SetExpanded(IEnumerable<PassiveEngineKey> keys, bool expanded)
		{
			var expandedEntries = new List<EngineConnectionsEntry>();

			foreach (var key in keys)
			{
				var entry = GetEntry(key);
				if (entry != null)
				{
					entry.Expanded = expanded;
					expandedEntries.Add(entry);
				}
			}

			RefreshItems(expandedEntries);
		}

		/// <summary>
		/// The status is copied from the engine's connection, so engine must be non-null.
		/// </summary>
		public void SetEngine(PassiveEngineKey key, EngineController engine)
		{
			var entry = GetEntry(key);
			if (entry != null)
			{
				entry.Engine = engine;
				entry.ConnectionStatus = engine.Connection.DetailedConnectionStatus;
				RefreshItems(entry);
			}
		}

		public void SetConnectionStatus(PassiveEngineKey key, DetailedConnectionStatus connectionStatus)
		{
			var entry = GetEntry(key);
			if (entry != null)
			{
				entry.ConnectionStatus = connectionStatus;

				if (entry.ConnectionStatus == DetailedConnectionStatus.connectedState)
				{
					// Stamping lastUsed on connect moves the entry ahead of other connectable
					// entries in the sort. The entry is passed to RefreshItems so the new order
					// shows even when membership is unchanged.
					entry.Info.lastUsed = DateTime.UtcNow;
				}

				RefreshItems(entry);
			}
		}

		public void IncreaseProgressTickCount(PassiveEngineKey key)
		{
			var entry = GetEntry(key);
			if (entry != null)
			{
				// A progress tick counts as a sign of life, so it clears the not-responding flag.
				entry.IsNotResponding = false;
				entry.IncreaseProgressTickCount();
				RefreshItems(entry);
			}
		}

		public void SetNotResponding(PassiveEngineKey key)
		{
			var entry = GetEntry(key);
			// Refreshes only on the change to not responding, so repeated calls cause no redraw.
			if (entry != null && !entry.IsNotResponding)
			{
				entry.IsNotResponding = true;
				RefreshItems(entry);
			}
		}

		public void SetTargetManagerAvailability(IEnumerable<PassiveEngineKey> keysFoundInTargetManager)
		{
			var entriesWithUpdatedAvailabilities = new List<EngineConnectionsEntry>();
			foreach (var entry in allEntries)
			{
				var availableByTargetManager = keysFoundInTargetManager.Contains(entry.Info.Key);
				// Only entries whose TargetManager flag changes are updated and refreshed, and
				// other availability bits stay untouched. E.g. Ping|TargetManager with the key
				// absent becomes Ping.
				var wasAvailableByTargetManager = !((entry.Availability & TargetAvailability.TargetManager) == 0);

				if (wasAvailableByTargetManager != availableByTargetManager)
				{
					entry.Availability &= ~TargetAvailability.TargetManager;
					if (availableByTargetManager)
					{
						entry.Availability |= TargetAvailability.TargetManager;
					}

					entriesWithUpdatedAvailabilities.Add(entry);
				}
			}

			if (!entriesWithUpdatedAvailabilities.IsNullOrEmpty())
			{
				RefreshItems(entriesWithUpdatedAvailabilities);
			}
		}

		public void SetPingAvailability(PassiveEngineKey key, bool isAvailableByPing)
		{
			var entry = GetEntry(key);
			if (entry != null)
			{
				var wasAvailableByPing = !((entry.Availability & TargetAvailability.Ping) == 0);

				if (wasAvailableByPing != isAvailableByPing)
				{
					entry.Availability &= ~TargetAvailability.Ping;
					if (isAvailableByPing)
					{
						entry.Availability |= TargetAvailability.Ping;
					}

					RefreshItems(entry);
				}
			}
		}

		#endregion

		public void UpdateListFromSettings(IEnumerable<PassiveEngineInfo> passiveEngineInfos)
		{
			// A null list removes every entry.
			if (passiveEngineInfos == null)
			{
				allEntries.Clear();
				RefreshItems();
			}
			else
			{
				// Every entry starts marked for removal, and each one whose info matches an
				// incoming info is unmarked; the rest are dropped. An info seen again matches its
				// existing entry, so no duplicate is added.
				var entriesToBeRemoved = new Set<EngineConnectionsEntry>(allEntries);

				foreach (var info in passiveEngineInfos)
				{
					var existingEntry = GetEntry(info);
					if (existingEntry != null)
					{
						entriesToBeRemoved.Remove(existingEntry);
						continue;
					}
					var newEntry = new EngineConnectionsEntry(info);
					allEntries.Add(newEntry);
				}
				allEntries.RemoveRange(entriesToBeRemoved);
				// Passing every entry makes any visible entry count as changed, so the list box is
				// rebuilt whenever something is visible.
				RefreshItems(allEntries);
			}
		}

		protected override void DisposeManagedResources()
		{
			if (enginesListBox != null)
			{
				enginesListBox = null;
			}
		}

		void filterUnavailableEntries_Changed(Condition sender)
		{
			RefreshItems();
		}

		EngineConnectionsEntry GetEntry(PassiveEngineKey key)
		{
			return allEntries.FirstOrDefault(entry => entry.Info.Key == key);
		}

		EngineConnectionsEntry GetEntry(PassiveEngineInfo info)
		{
			return allEntries.FirstOrDefault(entry => entry.Info == info);
		}

		void RefreshItems(params EngineConnectionsEntry[] changedEntries)
		{
			// Called with no arguments, the params array is empty, so a refresh happens only when
			// the visible set differs from the list box.
			RefreshItems((IEnumerable<EngineConnectionsEntry>)changedEntries);
		}

		void RefreshItems(IEnumerable<EngineConnectionsEntry> changedEntries)
		{
			var entries =
				allEntries
				.Where(PassesFilter)
				.ToList();

			var changedEntriesInList =
				entries
				.Intersect(changedEntries)
				.ToList();

			var diffList = new DiffList<EngineConnectionsEntry>(entries, enginesListBox.Items.Cast<EngineConnectionsEntry>());
			// The visible list is compared before it is sorted. Items are replaced when DiffList
			// finds a difference or a changed entry is visible.
			if (diffList.IsEmpty && changedEntriesInList.IsNullOrEmpty())
				return;

			entries.Sort(CompareEngineConnectionsEntries);

			enginesListBox.ReplaceItems(entries);
			listEmpty.Value = entries.IsNullOrEmpty();
		}

		static int CompareEngineConnectionsEntries(EngineConnectionsEntry x, EngineConnectionsEntry y)
		{
			int result;

			// Negated so that connectable entries come first and newer lastUsed values come before
			// older ones.
			result = -x.IsConnectable.CompareTo(y.IsConnectable);
			if (result != 0)
				return result;

			result = -x.Info.lastUsed.CompareTo(y.Info.lastUsed);
			if (result != 0)
				return result;

			// Falls back from name to id to the empty string; string.CompareTo compares using the
			// current culture.
			string xName = x.Info.name ?? x.Info.id ?? string.Empty;
			string yName = y.Info.name ?? y.Info.id ?? string.Empty;
			return xName.CompareTo(yName);
		}

		bool PassesFilter(EngineConnectionsEntry entry)
		{
			// SimpleCondition is read as a bool here; when it is off, every entry is visible.
			if (!filterUnavailableEntries)
				return true;

			return entry.IsConnectable;
		}
	}
}
