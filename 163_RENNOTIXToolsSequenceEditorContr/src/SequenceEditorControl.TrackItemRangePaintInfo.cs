/*
 * Background and timeline colors plus text for painting a track item range.
 */
using System.Drawing;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	public class TrackItemRangePaintInfo
	{
		public Color BackColor { get; set; }
		public Color TimeLineBackColor { get; set; }
		public Color TimeLineForeColor { get; set; }
		public string Text { get; set; }
	}
}
