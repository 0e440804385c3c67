/*
 * Immutable record of how a node's derived state moved during one update. Each flag has a
 * BoolChange holding its before and after values, and there are diffs for user entities, streaming
 * states and template roots. IsEmpty is true only when every BoolChange is empty and every diff is
 * null or empty; EntityNode relies on it to skip raising events. A new field has to be added to
 * the long constructor and to IsEmpty together, or changes to it will be dropped or wrongly
 * treated as empty.
 */
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	public sealed class RuntimeResourceGraphNodeStateChange
	{
		/// <summary>
		/// Null when user entities are unchanged; the short constructor always passes null.
		/// </summary>
		private readonly DiffList<EntityID> userEntitiesDiff;

		private readonly BoolChange hasEntityTypePathToSceneChange;

		private readonly BoolChange hasNonEntityTypePathToSceneChange;

		private readonly BoolChange hasNonStreamablePathChange;

		private readonly BoolChange hasPotentialInitValuePathChange;

		private readonly BoolChange isInitValueChange;

		private readonly BoolChange isAmbiguouslyInitValueChange;

		private readonly BoolChange hasOnDemandStreamablePathChange;

		private readonly BoolChange hasNonOnDemandStreamablePathChange;

		private readonly BoolChange hasNonStreamableUserChange;

		private readonly BoolChange hasGlobalUserChange;

		private readonly BoolChange isRootReferenceGeneratingUserChange;

		private readonly BoolChange isMediaStreamableChange;

		private readonly BoolChange isAmbiguouslyMediaStreamableChange;

		private readonly BoolChange isStateStreamableChange;

		/// <summary>
		/// EntityNode passes null instead of an empty diff.
		/// </summary>
		private readonly DiffList<EntityID> streamingStatesDiff;

		/// <summary>
		/// Holds the old and new template root as a diff; it is null when the root is unchanged.
		/// </summary>
		private readonly DiffList<EntityID> templateRootsDiff;

		public DiffList<EntityID> UserEntitiesDiff
		{
			get
			{
				return this.userEntitiesDiff;
			}
		}

		public BoolChange HasEntityTypePathToSceneChange
		{
			get
			{
				return this.hasEntityTypePathToSceneChange;
			}
		}

		public BoolChange HasNonEntityTypePathToSceneChange
		{
			get
			{
				return this.hasNonEntityTypePathToSceneChange;
			}
		}

		public BoolChange HasNonStreamablePathChange
		{
			get
			{
				return this.hasNonStreamablePathChange;
			}
		}

		public BoolChange HasPotentialInitValuePathChange
		{
			get
			{
				return this.hasPotentialInitValuePathChange;
			}
		}

		public BoolChange IsInitValueChange
		{
			get
			{
				return this.isInitValueChange;
			}
		}

		public BoolChange IsAmbiguouslyInitValueChange
		{
			get
			{
				return this.isAmbiguouslyInitValueChange;
			}
		}

		public BoolChange HasOnDemandStreamablePathChange
		{
			get
			{
				return this.hasOnDemandStreamablePathChange;
			}
		}

		public BoolChange HasNonOnDemandStreamablePathChange
		{
			get
			{
				return this.hasNonOnDemandStreamablePathChange;
			}
		}

		public BoolChange HasNonStreamableUserChange
		{
			get
			{
				return this.hasNonStreamableUserChange;
			}
		}

		public BoolChange HasGlobalUserChange
		{
			get
			{
				return this.hasGlobalUserChange;
			}
		}

		public BoolChange IsRootReferenceGeneratingUserChange
		{
			get
			{
				return this.isRootReferenceGeneratingUserChange;
			}
		}

		public BoolChange IsMediaStreamableChange
		{
			get
			{
				return this.isMediaStreamableChange;
			}
		}

		public BoolChange IsAmbiguouslyMediaStreamableChange
		{
			get
			{
				return this.isAmbiguouslyMediaStreamableChange;
			}
		}

		public BoolChange IsStateStreamableChange
		{
			get
			{
				return this.isStateStreamableChange;
			}
		}

		public DiffList<EntityID> StreamingStatesDiff
		{
			get
			{
				return this.streamingStatesDiff;
			}
		}

		public DiffList<EntityID> TemplateRootsDiff
		{
			get
			{
				return this.templateRootsDiff;
			}
		}

		public bool IsEmpty
		{
			get
			{
				// Covers all seventeen fields. A null diff and an empty diff both count as no
				// change.
				return DiffListUtil.IsNullOrEmpty<EntityID>(this.userEntitiesDiff) && this.hasEntityTypePathToSceneChange.IsEmpty && this.hasNonEntityTypePathToSceneChange.IsEmpty && this.hasNonStreamablePathChange.IsEmpty && this.hasPotentialInitValuePathChange.IsEmpty && this.isInitValueChange.IsEmpty && this.isAmbiguouslyInitValueChange.IsEmpty && this.hasOnDemandStreamablePathChange.IsEmpty && this.hasNonOnDemandStreamablePathChange.IsEmpty && this.hasNonStreamableUserChange.IsEmpty && this.hasGlobalUserChange.IsEmpty && this.isRootReferenceGeneratingUserChange.IsEmpty && this.isMediaStreamableChange.IsEmpty && this.isAmbiguouslyMediaStreamableChange.IsEmpty && this.isStateStreamableChange.IsEmpty && DiffListUtil.IsNullOrEmpty<EntityID>(this.templateRootsDiff) && DiffListUtil.IsNullOrEmpty<EntityID>(this.streamingStatesDiff);
			}
		}

		/// <summary>
		/// For updates where only streaming state moves. The two flags go into the tenth and
		/// fifteenth positions of the long constructor, and every other flag gets BoolChange.Empty.
		/// All flag parameters share one type, so swapped arguments still compile but report the
		/// wrong flag.
		/// </summary>
		public RuntimeResourceGraphNodeStateChange(BoolChange hasNonStreamableUserChange, BoolChange isStateStreamableChange, DiffList<EntityID> streamingStatesDiff, DiffList<EntityID> templateRootsDiff) : this(null, BoolChange.Empty, BoolChange.Empty, BoolChange.Empty, BoolChange.Empty, BoolChange.Empty, BoolChange.Empty, BoolChange.Empty, BoolChange.Empty, hasNonStreamableUserChange, BoolChange.Empty, BoolChange.Empty, BoolChange.Empty, BoolChange.Empty, isStateStreamableChange, streamingStatesDiff, templateRootsDiff)
		{
		}

		/// <summary>
		/// Stores every value exactly as given, with no checks; null diffs are allowed.
		/// </summary>
		public RuntimeResourceGraphNodeStateChange(DiffList<EntityID> userEntitiesDiff, BoolChange hasEntityTypePathToSceneChange, BoolChange hasNonEntityTypePathToSceneChange, BoolChange hasNonStreamablePathChange, BoolChange hasPotentialInitValuePathChange, BoolChange isInitValueChange, BoolChange isAmbiguouslyInitValueChange, BoolChange hasOnDemandStreamablePathChange, BoolChange hasNonOnDemandStreamablePathChange, BoolChange hasNonStreamableUserChange, BoolChange hasGlobalUserChange, BoolChange isRootReferenceGeneratingUserChange, BoolChange isMediaStreamableChange, BoolChange isAmbiguouslyMediaStreamableChange, BoolChange isStateStreamableChange, DiffList<EntityID> streamingStatesDiff, DiffList<EntityID> templateRootsDiff)
		{
			this.userEntitiesDiff = userEntitiesDiff;
			this.hasEntityTypePathToSceneChange = hasEntityTypePathToSceneChange;
			this.hasNonEntityTypePathToSceneChange = hasNonEntityTypePathToSceneChange;
			this.hasNonStreamablePathChange = hasNonStreamablePathChange;
			this.hasPotentialInitValuePathChange = hasPotentialInitValuePathChange;
			this.isInitValueChange = isInitValueChange;
			this.isAmbiguouslyInitValueChange = isAmbiguouslyInitValueChange;
			this.hasOnDemandStreamablePathChange = hasOnDemandStreamablePathChange;
			this.hasNonOnDemandStreamablePathChange = hasNonOnDemandStreamablePathChange;
			this.hasNonStreamableUserChange = hasNonStreamableUserChange;
			this.hasGlobalUserChange = hasGlobalUserChange;
			this.isRootReferenceGeneratingUserChange = isRootReferenceGeneratingUserChange;
			this.isMediaStreamableChange = isMediaStreamableChange;
			this.isAmbiguouslyMediaStreamableChange = isAmbiguouslyMediaStreamableChange;
			this.isStateStreamableChange = isStateStreamableChange;
			this.streamingStatesDiff = streamingStatesDiff;
			this.templateRootsDiff = templateRootsDiff;
		}
	}
}
