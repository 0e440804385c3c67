using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.TypeSystem;


namespace RENNOTIX.Base.Model.EngineResourceGraph {
    /// <summary>
    /// Defines a diff resource node.
    /// </summary>
    /// <remarks>
    /// This only wraps dependency information; it does not provide a simple means of retrieving
    /// references. <see cref="DiffRuntimeResourceGraph"/> or resource managers can be used for
    /// this purpose.
    /// </remarks>
    public sealed class DiffRuntimeResourceNode : StrictDisposable, IRuntimeResourceListItem {

        #region IRuntimeResourceListItem state

        /// <summary>
        /// The event dispatcher for <see cref="SourceNodeChanged" />.
        /// </summary>
        private Action<DataVersion, IRuntimeResourceNode> sourceNodeChanged;

        /// <summary>
        /// The event dispatcher or <see cref="RuntimeResourceListItemChanged" />.
        /// </summary>
        private RuntimeResourceListItemChangedHandler runtimeResourceListItemChanged;

        /// <summary>
        /// Provides storage for <see cref="ID" />.
        /// </summary>
        private readonly ResourceID resourceID;

        #endregion

        #region version information

        /// <summary>
        /// Retrieves the items that supply the contents of the specified version of this node.
        /// </summary>
        /// <param name="version">
        /// The version of this node to retrieve the contents for.
        /// </param>
        /// <returns>
        /// The item that supply the contents of the specified version of this node.
        /// </returns>
        public IRuntimeResourceListItem GetVersionContents(DataVersion version) {
            // Returns null when this version has no source, which is what distinguishes items
            // found only in old or only in new data.
            IRuntimeResourceListItem result;
            return sources.TryGetValue(version, out result)
                ? result
                : null;
        }


        /// <summary>
        /// Defines the sources that supply the contents for the specified version in this instance,
        /// as well as the item metrics.
        /// </summary>
        /// <param name="version">
        /// The version to define the contents for.
        /// </param>
        /// <param name="newSource">
        /// The item that supplies the contents of the specified version; or <see langword="null"/> to
        /// define that no contents are present for this version.
        /// </param>
        /// <param name="metrics">
        /// The metrics wrt. the specified <paramref name="newSource"/>.
        /// </param>
        /// <exception cref="ArgumentException">
        /// <paramref name="newSource"/> does not have the same resource ID as this item.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="metrics"/> is <see langword="null"/>.
        /// </exception>
        /// <remarks>
        /// The diff reference graph is updated in reaction to this change, possibly causing events
        /// to be raised on this and other items.
        /// </remarks>
        public void SetVersionContents(DataVersion version, IRuntimeResourceListItem newSource, Dictionary<MetricDescription, object> metrics) {
            IRuntimeResourceListItem oldSource;
            // The old source is detached first, so a replaced item stops forwarding metric changes
            // to this node.
            if (sources.TryGetValue(version, out oldSource)) {
                oldSource.RuntimeResourceListItemChanged -= source_RuntimeResourceListItemChanged;
                sources.Remove(version);
            }
            if (newSource != null) {
                // The subscription is made before sources is updated, but GetVersion in the
                // handler needs the entry, so no metric event is expected in between.
                newSource.RuntimeResourceListItemChanged += source_RuntimeResourceListItemChanged;
                sources.Add(version, newSource);
            }
            // Metrics are sent as they are for this version, with versioned names. With a null
            // newSource the caller supplies empty metrics.
            UpdateMetrics(version, metrics);
            if (sourceNodeChanged != null) {
                // When the source is not an IRuntimeResourceNode, including a removal, listeners
                // receive null for that version.
                sourceNodeChanged(version, (newSource as IRuntimeResourceNode));
            }
        }


        /// <summary>
        /// Retrieves the number of versions that supply contents to this node.
        /// </summary>
        public int SourceCount {
            // The count is 0 to 2. The manager removes the node once it reaches 0.
            get { return sources.Count; }
        }


