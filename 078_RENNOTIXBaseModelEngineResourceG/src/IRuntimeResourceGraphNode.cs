using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// The runtime resource graph node interface.
	/// </summary>
	public interface IRuntimeResourceGraphNode
	{
		/// <summary>
		/// The node ID getter.
		/// </summary>
		RuntimeResourceGraphNodeID NodeID { get; }

		/// <summary>
		/// The state changed event.
		/// </summary>
		event RuntimeResourceGraphNodeStateChangedHandler RuntimeResourceGraphNodeStateChanged;

		/// <summary>
		/// Whether the node is a root node.
		/// </summary>
		bool IsRoot { get; }

		/// <summary>
		/// The node's references.
		/// </summary>
		IObservableList<ResourceReference> References { get; }

		/// <summary>
		/// The Manifest entities referencing this resource.
		/// </summary>
		CounterSet<EntityID> UserEntities { get; }

		/// <summary>
		/// Whether the node has any entity type paths to the scene resource.
		/// </summary>
		bool HasEntityTypePathToScene { get; }

		/// <summary>
		/// Whether the node has non-entity type paths to the scene resource.
		/// </summary>
		bool HasNonEntityTypePathToScene { get; }

		/// <summary>
		/// Whether the node has any non-streamable paths to the scene resource.
		/// </summary>
		bool HasNonStreamablePath { get; }

		/// <summary>
		/// Whether the node has any OnDemand Streamable paths to the scene resource.
		/// </summary>
		bool HasOnDemandStreamablePath { get; }

		/// <summary>
		/// Whether the node has non-OnDemand Streamable paths to the scene resource.
		/// </summary>
		bool HasNonOnDemandStreamablePath { get; }

		/// <summary>
		/// Whether the node has any users that are not streamable.
		/// </summary>
		bool HasNonStreamableUser { get; }

		/// <summary>
		/// Whether the node is or has a global user.
		/// </summary>
		bool HasGlobalUser { get; }

		/// <summary>
		/// Whether the node is, or has a path to, a root reference-generating user (aka found in root out path).
		/// </summary>
		bool IsRootReferenceGeneratingUser { get; }

		/// <summary>
		/// Whether this resource is on-demand streamable entity.
		/// </summary>
		bool IsOnDemandStreamable { get; }

		/// <summary>
		/// Whether this resource is ambiguous on-demand streamable (it's streamable through at least
		/// one path, but it's not pure on-demand streamable).
		/// </summary>
		bool IsAmbiguouslyOnDemandStreamable { get; }

		/// <summary>
		/// Whether this resource is a media streamable entity.
		/// </summary>
		bool IsMediaStreamable { get; }

		/// <summary>
		/// Whether this resource is ambiguous media streamable for AX (It's streamable through at least)
		/// one path, but it's not pure media streamable.
		/// </summary>
		bool IsAmbiguouslyMediaStreamable { get; }

		/// <summary>
		/// Whether this resource is a state streamable media entity.
		/// </summary>
		bool IsStateStreamable { get; }

		/// <summary>
		/// Whether this resource has a potential init value path.
		/// </summary>
		bool HasPotentialInitValuePath { get; }

		/// <summary>
		/// Whether this resource is an init value.
		/// </summary>
		bool IsInitValue { get; }

		/// <summary>
		/// Whether this resource is ambiguously an init value.
		/// </summary>
		bool IsAmbiguouslyInitValue { get; }

		/// <summary>
		/// The streaming grouping of this resource if this resource is contained
		/// within a streaming grouping, or null if this resource is not
		/// contained within a streaming grouping.
		/// </summary>
		GlobalResourceGraphState GlobalResourceGraphState { get; set; }

		/// <summary>
		/// The streaming state entities through which this resource is referenced.
		/// StreamingStatesring states are the ancestors closest to the game
		/// layer, but which are not game layer instances.  A resource
		/// may be referenced by multiple streaming states.
		/// </summary>
		CounterSet<EntityID> StreamingStates { get; }

		/// <summary>
		/// The template roots by which this resource is referenced.
		/// </summary>
		CounterSet<EntityID> TemplateRoots { get; }

		/// <summary>
		/// The partition matrix data for this aggregate (returns null
		/// if this node is not aggregate or if the partition data is undefined).
		/// </summary>
		/// <returns>the partition matrix data.</returns>
		PartitionMatrix GetPartitionMatrix();

		/// <summary>
		/// Whether this resource is a part of the given budget partition.
		/// </summary>
		/// <param name="partition">the budget partition.</param>
		/// <returns>whether this resource is a part of the given budget partition.</returns>
		bool IsPartOfPartition(Partition partition);
	}
}
