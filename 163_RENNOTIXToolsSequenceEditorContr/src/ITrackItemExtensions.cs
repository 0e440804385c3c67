/*
 * Time at which a track item ends: its start plus its length.
 */
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	public static class ITrackItemExtensions
	{
		public static double End(this ITrackItem item)
		{
			return item.Start + item.Length;
		}
	}
}