        /// <summary>
        /// Defines the sources that supply the contents of this node. The number of items in this
        /// collection can be zero, one or two, depending on the availability of the node in the
        /// diffed versions.
        /// </summary>
        private readonly IDictionary<DataVersion, IRuntimeResourceListItem> sources = new EnumDictionary<DataVersion, IRuntimeResourceListItem>();


        #endregion

        #region diff information

        /// <summary>
        /// Initializes a new instance of the <see cref="DiffRuntimeResourceNode" />.
        /// </summary>
        /// <param name="resourceID">
        /// Describes the resource identifier that this item wraps.
        /// </param>
        public DiffRuntimeResourceNode(ResourceID resourceID) {
            this.resourceID = resourceID;
        }


        /// <summary>
        /// Retrieves versioned objects with underlying <see cref="IRuntimeResourceNode" />
        /// sources.
        /// </summary>
        public IEnumerable<KeyValuePair<DataVersion, IRuntimeResourceNode>> SourceNodes {
            get {
                foreach (var keyAndValue in sources) {
                    // Sources that are list items but not graph nodes are skipped, so this can
                    // yield fewer entries than SourceCount.
                    var node = keyAndValue.Value as IRuntimeResourceNode;
                    if (node != null) {
                        yield return new KeyValuePair<DataVersion, IRuntimeResourceNode>(keyAndValue.Key, node);
                    }
                }
            }
        }


        /// <summary>
        /// Occurs when reference graph information has been changed.
        /// </summary>
        public event Action<DataVersion, IRuntimeResourceNode> SourceNodeChanged {
            add {
                // The compare-exchange loop retries until no other thread has replaced the
                // delegate between the read and the write, so a concurrent add is never lost.
                Action<DataVersion, IRuntimeResourceNode> oldEvent = sourceNodeChanged, currentEvent;
                do {
                    currentEvent = oldEvent;
                    var newEvent = currentEvent + value;
                    oldEvent = Interlocked.CompareExchange(ref sourceNodeChanged, newEvent, currentEvent);
                } while (oldEvent != currentEvent);
            }
            remove {
                Action<DataVersion, IRuntimeResourceNode> oldEvent = sourceNodeChanged, currentEvent;
                do {
                    currentEvent = oldEvent;
                    // Removing a handler that was never added leaves the delegate unchanged, and
                    // the loop ends after one pass.
                    var newEvent = currentEvent - value;
                    oldEvent = Interlocked.CompareExchange(ref sourceNodeChanged, newEvent, currentEvent);
                } while (oldEvent != currentEvent);
            }
        }


        #endregion

        #region IRuntimeResourceListItem

        /// <inheritdoc />
        public event RuntimeResourceListItemChangedHandler RuntimeResourceListItemChanged {
            add {
                RuntimeResourceListItemChangedHandler oldEvent = runtimeResourceListItemChanged, currentEvent;
                do {
                    currentEvent = oldEvent;
                    var newEvent = currentEvent + value;
                    oldEvent = Interlocked.CompareExchange(ref runtimeResourceListItemChanged, newEvent, currentEvent);
                } while (oldEvent != currentEvent);
            }
            remove {
                RuntimeResourceListItemChangedHandler oldEvent = runtimeResourceListItemChanged, currentEvent;
                do {
                    currentEvent = oldEvent;
                    var newEvent = currentEvent - value;
                    oldEvent = Interlocked.CompareExchange(ref runtimeResourceListItemChanged, newEvent, currentEvent);
                } while (oldEvent != currentEvent);
            }
        }


        /// <inheritdoc />
        public ResourceID ID {
            get { return resourceID; }
        }


        #endregion

        #region IObjectContainerMember

        /// <inheritdoc />
        public Dictionary<MetricDescription, object> GetInitialMetrics() {
            var result = new Dictionary<MetricDescription, object>();
            foreach (var keyAndValue in sources) {
                // Versioned descriptions keep the old and new values apart, so both versions fit
                // into one dictionary without overwriting each other.
                AddVersionedMetrics(result, keyAndValue.Key, keyAndValue.Value.GetInitialMetrics());
            }
            return result;
        }


