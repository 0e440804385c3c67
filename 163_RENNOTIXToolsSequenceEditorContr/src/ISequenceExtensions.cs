/*
 * Play range helpers: the end is start plus length, and times are compared or clamped against that
 * range.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	public static class ISequenceExtensions
	{
		public static double PlayEnd(this ISequence sequence)
		{
			return sequence.PlayStart + sequence.PlayLength;
		}

		public static bool IsTimePastPlayEnd(this ISequence sequence, double time)
		{
			// Inclusive, so a time exactly at the end counts as past it.
			return time >= sequence.PlayEnd();
		}

		public static double ClamptTimeToPlayTime(this ISequence sequence, double time)
		{
			return G2Math.Clamp<double>(time, sequence.PlayStart, sequence.PlayEnd());
		}
	}
}
