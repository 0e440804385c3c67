/*
 * Base class for graph nodes that stand for an entity. Most node flags are fixed constants. The
 * streaming-related flags are derived from three things: a counted set of streaming states, an
 * optional streaming root and an optional template root. Subclasses supply Path, Name and
 * IsStreaming, and the shared GlobalResourceGraphState supplies the total number of streaming
 * states. UpdateStreamingStates is the only method here that changes this state: it records the
 * derived flags, applies the new roots and the streaming-state diff, and raises a state change
 * only when something observable moved.
 */
using System;
using System.Linq;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Base.Model.EngineResourceGraph;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public abstract class EntityNode : RuntimeResourceGraphNode
	{
		/// <summary>
		/// Holds a count per streaming-state entity. It is changed only through
		/// UpdateComputeKeyDiff in UpdateStreamingStates, and its key count drives
		/// IsStateStreamable.
		/// </summary>
		private readonly RENNOTIX.Tools.G2Utility.CounterSet<RENNOTIX.Tools.G2Utility.EntityID> streamingStates = new RENNOTIX.Tools.G2Utility.CounterSet<RENNOTIX.Tools.G2Utility.EntityID>();

		/// <summary>
		/// Null means there is no template root; in that case TemplateRoots yields an empty set.
		/// </summary>
		private RENNOTIX.Tools.G2Utility.EntityID templateRootID;

		/// <summary>
		/// Stays null until an update with streamingRootChanged sets it. While it is null,
		/// IsStateStreamable is false.
		/// </summary>
		private RENNOTIX.Tools.G2Utility.EntityID streamingRootID;

		private readonly RENNOTIX.Tools.G2Utility.CounterSet<RENNOTIX.Tools.G2Utility.EntityID> userEntities;

		private readonly RENNOTIX.Tools.G2Utility.EntityID id;

		public override RuntimeResourceGraphNodeID NodeID
		{
			get
			{
				// A new id object wrapping the entity ID is built on each call;
				// RuntimeResourceGraphNodeID compares by value, so separate instances still match.
				return new RuntimeResourceGraphNodeID(this.id);
			}
		}

		public RENNOTIX.Tools.G2Utility.EntityID ID
		{
			get
			{
				return this.id;
			}
		}

		public abstract string Path
		{
			get;
		}

		public abstract string Name
		{
			get;
		}

		public RENNOTIX.Tools.G2Utility.EntityID StreamingRootID
		{
			get
			{
				return this.streamingRootID;
			}
		}

		public override bool IsRoot
		{
			get
			{
				return true;
			}
		}

		public override RENNOTIX.Tools.G2Utility.CounterSet<RENNOTIX.Tools.G2Utility.EntityID> UserEntities
		{
			get
			{
				return this.userEntities;
			}
		}

		public override bool HasEntityTypePathToScene
		{
			get
			{
				return true;
			}
		}

		public override bool HasNonEntityTypePathToScene
		{
			get
			{
				return false;
			}
		}

		public override bool HasNonStreamablePath
		{
			get
			{
				return true;
			}
		}

		public override bool HasOnDemandStreamablePath
		{
			get
			{
				return false;
			}
		}

		public override bool HasNonOnDemandStreamablePath
		{
			get
			{
				return true;
			}
		}

		public override bool HasNonStreamableUser
		{
			get
			{
				// Defined as the negation of IsStateStreamable, so the two always flip together
				// and a single update reports both.
				return !this.IsStateStreamable;
			}
		}

		public override bool HasGlobalUser
		{
			get
			{
				return false;
			}
		}

		public override bool IsRootReferenceGeneratingUser
		{
			get
			{
				return true;
			}
		}

		public override bool IsMediaStreamable
		{
			get
			{
				return false;
			}
		}

		public override bool IsAmbiguouslyMediaStreamable
		{
			get
			{
				return false;
			}
		}

		public override bool IsStateStreamable
		{
			get
			{
				// True only when the entity sits in some but not all streaming states. With
				// StreamingStateCount 4: two keys gives true, four keys gives false and zero keys
				// gives false. With the default count of 0 it can never be true.
				return this.IsStreaming && this.streamingRootID != null && this.StreamingStates.Keys.Count > 0 && this.StreamingStates.Keys.Count < base.GlobalResourceGraphState.StreamingStateCount;
			}
		}

		public override bool HasPotentialInitValuePath
		{
			get
			{
				return true;
			}
		}

		public override bool IsInitValue
		{
			get
			{
				return true;
			}
		}

		public override RENNOTIX.Tools.G2Utility.CounterSet<RENNOTIX.Tools.G2Utility.EntityID> StreamingStates
		{
			get
			{
				return this.streamingStates;
			}
		}

		public override RENNOTIX.Tools.G2Utility.CounterSet<RENNOTIX.Tools.G2Utility.EntityID> TemplateRoots
		{
			get
			{
				// A fresh set is built on every call, so changes made to the returned set never
				// reach the node.
				if (this.templateRootID == null)
				{
					return new RENNOTIX.Tools.G2Utility.CounterSet<RENNOTIX.Tools.G2Utility.EntityID>();
				}
				return new RENNOTIX.Tools.G2Utility.CounterSet<RENNOTIX.Tools.G2Utility.EntityID>(new RENNOTIX.Tools.G2Utility.EntityID[]
				{
					this.templateRootID
				});
			}
		}

		protected abstract bool IsStreaming
		{
			get;
		}

		protected EntityNode(RENNOTIX.Tools.G2Utility.EntityID id, RENNOTIX.Base.Model.EngineResourceGraph.GlobalResourceGraphState globalResourceGraphState) : base(globalResourceGraphState)
		{
			this.id = id;
			this.userEntities = new RENNOTIX.Tools.G2Utility.CounterSet<RENNOTIX.Tools.G2Utility.EntityID>();
			// The entity counts as its own user, so UserEntities starts with exactly one entry.
			this.userEntities.Add(id);
		}

		/// <summary>
		/// Each bool flag separates "set to this value, which may be null" from "leave unchanged",
		/// because null is a valid new root.
		/// </summary>
		public void UpdateStreamingStates(RENNOTIX.Tools.G2Utility.DiffList<RENNOTIX.Tools.G2Utility.EntityID> incomingStreamingStatesDiff, RENNOTIX.Tools.G2Utility.EntityID newStreamingRootID, bool streamingRootChanged, RENNOTIX.Tools.G2Utility.EntityID newTemplateRootID, bool templateRootChanged)
		{
			// Both flags derive from fields changed below, so they must be read before any
			// mutation to give a real before/after pair.
			bool hadNonStreamableUser = this.HasNonStreamableUser;
			bool wasStateStreamable = this.IsStateStreamable;
			if (streamingRootChanged)
			{
				this.streamingRootID = newStreamingRootID;
			}
			RENNOTIX.Tools.G2Utility.DiffList<RENNOTIX.Tools.G2Utility.EntityID> templateRootsDiff = null;
			if (templateRootChanged)
			{
				// The diff is taken from the old root, which is why it comes before the field is
				// overwritten.
				templateRootsDiff = RENNOTIX.Tools.G2Utility.DiffListUtil.GetValueChange<RENNOTIX.Tools.G2Utility.EntityID>(this.templateRootID, newTemplateRootID);
				this.templateRootID = newTemplateRootID;
			}
			// A null incoming diff leaves the counts untouched and reports no streaming-state
			// diff.
			RENNOTIX.Tools.G2Utility.DiffList<RENNOTIX.Tools.G2Utility.EntityID> streamingStatesDiff = (incomingStreamingStatesDiff != null) ? this.streamingStates.UpdateComputeKeyDiff(incomingStreamingStatesDiff) : null;
			// Empty diffs are passed on as null. The short constructor leaves every other flag
			// Empty and the user-entity diff null.
			RENNOTIX.Base.Model.EngineResourceGraph.RuntimeResourceGraphNodeStateChange change = new RENNOTIX.Base.Model.EngineResourceGraph.RuntimeResourceGraphNodeStateChange(new RENNOTIX.Tools.G2Utility.BoolChange(hadNonStreamableUser, this.HasNonStreamableUser), new RENNOTIX.Tools.G2Utility.BoolChange(wasStateStreamable, this.IsStateStreamable), (!RENNOTIX.Tools.G2Utility.DiffListUtil.IsNullOrEmpty<RENNOTIX.Tools.G2Utility.EntityID>(streamingStatesDiff)) ? streamingStatesDiff : null, (!RENNOTIX.Tools.G2Utility.DiffListUtil.IsNullOrEmpty<RENNOTIX.Tools.G2Utility.EntityID>(templateRootsDiff)) ? templateRootsDiff : null);
			// A root change on its own is not reported. For example, a new streaming root that
			// leaves IsStateStreamable as it was raises nothing.
			if (!change.IsEmpty)
			{
				base.RaiseRuntimeResourceGraphNodeStateChanged(change);
			}
		}

		public override string ToString()
		{
			return this.Path;
		}
	}
}