        #endregion

        #region IConvertible

        /// <inheritdoc />
        /// <summary>
        /// Returns the <see cref="T:System.TypeCode" /> for this instance.
        /// </summary>
        /// <returns>
        /// The enumerated constant that is the <see cref="T:System.TypeCode" /> of the class or
        /// value type that implements this interface.
        /// </returns>
        public TypeCode GetTypeCode() {
            // This type only supports the string conversion. All numeric and other conversions
            // throw.
            return TypeCode.Object;
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public Boolean ToBoolean(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public Byte ToByte(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public Char ToChar(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public DateTime ToDateTime(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public decimal ToDecimal(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public Double ToDouble(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public Int16 ToInt16(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public Int32 ToInt32(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public Int64 ToInt64(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public SByte ToSByte(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public Single ToSingle(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        public string ToString(IFormatProvider provider) {
            // Delegates to ToString, so the string form is the resource ID.
            return ToString();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public Object ToType(Type conversionType, IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public UInt16 ToUInt16(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public UInt32 ToUInt32(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Always.</exception>
        public UInt64 ToUInt64(IFormatProvider provider) {
            throw new InvalidCastException();
        }


        #endregion

        #region standard object methods

        /// <inheritdoc />
        public override bool Equals(object obj) {
            var other = obj as IRuntimeResourceListItem;
            // Equality depends only on the ID, so this node equals any list item with the same ID,
            // including its own source items.
            return other != null && ID.Equals(other.ID);
        }


        /// <inheritdoc />
        public override int GetHashCode() {
            // The hash uses the same ID as Equals, which keeps hashing consistent with equality.
            return resourceID.GetHashCode();
        }


        /// <inheritdoc />
        public override string ToString() {
            return resourceID.ToString();
        }


        #endregion

        #region disposing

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
            if (disposing) {
                // The handlers for SourceNodeChanged and RuntimeResourceListItemChanged on this
                // node are not cleared here.
                foreach (var keyAndValue in sources.Values) {
                    keyAndValue.RuntimeResourceListItemChanged -= source_RuntimeResourceListItemChanged;
                }
                sources.Clear();
            }
        }


        #endregion

        #region utility methods

        /// <summary>
        /// Obtains the name of the field name relating to the specified version.
        /// </summary>
        /// <param name="fieldName">
        /// The name of the field to augment with version information.
        /// </param>
        /// <param name="version">
        /// Defines the data version qualifier.
        /// </param>
        /// <returns>
        /// The name of the augmented field.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="fieldName"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="fieldName"/> Contains unrecognized data version qualifiers.
        /// </exception>
        public static string GetVersionedFieldName(string fieldName, DataVersion version) {
            return RuntimeResourceDiffUtil.GetVersionedFieldName(fieldName, version);
        }


        /// <summary>
        /// Obtains the name of the field name relating to <see cref="DataVersion.Neutral" />.
        /// </summary>
        /// <param name="fieldName">
        /// The name of the field to remove version information from.
        /// </param>
        /// <returns>
        /// The name of the augmented field.
        /// </returns>
        public static string GetNonVersionedFieldName(string fieldName) {
            return RuntimeResourceDiffUtil.GetNonVersionedFieldName(fieldName);
        }


        /// <summary>
        /// Determines whether field name identified as being from the old data set.
        /// </summary>
        /// <param name="fieldName">
        /// The name of the field to query.
        /// </param>
        /// <returns>
        /// Is <see langword="true" /> if <paramref name="fieldName" /> identified as being from
        /// the old data set; or <see langword="false" /> otherwise.
        /// </returns>
        public static bool IsOldFieldName(string fieldName) {
            return RuntimeResourceDiffUtil.IsOldFieldName(fieldName);
        }


        /// <summary>
        /// Retrieves the source underlying the old version.
        /// </summary>
        internal IRuntimeResourceListItem OldSource {
            get {
                IRuntimeResourceListItem result;
                sources.TryGetValue(DataVersion.Old, out result);
                return result;
            }
        }


        /// <summary>
        /// Retrieves the source underlying the new version.
        /// </summary>
        internal IRuntimeResourceListItem NewSource {
            get {
                IRuntimeResourceListItem result;
                sources.TryGetValue(DataVersion.New, out result);
                return result;
            }
        }


        /// <summary>
        /// Updates the metrics of this list item.
        /// </summary>
        /// <param name="version">
        /// The version being updated.
        /// </param>
        /// <param name="sourceMetrics">
        /// Defines the new metrics.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="sourceMetrics"/> is <see langword="null"/>.
        /// </exception>
        private void UpdateMetrics(DataVersion version, Dictionary<MetricDescription, object> sourceMetrics) {
            // Each update reports only the metrics of the version that changed, not the full
            // combined set that GetInitialMetrics builds.
            var metrics = new Dictionary<MetricDescription, object>();
            AddVersionedMetrics(metrics, version, sourceMetrics);
            RaiseRuntimeResourceListItemChanged(metrics);
        }


        /// <summary>
        /// Augments metrics with data version awareness and adds them to a collection.
        /// </summary>
        /// <param name="metrics">
        /// The collection to add the augmented metrics to.
        /// </param>
        /// <param name="version">
        /// Defines the version qualifier.
        /// </param>
        /// <param name="sourceMetrics">
        /// Defines the metrics to augment and add.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="metrics"/> is <see langword="null"/>.
        /// or
        /// <paramref name="sourceMetrics"/> is <see langword="null"/>.
        /// </exception>
        private static void AddVersionedMetrics(Dictionary<MetricDescription, object> metrics, DataVersion version, Dictionary<MetricDescription, object> sourceMetrics) {
            foreach (var keyAndValue in sourceMetrics) {
                var newDescription = Singleton<RuntimeResourceDiffUtil>.Instance.GetVersionedMetricDescription(keyAndValue.Key, version);
                // The indexer is used instead of Add, so a repeated versioned description
                // overwrites the earlier value and does not throw.
                metrics[newDescription] = keyAndValue.Value;
            }
        }


        /// <summary>
        /// Maintains metrics from the source list items.
        /// </summary>
        /// <param name="source">
        /// The event notification originator.
        /// </param>
        /// <param name="metrics">
        /// The event data.
        /// </param>
        private void source_RuntimeResourceListItemChanged(IRuntimeResourceListItem source, Dictionary<MetricDescription, object> metrics) {
            // The version is looked up by reference among the current sources. An item no longer
            // in sources falls back to Old.
            UpdateMetrics(GetVersion(source), metrics);
        }


        /// <summary>
        /// Obtains the version describing this item.
        /// </summary>
        /// <param name="source">
        /// The source item to check for.
        /// </param>
        /// <returns>
        /// The version describing this item.
        /// </returns>
        private DataVersion GetVersion(IRuntimeResourceListItem source) {
            foreach (var keyAndValue in sources) {
                if (ReferenceEquals(keyAndValue.Value, source)) {
                    return keyAndValue.Key;
                }
            }
            G2Debug.Fail("Unknown source.");
            // In release builds an unknown source is treated as Old.
            return DataVersion.Old;
        }


        /// <summary>
        /// Raises the runtimeResourceListItemChanged event.
        /// </summary>
        /// <param name="metrics">
        /// The metrics to report with the diff event.
        /// </param>
        private void RaiseRuntimeResourceListItemChanged(Dictionary<MetricDescription, object> metrics) {
            // The field is read twice here, unlike the lock-free add and remove. Removing the last
            // handler concurrently between the check and the call could leave null to invoke.
            if (runtimeResourceListItemChanged != null) {
                runtimeResourceListItemChanged(this, metrics);
            }
        }


        #endregion

    }
}
