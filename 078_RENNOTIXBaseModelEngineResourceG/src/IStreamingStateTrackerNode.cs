using System.Collections.Generic;

using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// An interface for streaming state tracking workload tag helper methods.
	/// </summary>
	public interface IStreamingStateTrackerNode
	{
		/// <summary>
		/// The entity of this node.
		/// </summary>
		Entity Entity { get; }

		/// <summary>
		/// The set of nodes incoming to this node (can be used in place of the Entity.OutDependencies
		/// property on circular-dependency detecting workloads).
		/// </summary>
		IEnumerable<IStreamingStateTrackerNode> IncomingNodes { get; }

		/// <summary>
		/// The set of streaming states represented by this node.  This includes this
		/// node itself, if this node is a streaming state.
		/// </summary>
		IEnumerable<Entity> StreamingStates { get; }

		/// <summary>
		/// Whether this node has any non-streamable ancestors.
		/// </summary>
		bool HasNonStreamableAncestor { get; }

		/// <summary>
		/// Whether this node is a streaming root.
		/// </summary>
		bool IsStreamingRoot { get; }

		/// <summary>
		/// Whether this node is a streamable entity.
		/// </summary>
		bool IsStreamableEntity { get; }

		/// <summary>
		/// Whether this node is a streaming state.
		/// </summary>
		bool IsStreamingState { get; }

		/// <summary>
		/// Whether this node is a managed streaming state.
		/// </summary>
		bool IsManagedStreamingState { get; }
	}
}
