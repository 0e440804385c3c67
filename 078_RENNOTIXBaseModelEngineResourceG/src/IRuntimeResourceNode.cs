using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// The runtime resource node interface.
	/// </summary>
	public interface IRuntimeResourceNode : IRuntimeResourceGraphNode
	{
		/// <summary>
		/// The resource ID getter.
		/// </summary>
		ResourceID ID { get; }

		/// <summary>
		/// Whether this resource is a potential root reference-generating user (aka found in root and global out paths).
		/// </summary>
		bool IsPotentialRootReferenceGeneratingUser { get; }

		/// <summary>
		/// Updates users with the given set of updates.
		/// </summary>
		/// <param name="updates">the updates.</param>
		/// <returns>whether any of the updates invalidates any corresponding metrics.</returns>
		bool UpdateUsers(DiffList<ResourceReference> updates);

		/// <summary>
		/// Updates this resource from a user change.
		/// </summary>
		/// <param name="source">the source reference.</param>
		/// <param name="change">the state change.</param>
		void UpdateFromUserChange(ResourceReference source, RuntimeResourceGraphNodeStateChange change);

		/// <summary>
		/// The node's users.
		/// </summary>
		IObservableList<ResourceReference> Users { get; }
	}
}
