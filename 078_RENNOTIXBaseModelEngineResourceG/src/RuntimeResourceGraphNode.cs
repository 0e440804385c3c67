using System;
using System.Collections.Generic;
using System.Threading;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph {
    /// <summary>
    /// Implements the <see cref="IRuntimeResourceGraphNode"/> interface.
    /// </summary>
    public abstract class RuntimeResourceGraphNode : IRuntimeResourceGraphNode {

        #region IRuntimeResourceGraphNode

        /// <inheritdoc />
        public abstract RuntimeResourceGraphNodeID NodeID { get; }


        /// <summary>
        /// The event dispatcher or <see cref="IRuntimeResourceGraphNode.RuntimeResourceGraphNodeStateChanged" />.
        /// </summary>
        private RuntimeResourceGraphNodeStateChangedHandler runtimeResourceGraphNodeStateChangedEvent;


        /// <inheritdoc />
        public event RuntimeResourceGraphNodeStateChangedHandler RuntimeResourceGraphNodeStateChanged {
            add {
                RuntimeResourceGraphNodeStateChangedHandler oldEvent = runtimeResourceGraphNodeStateChangedEvent, currentEvent;
                do {
                    currentEvent = oldEvent;
                    var newEvent = currentEvent + value;
                    oldEvent = Interlocked.CompareExchange(ref runtimeResourceGraphNodeStateChangedEvent, newEvent, currentEvent);
                } while (oldEvent != currentEvent);
            }
            remove {
                RuntimeResourceGraphNodeStateChangedHandler oldEvent = runtimeResourceGraphNodeStateChangedEvent, currentEvent;
                do {
                    currentEvent = oldEvent;
                    var newEvent = currentEvent - value;
                    oldEvent = Interlocked.CompareExchange(ref runtimeResourceGraphNodeStateChangedEvent, newEvent, currentEvent);
                } while (oldEvent != currentEvent);
            }
        }


        /// <inheritdoc />
        public IObservableList<ResourceReference> References {
            get { return references; }
        }


        /// <inheritdoc />
        public abstract bool IsRoot { get; }


        /// <inheritdoc />
        public abstract CounterSet<EntityID> UserEntities { get; }

        /// <inheritdoc />
        public abstract bool HasEntityTypePathToScene { get; }


        /// <inheritdoc />
        public abstract bool HasNonEntityTypePathToScene { get; }


        /// <inheritdoc />
        public abstract bool HasNonStreamablePath { get; }


        /// <inheritdoc />
        public abstract bool HasOnDemandStreamablePath { get; }


        /// <inheritdoc />
        public bool IsOnDemandStreamable {
            // An item is on-demand only when every path to it is on-demand and no global user
            // holds it.
            get { return HasOnDemandStreamablePath && !HasNonOnDemandStreamablePath && !HasGlobalUser; }
        }


        /// <inheritdoc />
        public bool IsAmbiguouslyOnDemandStreamable {
            // Having both on-demand and other paths makes the item ambiguous. A global user rules
            // out both of these outcomes.
            get { return HasOnDemandStreamablePath && HasNonOnDemandStreamablePath && !HasGlobalUser; }
        }


        /// <inheritdoc />
        public abstract bool HasNonOnDemandStreamablePath { get; }


        /// <inheritdoc />
        public abstract bool HasNonStreamableUser { get; }


        /// <inheritdoc />
        public abstract bool HasGlobalUser { get; }


        /// <inheritdoc />
        public abstract bool IsRootReferenceGeneratingUser { get; }


        /// <inheritdoc />
        public abstract bool IsMediaStreamable { get; }


        /// <inheritdoc />
        public abstract bool IsAmbiguouslyMediaStreamable { get; }


        /// <inheritdoc />
        public GlobalResourceGraphState GlobalResourceGraphState {
            get { return globalResourceGraphState; }
            set {
                if (globalResourceGraphState != value) {
                    // Both values are read before the state changes, because they are computed
                    // from the current state.
                    var oldHasNonStreamableUser = HasNonStreamableUser;
                    var oldIsStateStreamable = IsStateStreamable;
                    globalResourceGraphState = value;
                    var change = new RuntimeResourceGraphNodeStateChange(
                        new BoolChange(oldHasNonStreamableUser, HasNonStreamableUser),
                        new BoolChange(oldIsStateStreamable, IsStateStreamable),
                        null, null
                    );
                    // No event is raised when the new state leaves both flags unchanged.
                    if (!change.IsEmpty) {
                        RaiseRuntimeResourceGraphNodeStateChanged(change);
                    }
                }
            }
        }
        private GlobalResourceGraphState globalResourceGraphState;


        /// <inheritdoc />
        public abstract bool IsStateStreamable { get; }


        /// <inheritdoc />
        /// <remarks>
        /// This method can return inaccurate data for nodes that do not have entity roots. This
        /// method should ideally be defined on this level, but we don't have the necessary access
        /// to internal methods to extract the necessary data at this level.
        /// </remarks>
        public abstract bool HasPotentialInitValuePath {
            get;
        }


        /// <summary>
        /// Determines whether this instance represents an initialized value.
        /// </summary>
        /// <value>
        /// Is <see langword="true" /> if this instance represents an initialized value; or
        /// <see langword="false" /> otherwise.
        /// </value>
        public abstract bool IsInitValue {
            get;
        }

        /// <inheritdoc />
        public bool IsAmbiguouslyInitValue {
            // This is true when a path could make this an initialized value but the node is not
            // one.
            get { return HasPotentialInitValuePath && !IsInitValue; }
        }

        /// <inheritdoc />
        public abstract CounterSet<EntityID> StreamingStates { get; }


        /// <inheritdoc />
        public abstract CounterSet<EntityID> TemplateRoots { get; }

        #endregion

        #region other methods

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeResourceGraphNode" />.
        /// </summary>
        /// <param name="globalResourceGraphState">
        /// Defines the initial global resource graph state.
        /// </param>
        protected RuntimeResourceGraphNode(GlobalResourceGraphState globalResourceGraphState) {
            this.globalResourceGraphState = globalResourceGraphState;
        }


        /// <summary>
        /// Defines the reference cache.
        /// </summary>
        protected readonly ObservableList<ResourceReference> references = new ObservableList<ResourceReference>();

        /// <summary>
        /// Performs additional processing when a reference has been changed.
        /// </summary>
        /// <param name="change">
        /// Defines the state change information.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="change" /> is <see langword="null" />.
        /// </exception>
        protected void RaiseRuntimeResourceGraphNodeStateChanged(RuntimeResourceGraphNodeStateChange change) {
            var e = new RuntimeResourceGraphNodeStateChangedEventArgs(change);
            WhenRuntimeResourceGraphNodeStateChanged(e);
            // Referenced targets are updated before outside subscribers run, so handlers see the
            // state after it has spread along the references.
            foreach (ResourceReference reference in references) {
                reference.Target.UpdateFromUserChange(reference, change);
            }
            if (runtimeResourceGraphNodeStateChangedEvent != null) {
                runtimeResourceGraphNodeStateChangedEvent(e);
            }
        }


        /// <summary>
        /// Performs additional processing when a reference has been changed.
        /// </summary>
        /// <param name="e">
        /// Defines the event data.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="e" /> is <see langword="null" />.
        /// </exception>
        protected virtual void WhenRuntimeResourceGraphNodeStateChanged(RuntimeResourceGraphNodeStateChangedEventArgs e) {
        }

        /// <inheritdoc />
        public PartitionMatrix GetPartitionMatrix() {
            // A node that is not state streamable reports no streaming states, whatever
            // StreamingStates holds.
            var streamingStates = IsStateStreamable ? StreamingStates.Keys : new EntityID[0];
            return new PartitionMatrix(streamingStates, TemplateRoots.Keys);
        }


        /// <inheritdoc />
        public bool IsPartOfPartition(Partition partition) {
            if (!IsPartOfStreamingState(partition.StreamingStateID)) {
                return false;
            }
            if (!IsPartOfTemplateRoot(partition.TemplateRootID)) {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Determines whether this node is part of the specified streaming state.
        /// </summary>
        /// <param name="streamingStateID">
        /// The streaming state to test.
        /// </param>
        /// <returns>
        /// Is <see langword="true" /> if this node is part of the specified streaming state;
        /// or <see langword="false" /> otherwise.
        /// </returns>
        private bool IsPartOfStreamingState(EntityID streamingStateID) {
            // Need not be part of streaming state for any policy.
            if (streamingStateID == Partition.AnyEntityID) {
                // Partition.AnyEntityID matches every node.
                return true;
            }

            // Special case for empty state.
            if (streamingStateID == EntityID.Empty) {
                // The empty state stands for the nodes that are not state streamable.
                return !IsStateStreamable;
            }

            // Any other case.
            return IsStateStreamable && StreamingStates.Keys.Contains(streamingStateID);
        }


        /// <summary>
        /// Determines whether this node is part of the specified template root.
        /// </summary>
        /// <param name="templateRootID">
        /// The template root to test.
        /// </param>
        /// <returns>
        /// Is <see langword="true" /> if this node is part of the specified template root;
        /// or <see langword="false" /> otherwise.
        /// </returns>
        private bool IsPartOfTemplateRoot(EntityID templateRootID) {
            // Need not be part of state for any policy.
            if (templateRootID == Partition.AnyEntityID) {
                return true;
            }

            // Special case for empty state.
            if (templateRootID == null) {
                // A null template root matches only nodes that have no template roots at all.
                return TemplateRoots.Keys.Count == 0;
            }

            // Any other case.
            return TemplateRoots.Keys.Contains(templateRootID);
        }


        /// <summary>
        /// Obtains the applicable streaming policies for the specified node.
        /// </summary>
        /// <param name="node">
        /// The node to get the streaming policies for. This cannot be a diff node.
        /// </param>
        /// <returns>
        /// The applicable streaming policies for the specified node.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="node"/> is <see langword="null"/>.
        /// </exception>
        public static List<StreamingPolicy> GetStreamingPolicies(IRuntimeResourceGraphNode node) {
            var result = new List<StreamingPolicy>();
            // Media streaming takes precedence. A media streamable node reports that one policy
            // only.
            if (node.IsMediaStreamable) {
                result.Add(StreamingPolicy.MediaStreamable);
            } else {
                if (node.IsOnDemandStreamable) {
                    result.Add(StreamingPolicy.OnDemandStreamable);
                }
                if (node.IsAmbiguouslyMediaStreamable) {
                    result.Add(StreamingPolicy.MediaStreamable);
                }
                // Other paths add exactly one more policy, chosen in this order: Streamable, then
                // EntityType, then NonStreamable.
                if (node.HasNonOnDemandStreamablePath) {
                    if (node.IsStateStreamable) {
                        result.Add(StreamingPolicy.Streamable);
                    } else if (node.IsRootReferenceGeneratingUser) {
                        result.Add(StreamingPolicy.EntityType);
                    } else {
                        result.Add(StreamingPolicy.NonStreamable);
                    }
                }
            }
            // The result can be empty, for example when the node has only on-demand paths but also
            // a global user.
            return result;
        }
        #endregion
    }
}
