/*
 * Data for a new track item; Label defaults to empty.
 */
namespace RENNOTIX.Tools.SequenceEditorControl
{
	public class TrackItemCreateInfo
	{
		public double Time;
		public double Length;
		public string Label = "";
		public object Data;
	}
}
