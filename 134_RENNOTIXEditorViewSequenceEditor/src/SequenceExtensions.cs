using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor
{
	internal static class SequenceExtensions
	{
		/// <summary>
		/// True when the node or one of its descendants is a camera (render destination) track.
		/// </summary>
		public static bool HasCameraTrack(this ISequenceNode node)
		{
			return node.GetSubNodesRecursive().OfType<RenderDestinationTrackWrapper>().Any();
		}

		/// <summary>
		/// The next time unit, the first one after the last.
		/// </summary>
		public static TimeUnit IncrementWithWrap(this TimeUnit timeUnit)
		{
			return (TimeUnit)(((int)timeUnit + 1) % EnumUtil.GetNumElements<TimeUnit>());
		}
	}
}
