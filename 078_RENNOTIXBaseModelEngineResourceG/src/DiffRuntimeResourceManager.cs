using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;


namespace RENNOTIX.Base.Model.EngineResourceGraph {

    /// <summary>
    /// An <see cref="IRuntimeResourceManager"/> that can be created and populated as a diff.
    /// </summary>
    public sealed class DiffRuntimeResourceManager : RuntimeResourceManager {

        /// <summary>
        /// Retrieves the resource list source that has the specified version.
        /// </summary>
        /// <param name="version">
        /// The version to retrieve the source for.
        /// </param>
        /// <returns>
        /// The resource list source that has the specified version.
        /// </returns>
        /// <remarks>
        /// <see cref="RuntimeResourceListItem.Metrics"/> instances originating from the returned
        /// instance are augmented with version information wrt. to other instances that originated
        /// from this diff instance.
        /// </remarks>
        public RuntimeResourceList GetVersionContents(DataVersion version) {
            // Returns null when no list is registered for the version, which happens before the
            // first SetVersionContents, after Dispose, or when null was passed for that version.
            RuntimeResourceList result;
            return sourceLists.TryGetValue(version, out result)
                ? result
                : null;
        }


        /// <summary>
        /// Defines the souce lists to use for calculating the diff.
        /// </summary>
        /// <param name="oldList">
        /// The runtime resource list containing the old version data; or <see langword="null"/>.
        /// </param>
        /// <param name="newList">
        /// The runtime resource list containing the new version data; or <see langword="null"/>.
        /// </param>
        /// <returns>
        /// The resource list that has the specified version.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="oldList"/> is <see langword="null"/>.
        /// or
        /// <paramref name="newList"/> is <see langword="null"/>.
        /// </exception>
        /// <remarks>
        /// <para>
        /// This method triggers recalculation of the whole diff data. While this takes place, the
        /// resources in this instances are changed without causing notifications to take place.
        /// </para>
        /// <para>
        /// It is a fatal error to dispose of one of the source lists while this diff manager is
        /// still in use. In this case, direct use of this instance results in undefined behavior.
        /// <see cref="Dispose"/> can be safely called at any time, regardless of which source list
        /// are disposed of.
        /// </para>
        /// </remarks>
        public void SetVersionContents(RuntimeResourceList oldList, RuntimeResourceList newList) {
            // Prepare sources in case equals anything below.
            IDictionary<DataVersion, RuntimeResourceList> sourceLists = new Dictionary<DataVersion, RuntimeResourceList>();
            // These are the candidate lists, built locally so they can be compared with the stored
            // ones before anything is torn down. Null values are kept here so that a change to
            // null still counts as a change.
            sourceLists[DataVersion.Old] = oldList;
            sourceLists[DataVersion.New] = newList;

            // Test for actual change.
            List.BeginInit();
            // BeginInit runs before the early return, so the finally block's EndInit keeps the two
            // calls balanced on every path.
            try {
                bool changed = false;
                RuntimeResourceList original;
                foreach (var keyAndValue in sourceLists) {
                    // TryGetValue leaves original null when the version is missing, so a null
                    // candidate against a missing entry counts as unchanged. Passing null for both
                    // lists on a fresh instance therefore does nothing.
                    this.sourceLists.TryGetValue(keyAndValue.Key, out original);
                    if (original != keyAndValue.Value) {
                        changed = true;
                        break;
                    }
                }
                // If both lists are the same references as before, the diff is left as it is and
                // no events are resubscribed, so handlers are never attached twice.
                if (!changed) {
                    return;
                }

                // Remove old resources.
                Clear();

                // Store sources.
                foreach (var keyAndValue in sourceLists) {
                    // Null lists are neither subscribed nor stored, so a later GetVersionContents
                    // for that version returns null and sourceLists only ever holds non-null
                    // values.
                    if (keyAndValue.Value != null) {
                        keyAndValue.Value.CollectionChanged += sourceList_CollectionChanged;
                        keyAndValue.Value.Initialized += sourceList_Initialized;
                        keyAndValue.Value.Initializing += sourceList_Initializing;
                        // The list is stored only after the handlers are attached, so Clear and
                        // Dispose detach exactly the lists that were subscribed.
                        this.sourceLists[keyAndValue.Key] = keyAndValue.Value;
                    }
                }

                // Create new resources.
                foreach (var sourceList in this.sourceLists.Values) {
                    // Resources are added only after both lists are stored, because
                    // AddResource(ResourceID) looks up every registered version. An ID that exists
                    // in both lists therefore gets both versions on the first pass, and the second
                    // list's pass skips it because those versions are already set.
                    AddAllResources(sourceList);
                }
            } finally {
                List.EndInit();
            }
        }


