/*
 * Context-menu separator that shows a caption, with the separator line drawn around it.
 * GetPreferredSize measures the caption on a scratch bitmap's Graphics: the width is the text
 * width plus 28 pixels, and the height is the font height plus vertical padding. OnPaint clips out
 * the caption rectangle, lets the base class draw the line, restores the clip and then draws the
 * text there. When Text is null or empty, nothing is painted, not even the line.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using StringAlignment = System.Drawing.StringAlignment;

namespace RENNOTIX.ToolsBase.Controls
{
	[ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ContextMenuStrip)]
	public class CaptionedToolStripSeparator : ToolStripSeparator
	{
		public CaptionedToolStripSeparator()
		{
			base.Font = new Font("Arial", 7.0f);
			this.Text = "Title";
		}
		
		public override Size GetPreferredSize(Size constrainingSize)
		{
			using (var tempBitmap = new Bitmap(32, 32))
			using (var tempGraphics = Graphics.FromImage(tempBitmap))
			using (var stringFormat = new StringFormat(StringFormatFlags.NoWrap)) 
			{
				Size result = new Size();
				
				// measure text : calculate width size
				result.Width = 28 + Size.Ceiling(GraphicsUtil.SafeMeasureString(tempGraphics, Text, Font, PointF.Empty, stringFormat)).Width;
				result.Height = Font.Height + Padding.Vertical;
				return result;
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(true)]
		public override string Text { get; set; }

		protected override void OnPaint(PaintEventArgs e)
		{
			if(!string.IsNullOrEmpty(Text)) 
			{
				using (var stringFormat = new StringFormat(StringFormatFlags.NoWrap) { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center })
				using (Brush brush = new SolidBrush(this.ForeColor))
				{
					Graphics g = e.Graphics;
					Rectangle r = ContentRectangle;

  				    // Moves the left edge to the owner's display area, then grows the rectangle by
  				    // 2 pixels on each side; the caption starts 4 pixels in and is exactly as wide
  				    // as the measured text.
  				    var menuLeft = Owner.DisplayRectangle.Left - Bounds.Left;
					r.X += menuLeft;
					r.Width -= menuLeft;
					r.Inflate(2, 2);

					var measureString = GraphicsUtil.SafeMeasureString(g, Text, Font, PointF.Empty, stringFormat);
					var textWidth = Size.Ceiling(measureString).Width;

					Rectangle textRectangle = r;
					textRectangle.X += 4;
					textRectangle.Width = textWidth;

					Region oldClip = g.Clip;
					g.ExcludeClip(textRectangle);
					base.OnPaint(e);
					g.Clip = oldClip;
					g.DrawString(Text, Font, brush, textRectangle, stringFormat);
				}
			}

		}
	}
}
