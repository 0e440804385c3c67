/*
 * Propagates streaming-related facts through a directed graph of entity nodes. Each node holds
 * flags set by callers, a root link, a counted set of streaming states and a count of
 * non-streamable ancestors. A change to any of these is captured as a before/after
 * StreamingStateTrackerNodeChange. That change goes to the shared StreamingStateTracker and then
 * to every outgoing node, which folds it into its own state and repeats the process. Edges are
 * made only by AddOutgoingNodes and removed only by RemoveOutgoingNodes, which replay the source
 * node's whole current contribution as added or withdrawn, so the counts stay balanced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
    sealed class StreamingStateTrackerNode : DisposableUtil.Disposable, IStreamingStateTrackerNode
    {
        public StreamingStateTrackerNode(StreamingStateTracker tracker, Entity entity)
        {
            this.entity = entity;
            this.tracker = tracker;
        }

        /// <summary>
        /// Returns a snapshot list, so later edge changes do not alter what a caller is
        /// enumerating.
        /// </summary>
        public IEnumerable<IStreamingStateTrackerNode> IncomingNodes
        {
            get
            {
                return incoming.Cast<IStreamingStateTrackerNode>().ToList();
            }
        }

        public IEnumerable<Entity> StreamingStates
        {
            get
            {
                return states.Keys;
            }
        }

        public bool IsStreamingStateManager
        {
            get
            {
                return this.isStreamingStateManager;
            }
            set
            {
                // Changing this flag propagates nothing, so it may only be set before the node has
                // any edges; the assert checks both edge sets.
                G2Debug.Assert(incoming.Count == 0 && outgoing.Count == 0, "Setting IsStreamingStateManager after the node has been inserted into the graph is not supported.");
                this.isStreamingStateManager = value;
            }
        }

        public bool IsStreamingState
        {
            get
            {
                return isStreamingState;
            }
            set
            {
                // This only affects whether the node publishes itself as a streaming state, so
                // only outgoing nodes are told, not the tracker.
                UpdateUpstreamStatesOnly(() => isStreamingState = value);
            }
        }

        public bool HasStreamingStateManager
        {
            get
            {
                return this.hasStreamingStateManager;
            }
            set
            {
                UpdateUpstreamStatesOnly(() => hasStreamingStateManager = value);
            }
        }

        public bool IsManagedStreamingState
        {
            get
            {
                return isStreamingState && hasStreamingStateManager;
            }
        }

        public bool IsStreamingRoot
        {
            get
            {
                return isStreamingRoot;
            }

            set
            {
                Update(() => isStreamingRoot = value);
            }
        }

        public bool IsStreamableEntity
        {
            get
            {
                return this.isStreamableEntity;
            }
            set
            {
                Update(() => isStreamableEntity = value);
            }
        }

        public bool HasNonStreamableAncestor
        {
            get
            {
                // The node is flagged when it is a streaming root that received no streaming
                // states, when it is a streamable entity with no root, or when the counter from
                // incoming changes is positive.
                var issueWithRoot = isStreamingRoot && states.Keys.Count == 0;
                var issueWithMember = IsStreamableEntity && Root == null;

                return issueWithRoot || issueWithMember || nonStreamableAncestorCount > 0;
            }
        }

        public IEnumerable<Entity> UpstreamStates
        {
            get
            {
                // A streaming state node blocks everything above it: it publishes only itself, and
                // only when it has a manager. Any other node forwards all states received from
                // incoming nodes.
                if (isStreamingState)
                {
                    G2Debug.Assert(states.Keys.Count == 0);
                    if (hasStreamingStateManager)
                    {
                        yield return entity;
                    }
                }
                else
                {
                    foreach (var state in states.Keys)
                    {
                        yield return state;
                    }
                }
            }
        }

        public Entity Entity
        {
            get
            {
                return this.entity;
            }
        }

        public StreamingStateTrackerNode Root
        {
            get
            {
                return this.root;
            }

            set
            {
                Update(() => root = value);
            }
        }

        /// <summary>
        /// Compares IsManagedStreamingState before and after the update. Example: with
        /// IsStreamingState true, setting HasStreamingStateManager from false to true flips it to
        /// true, so outgoing nodes receive Add(entity); the reverse sends Remove(entity). If it
        /// does not flip, nothing is reported.
        /// </summary>
        void UpdateUpstreamStatesOnly(Action update)
        {
            var isManagedStreamingState = IsManagedStreamingState;
            update();
            if (isManagedStreamingState != IsManagedStreamingState)
            {
                var streamingStatesChange = IsManagedStreamingState ? DiffListUtil.Add(entity) : DiffListUtil.Remove(entity);
                ReportChangeUpstream(new StreamingStateTrackerNodeChange(null, BoolChange.Empty, streamingStatesChange));
            }
        }

        /// <summary>
        /// Snapshots HasNonStreamableAncestor and the root, applies the update, then reports the
        /// root value change together with the bool change. ReportChange drops the result when
        /// neither changed, for example when a flag is set to its current value.
        /// </summary>
        void Update(Action update)
        {
            var hadNonStreamableAncestor = HasNonStreamableAncestor;

            var oldRoot = root;
            update();
            var streamingRootChange = DiffListUtil.GetValueChange(oldRoot != null ? oldRoot.entity : null, root != null ? root.entity : null);

            ReportChange(new StreamingStateTrackerNodeChange(streamingRootChange, new BoolChange(hadNonStreamableAncestor, HasNonStreamableAncestor), null));
        }

        /// <summary>
        /// Folds a change from an incoming node into this node. The state diff updates the counted
        /// set, and the change's Delta adjusts the ancestor counter. The incoming root change is
        /// neither applied nor forwarded; only the recomputed bool change and the key diff travel
        /// on.
        /// </summary>
        void Update(StreamingStateTrackerNodeChange incomingChange)
        {
            var hadNonStreamableAncestor = HasNonStreamableAncestor;

            var stateChange = incomingChange.StreamingStatesChange != null ? states.UpdateComputeKeyDiff(incomingChange.StreamingStatesChange) : null;

            nonStreamableAncestorCount += incomingChange.HasNonStreamableAncestorChange.Delta;

            ReportChange(new StreamingStateTrackerNodeChange(null, new BoolChange(hadNonStreamableAncestor, HasNonStreamableAncestor), !DiffListUtil.IsNullOrEmpty(stateChange) ? stateChange : null));
        }

        void AddIncomingNodes(IEnumerable<StreamingStateTrackerNode> nodes)
        {
            incoming.AddRange(nodes);
            foreach (var node in nodes)
            {
                // Replays the new source's whole current contribution as a change from nothing:
                // from no root to its root, from false to its flag, and all of its UpstreamStates
                // added.
                Update(new StreamingStateTrackerNodeChange(DiffListUtil.GetValueChange((Entity)null, node.root != null ? node.root.entity : null), new BoolChange(false, node.HasNonStreamableAncestor), DiffListUtil.AddRange(node.UpstreamStates)));
            }
        }

        void RemoveIncomingNodes(IEnumerable<StreamingStateTrackerNode> nodes)
        {
            incoming.RemoveRange(nodes);
            foreach (var node in nodes)
            {
                // Mirrors AddIncomingNodes and withdraws exactly what the source currently
                // contributes, so counts return to where they were before the edge.
                Update(new StreamingStateTrackerNodeChange(DiffListUtil.GetValueChange(node.root != null ? node.root.entity : null, (Entity)null), new BoolChange(node.HasNonStreamableAncestor, false), DiffListUtil.RemoveRange(node.UpstreamStates)));
            }
        }

        public void AddOutgoingNodes(IEnumerable<StreamingStateTrackerNode> nodes)
        {
            foreach (var node in nodes)
            {
                // Nodes that are already linked are skipped, so repeated calls do not count a
                // contribution twice.
                if (!outgoing.Contains(node))
                {
                    outgoing.Add(node);
                    node.AddIncomingNodes(new[] { this });
                }
            }
        }

        public void RemoveOutgoingNodes(IEnumerable<StreamingStateTrackerNode> nodes)
        {
            foreach (var node in nodes)
            {
                var removed = outgoing.Remove(node);
                // Removing an edge that does not exist is flagged in debug builds; no withdrawal
                // is sent then, because nothing was added for it.
                G2Debug.Assert(removed);
                if (removed)
                {
                    node.RemoveIncomingNodes(new[] { this });
                }
            }
        }

        public override string ToString()
        {
            return entity.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Outgoing edges go first, so downstream nodes withdraw this node's contribution
                // while its states are still intact. The incoming removals that follow then
                // recompute this node without rippling any further.
                RemoveOutgoingNodes(outgoing.ToList());

                foreach (var node in incoming.ToList())
                {
                    node.RemoveOutgoingNodes(new[] { this });
                }

                // Tells the tracker that this node's root, flag and remaining states are gone
                // before the fields are cleared.
                tracker.UpdateNodeStates(this, new StreamingStateTrackerNodeChange(DiffListUtil.GetValueChange(root != null ? root.entity : null, (Entity)null), new BoolChange(HasNonStreamableAncestor, false), DiffListUtil.RemoveRange(StreamingStates)));

                states.Clear();
                root = null;
            }
        }

        void ReportChange(StreamingStateTrackerNodeChange change)
        {
            // An empty change stops here, which ends propagation along a path once a node's
            // visible state stops changing.
            if (change.IsEmpty)
            {
                return;
            }

            // The tracker hears of this node's change before any change it causes downstream.
            tracker.UpdateNodeStates(this, change);
            ReportChangeUpstream(change);
        }

        void ReportChangeUpstream(StreamingStateTrackerNodeChange change)
        {
            if (change.IsEmpty)
            {
                return;
            }

            foreach (var node in outgoing)
            {
                node.Update(change);
            }
        }

        bool hasStreamingStateManager;
        bool isStreamingStateManager;
        bool isStreamingState;
        bool isStreamingRoot;
        bool isStreamableEntity;
        /// <summary>
        /// Running sum of the Delta values of ancestor-flag changes received from incoming nodes.
        /// </summary>
        int nonStreamableAncestorCount;
        /// <summary>
        /// Streaming states received from incoming nodes, counted per contribution and updated
        /// through key diffs.
        /// </summary>
        readonly CounterSet<Entity> states = new CounterSet<Entity>();
        readonly Entity entity;
        /// <summary>
        /// Nodes that receive this node's changes; incoming holds the reverse side of each edge.
        /// </summary>
        readonly Set<StreamingStateTrackerNode> outgoing = new Set<StreamingStateTrackerNode>();
        readonly Set<StreamingStateTrackerNode> incoming = new Set<StreamingStateTrackerNode>();
        readonly StreamingStateTracker tracker;
        StreamingStateTrackerNode root;
    }

    /// <summary>
    /// Immutable record of one node's change; a null diff or an empty BoolChange means that part
    /// did not change.
    /// </summary>
    sealed class StreamingStateTrackerNodeChange
    {
        public StreamingStateTrackerNodeChange(DiffList<Entity> streamingRootChange, BoolChange hasNonStreamableAncestorChange, DiffList<Entity> streamingStatesChange)
        {
            this.streamingRootChange = streamingRootChange;
            this.hasNonStreamableAncestorChange = hasNonStreamableAncestorChange;
            this.streamingStatesChange = streamingStatesChange;
        }

        public DiffList<Entity> StreamingRootChange
        {
            get
            {
                return this.streamingRootChange;
            }
        }

        public BoolChange HasNonStreamableAncestorChange
        {
            get
            {
                return this.hasNonStreamableAncestorChange;
            }
        }

        public DiffList<Entity> StreamingStatesChange
        {
            get
            {
                return this.streamingStatesChange;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Empty only when all three parts are empty; ReportChange and ReportChangeUpstream
                // use this to stop propagation.
                return DiffListUtil.IsNullOrEmpty(streamingRootChange) && hasNonStreamableAncestorChange.IsEmpty && DiffListUtil.IsNullOrEmpty(streamingStatesChange);
            }
        }

        readonly DiffList<Entity> streamingRootChange;
        readonly BoolChange hasNonStreamableAncestorChange;
        readonly DiffList<Entity> streamingStatesChange;
    }
}