        /// <summary>
        /// Clears all resources and removes event subscriptions.
        /// </summary>
        private void Clear() {
            // Handlers must be removed before the dictionary is cleared, or the old lists would
            // keep calling into this instance with versions it no longer knows.
            foreach (var sourceList in sourceLists.Values) {
                sourceList.CollectionChanged -= sourceList_CollectionChanged;
                sourceList.Initialized -= sourceList_Initialized;
                sourceList.Initializing -= sourceList_Initializing;
            }
            sourceLists.Clear();
            // The nodes removed here are not disposed, so any subscriptions they hold on the old
            // source items stay in place.
            List.Clear();
        }


        /// <inheritdoc />
        /// <summary>
        /// Releases allocated resources. Performs advanced cleanup when being Disposed of.
        /// </summary>
        /// <param name="disposing">
        /// <see langword="true" /> to release both managed and unmanaged resources;
        /// <see langword="false" /> to release only unmanaged resources.
        /// </param>
        /// <remarks>
        /// <see cref="StrictDisposable.Dispose(bool)"/>
        /// </remarks>
        protected override void Dispose(bool disposing) {
            // This repeats the unsubscription in Clear but leaves List alone, because the base
            // Dispose handles the list.
            if (disposing) {
                foreach (var sourceList in sourceLists.Values) {
                    sourceList.CollectionChanged -= sourceList_CollectionChanged;
                    sourceList.Initialized -= sourceList_Initialized;
                    sourceList.Initializing -= sourceList_Initializing;
                }
                sourceLists.Clear();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Adds the specified resource to this graph.
        /// </summary>
        /// <param name="id">
        /// The identifier of the resource to add.
        /// </param>
        /// <returns>
        /// The new resource; or <see langword="null"/> if the resource is not present in any of
        /// the source managers.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="id"/> is <see langword="null"/>.
        /// </exception>
        internal DiffRuntimeResourceNode AddResource(ResourceID id) {
            // List node versions available.
            var sourceNodesNow = new Dictionary<DataVersion, IRuntimeResourceListItem>();
            // Every stored list is asked for the ID, not only the list that raised the event. An
            // add in one version can therefore also pick up the other version's item if the node
            // was missing it.
            IRuntimeResourceListItem sourceItem;
            foreach (var keyAndValue in sourceLists) {
                sourceItem = keyAndValue.Value[id];
                if (sourceItem != null) {
                    sourceNodesNow[keyAndValue.Key] = sourceItem;
                }
            }
            // If the ID is in no source list, no node is created, so the diff never holds a node
            // without a source.
            if (sourceNodesNow.Count == 0) {
                return null;
            }

            // Update/Create node and insert version data.
            var node = (DiffRuntimeResourceNode)List[id];
            // One node is kept per ResourceID. The second version to arrive joins the existing
            // node instead of adding a duplicate.
            if (node == null) {
                node = new DiffRuntimeResourceNode(id);
                List.Add(node);
            }

            // Insert versions.
            foreach (var keyAndValue in sourceNodesNow) {
                // Versions that are already set are not overwritten. A changed item under the same
                // ID reaches the node only through a Remove followed by an Add, as the Replace
                // branch does.
                if (node.GetVersionContents(keyAndValue.Key) == null) {
                    node.SetVersionContents(keyAndValue.Key, keyAndValue.Value, sourceLists[keyAndValue.Key].GetMetrics(id));
                }
            }

            return node;
        }


        /// <summary>
        /// Adds the specified resource to this graph.
        /// </summary>
        /// <param name="version">
        /// Defines which source the item was added to.
        /// </param>
        /// <param name="sourceItem">
        /// The resource list item to add.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="sourceItem"/> is <see langword="null"/>.
        /// </exception>
        internal void AddResource(DataVersion version, IRuntimeResourceListItem sourceItem) {
            // The version and the item itself are ignored. Only the ID is used, and it is resolved
            // again against all source lists.
            AddResource(sourceItem.ID);
        }


        /// <summary>
        /// Removes the specified resource from this graph.
        /// </summary>
        /// <param name="version">
        /// Defines which source the item was removed from.
        /// </param>
        /// <param name="sourceList">
        /// Defines which list the item was removed from.
        /// </param>
        /// <param name="sourceItem">
        /// The resource list item to remove.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="sourceList"/> is <see langword="null"/>.
        /// or
        /// <paramref name="sourceItem"/> is <see langword="null"/>.
        /// </exception>
        internal void RemoveResource(DataVersion version, RuntimeResourceList sourceList, IRuntimeResourceListItem sourceItem) {
            // Casting an ID lookup assumes every item in List is a DiffRuntimeResourceNode, which
            // holds because only AddResource inserts into it.
            var node = (DiffRuntimeResourceNode)List[sourceItem.ID];
            G2Debug.Assert(node != null);
            // The empty metrics of that list are passed, so listeners see the removed version's
            // metrics reset instead of left stale.
            node.SetVersionContents(version, null, sourceList.GetEmptyMetrics());
            // Once neither version backs the node, it is removed and disposed, which also detaches
            // it from any source item still subscribed.
            if (node.SourceCount == 0) {
                List.Remove(node);
                node.Dispose();
            }
        }


        /// <summary>
        /// Remaps references to/from all items in the specified list.
        /// </summary>
        /// <param name="sourceList">
        /// The list to update.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="sourceList"/> is <see langword="null"/>.
        /// </exception>
        internal void UpdateAllResources(RuntimeResourceList sourceList) {
            // This must be the stored list reference. GetVersion falls back to Old when it does
            // not find the list.
            var version = GetVersion(sourceList);

            List.BeginInit();
            try {
                // A snapshot is needed because RemoveResource can remove nodes from List during
                // the loop.
                var oldNodes = new List<IRuntimeResourceListItem>(List.Items);  // Need to use a copy of the list...
                IRuntimeResourceListItem sourceItem;
                foreach (DiffRuntimeResourceNode oldNode in oldNodes) {
                    sourceItem = oldNode.GetVersionContents(version);
                    if (sourceItem != null) {
                        // The stored list is passed, which is the same instance as sourceList when
                        // GetVersion matched it.
                        RemoveResource(version, sourceLists[version], sourceItem);
                    }
                }
                // After every node has been stripped of this version, the list's current items are
                // added again. Nodes that lost their only source were removed above and are
                // created anew here.
                AddAllResources(sourceList);
            } finally {
                List.EndInit();
            }
        }


        /// <summary>
        /// Adds the specified resource to this graph.
        /// </summary>
        /// <param name="sourceList">
        /// The list being added.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="sourceList"/> is <see langword="null"/>.
        /// </exception>
        private void AddAllResources(RuntimeResourceList sourceList) {
            var version = GetVersion(sourceList);
            // For example, DataVersion.Old gives "old" in the progress message.
            string versionName = version.ToString().ToLowerInvariant();
            string message = string.Format("Adding resource information to {0} version", versionName);
            // The phase is sized to the item count and advances once per item, so an empty list
            // completes straight away.
            using (Progress.Progress.Phase progress = Progress.Progress.Start(message, sourceList.Count, 1)) {
                foreach (var sourceItem in sourceList.Items) {
                    AddResource(version, sourceItem);
                    progress.Advance(1);
                }
            }
        }


        /// <summary>
        /// Defines the source lists used to calculate the diff.
        /// </summary>
        private readonly EnumDictionary<DataVersion, RuntimeResourceList> sourceLists = new EnumDictionary<DataVersion, RuntimeResourceList>();


        /// <summary>
        /// Obtains the version describing this list.
        /// </summary>
        /// <param name="list">
        /// The source list to check for.
        /// </param>
        /// <returns>
        /// The version describing this list.
        /// </returns>
        private DataVersion GetVersion(RuntimeResourceList list) {
            // Lists are compared by reference, because two different lists could compare equal by
            // value.
            foreach (var keyAndValue in sourceLists) {
                if (ReferenceEquals(keyAndValue.Value, list)) {
                    return keyAndValue.Key;
                }
            }
            G2Debug.Fail("Unknown list.");
            // In release builds an unknown list is treated as Old.
            return DataVersion.Old;
        }


        /// <summary>
        /// Maintains the diff graph when a source list changes.
        /// </summary>
        /// <param name="sender">
        /// The event notification originator.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void sourceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            var sourceList = (RuntimeResourceList)sender;
            var version = GetVersion(sourceList);

            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    // Only one item per Add is handled. Items after the first in a range event are
                    // ignored.
                    G2Debug.Assert(e.NewItems.Count == 1, "DiffRuntimeResourceManager does not yet support range events.");
                    AddResource(version, (IRuntimeResourceListItem)e.NewItems[0]);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    G2Debug.Assert(e.OldItems.Count == 1, "DiffRuntimeResourceManager does not yet support range events.");
                    RemoveResource(version, sourceList, (IRuntimeResourceListItem)e.OldItems[0]);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A reset rebuilds only this version of the diff. The other version's data
                    // stays on the nodes.
                    UpdateAllResources(sourceList);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    G2Debug.Assert(e.OldItems.Count == 1 && e.NewItems.Count == 1, "DiffRuntimeResourceManager does not yet support range events.");
                    // Replacing an item with the same instance is skipped. Otherwise the node
                    // would lose its last source and be disposed and recreated.
                    if (e.OldItems[0] != e.NewItems[0]) {
                        RemoveResource(version, sourceList, (IRuntimeResourceListItem)e.OldItems[0]);
                        AddResource(version, (IRuntimeResourceListItem)e.NewItems[0]);
                    }
                    break;

                default:
                    G2Debug.Fail("Unsupported action {0}", e);
                    break;
            }
        }


        /// <summary>
        /// Stops notifications while building the list.
        /// </summary>
        /// <param name="sender">
        /// The event notification originator.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        void sourceList_Initializing(object sender, EventArgs e) {
            // This nests with BeginInit calls in this class, so every Initializing event needs a
            // matching Initialized event, or notifications on List stay suspended.
            List.BeginInit();
        }


        /// <summary>
        /// Resumes notifications after building the list.
        /// </summary>
        /// <param name="sender">
        /// The event notification originator.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        void sourceList_Initialized(object sender, EventArgs e) {
            List.EndInit();
        }


    }
}
