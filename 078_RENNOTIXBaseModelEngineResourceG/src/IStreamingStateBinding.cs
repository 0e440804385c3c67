using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// An interface for streaming state binding tagging interfaces on streaming state tracker tags.
	/// If this tag is detected on a streaming state tracker node, the updateStreamingStateReferences
	/// method is called in place of updateStreamableReferences method at the conclusion of the
	/// global analysis.  The method is called on streaming states as well as their non-streaming
	/// ancestors, updating streaming state references to the streaming state, as well as to the non-
	/// streaming ancestors.  The root is given as the first absolute streaming state ancestor
	/// above any streaming states, even if the streaming state ancestor is completely
	/// non-streamable.
	/// </summary>
	public interface IStreamingStateBinding
	{
		/// <summary>
		/// Updates streaming state references from this node, streaming state, and map servers.
		/// </summary>
		/// <param name="entity">the streaming state entity.</param>
		/// <param name="states">the streaming states that this entity references (must all be streaming state or map server entities).</param>
		/// <param name="root">the root streaming state entity (whether or not this is a streaming state).</param>
		void UpdateStreamingStateReferences(Entity entity, DiffList<Entity> states, Entity root);
	}
}
