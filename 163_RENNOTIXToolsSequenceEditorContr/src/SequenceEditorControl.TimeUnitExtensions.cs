/*
 * Turns a TimeUnit into its label by indexing a fixed array with its integer value.
 */
namespace RENNOTIX.Tools.SequenceEditorControl
{
	public static class TimeUnitExtensions
	{
		private static readonly string[] STRINGS = new string[] {
			"Seconds", "Frames (@25FPS)", "Frames (@30FPS)",
		};

		public static string ToText(this TimeUnit timeUnit)
		{
			return STRINGS[(int)timeUnit];
		}
	}
}
