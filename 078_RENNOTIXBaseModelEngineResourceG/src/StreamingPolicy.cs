namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// The streaming policy enumeration.  Note that the streaming policies are prioritized by ordinals.
	/// </summary>
	public enum StreamingPolicy
	{
		/// <summary>
		/// Any streaming policy is considered streamable and needs to be resolved,
		/// placed on the critical path, or placed under a conditional.
		/// </summary>
		Streamable,

		/// <summary>
		/// Indicates that this resource is referenced by at least one streamable
		/// entity type property.
		/// </summary>
		EntityType,

		/// <summary>
		/// Nonstreamable represents a resource that must be included in the
		/// earliest continent that references it.
		/// </summary>
		NonStreamable,

		/// <summary>
		/// Pure-media streamable indicates that this resource will be on-disc first,
		/// and then loaded asynchronously into RAM only when necessary (like meshes
		/// and textures), and then freed when they are no longer necessary.
		/// </summary>
		MediaStreamable,

		/// <summary>
		/// Pure on-disk streamable resources indicates that this resource will not arrive
		/// at the client's machine until a client requests it directly from the server.
		/// When it arrives, it is immediately eligible for freeing (like FeatureSpawners,
		/// which must spin up and spin back down again).
		/// </summary>
		OnDemandStreamable,

		/// <summary>
		/// Indicates that this resource is referenced in a mixture of on-demand and
		/// ambiguous streamable ways.
		/// </summary>
		PartiallyStreamable,
	}
}
