using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// Receives the merged streaming-state and template-root changes of one entity, as flushed by
	/// EntityNodeUpdateBuffer. A root is only applied when its Changed flag is set.
	/// </summary>
	internal interface IEntityNodeUpdateBinding
	{
		void UpdateStreamingStateAndTemplateRootReferences(Entity entity, DiffList<Entity> streamingStatesDiff, Entity streamingRoot, bool streamingRootChanged, Entity templateRoot, bool templateRootChanged);
	}
}
