/*
 * Color and width used to draw a track item's border.
 */
using System.Drawing;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	public class TrackItemBorderPaintInfo
	{
		public Color Color { get; set; }
		public int Width { get; set; }
	}
}
