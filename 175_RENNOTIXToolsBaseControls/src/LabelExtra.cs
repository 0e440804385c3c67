/*
 * Paints a label entirely by hand: an optional solid or two-colour gradient background, an
 * optional one-pixel frame, and text placed inside the padding by a ContentAlignment. Setters for
 * visual properties only repaint. Setters that affect layout call RecalcNeededSize, which measures
 * the text into neededSize and passes it to UpdateSize. OnSizeChanged calls UpdateSize again, so
 * an auto-sized dimension returns to the measured value after any outside resize.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	public class LabelExtra : Control
	{
		public LabelExtra()
		{
			// User painting with double buffering makes OnPaint the only drawer of the control;
			// transparent back colours are allowed because OnPaint skips the fill for them.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			RecalcNeededSize();
		}

		[DefaultValue(typeof(Color), "Transparent")]
		public Color BackColor2
		{
			get { return backColor2; }
			set
			{
				backColor2 = value;
				Invalidate();
			}
		}

		[DefaultValue(typeof(LabelFrameStyle), "Single")]
		public LabelFrameStyle FrameStyle
		{
			get { return frameStyle; }
			set
			{
				frameStyle = value;
				RecalcNeededSize();
			}
		}

		[DefaultValue(typeof(Color), "Black")]
		public Color FrameColor
		{
			get { return frameColor; }
			set
			{
				frameColor = value;
				Invalidate();
			}
		}
		/// <summary>
		/// By the designer's ShouldSerialize convention, the frame colour is written out only while
		/// a frame is drawn.
		/// </summary>
		public bool ShouldSerializeFrameColor()
		{
			return frameStyle != LabelFrameStyle.None;
		}

		[DefaultValue(true)]
		public bool AutoWidth
		{
			get { return autoWidth; }
			set
			{
				autoWidth = value;
				RecalcNeededSize();
			}
		}

		[DefaultValue(true)]
		public bool AutoHeight
		{
			get { return autoHeight; }
			set
			{
				autoHeight = value;
				RecalcNeededSize();
			}
		}
		
		[DefaultValue(typeof(LinearGradientMode), "Vertical")]
		public LinearGradientMode GradientMode
		{
			get { return gradientMode; }
			set
			{
				gradientMode = value;
				Invalidate();
			}
		}
		public bool ShouldSerializeGradientMode()
		{
			return backColor2 != Color.Transparent;
		}
		
		[DefaultValue(typeof(ContentAlignment), "MiddleLeft")]
		public ContentAlignment TextAlignment
		{
			get { return textAlignment; }
			set
			{
				textAlignment = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle rect = ClientRectangle;

			// A transparent BackColor means no fill at all, so BackColor2 is ignored in that case;
			// a gradient needs both colours set.
			if (BackColor != Color.Transparent)
			{
				if (backColor2 != Color.Transparent)
				{
					using (LinearGradientBrush br = new LinearGradientBrush(rect, BackColor, backColor2, gradientMode))
					{
						g.FillRectangle(br, rect);
					}
				}
				else
				{
					using (SolidBrush br = new SolidBrush(BackColor))
					{
						g.FillRectangle(br, rect);
					}
				}
			}

			if (frameStyle != LabelFrameStyle.None)
			{
				using (Pen pen = new Pen(frameColor))
				{
					switch (frameStyle)
					{
						case LabelFrameStyle.Single:
							// DrawRectangle covers one pixel more than its size, so shrinking by
							// one keeps the right and bottom edges visible; a 100 by 20 client
							// gives lines at x 0 and 99, y 0 and 19.
							Rectangle normRect = new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
							g.DrawRectangle(pen, normRect);
							break;

						case LabelFrameStyle.Bump:
						case LabelFrameStyle.Inset:
							Color lightLight = ControlPaint.LightLight(frameColor);
							Color dark = ControlPaint.Dark(frameColor);

							// Top and left edges take the light colour for Bump and the dark one
							// for Inset, and the bottom and right edges below take the other
							// colour.
							pen.Color = (frameStyle == LabelFrameStyle.Bump ? lightLight : dark);
							g.DrawLine(pen, rect.Left, rect.Bottom - 2, rect.Left, rect.Top);
							g.DrawLine(pen, rect.Left + 1, rect.Top, rect.Right - 2, rect.Top);

							pen.Color = (frameStyle == LabelFrameStyle.Bump ? dark : lightLight);
							g.DrawLine(pen, rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
							g.DrawLine(pen, rect.Right - 1, rect.Bottom - 1, rect.Right - 1, rect.Top);
							break;

						default:
							G2Debug.Fail("Unknown LabelFrameStyle: " + frameStyle);
							break;
					}
				}
			}

			if (Text != "")
			{
				using (StringFormat sf = new StringFormat())
				using (SolidBrush br = new SolidBrush(ForeColor))
				{
					// ContentAlignment has one bit per cell and three bits per row: MiddleRight is
					// 0x40, which is at least 0x10, so the line alignment is Center, and shifting
					// by 4 leaves 4, which maps to Far.
					int val = (int)textAlignment;
					if (val >= 0x100) { sf.LineAlignment = StringAlignment.Far; val >>= 8; }
					else if (val >= 0x010) { sf.LineAlignment = StringAlignment.Center; val >>= 4; }
					else sf.LineAlignment = StringAlignment.Near;
					sf.Alignment = GetAlignment(val & 7);

					rect.X      += Padding.Left;
					rect.Width  -= Padding.Horizontal;
					rect.Y      += Padding.Top;
					rect.Height -= Padding.Vertical;
					g.DrawString(Text, Font, br, rect, sf);
				}
			}

			base.OnPaint(e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// The nested SizeChanged that this may raise finds the size already matching, so it
			// stops there.
			UpdateSize();
			base.OnSizeChanged(e);
		}

		protected override void OnPaddingChanged(EventArgs e)
		{
			RecalcNeededSize();
			base.OnPaddingChanged(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			RecalcNeededSize();
			base.OnFontChanged(e);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			RecalcNeededSize();
			base.OnTextChanged(e);
		}

		private static StringAlignment GetAlignment(int value)
		{
			unchecked
			{
				// Exactly one of the three low bits is accepted; any other value raises a debug
				// failure and falls back to Near.
				switch (value)
				{
					case (1 << 0): return StringAlignment.Near;
					case (1 << 1): return StringAlignment.Center;
					case (1 << 2): return StringAlignment.Far;
					default:
						G2Debug.Fail("Invalid string alignment value");
						return StringAlignment.Near;
				}
			}
		}

		private void RecalcNeededSize()
		{
			if (autoHeight || autoWidth)
			{
				System.Drawing.Graphics graphics = CreateGraphics();
				string text = Text;
				// Empty text is measured as a single space so the label keeps a size taken from
				// the font.
				if (text == "") { text = " "; }
				// Width is measured freely only when the dock does not fix it; otherwise the text
				// wraps to the current width less the padding and 2 for a frame, so 100 wide with
				// padding 3 on each side and a frame gives 92.
				if (autoWidth && Dock != DockStyle.Top && Dock != DockStyle.Bottom && Dock != DockStyle.Fill)
				{
					neededSize = Size.Ceiling(GraphicsUtil.SafeMeasureString(graphics, text, Font))
						+ Padding.Size;
				}
				else
				{
					int width = Width
						- Padding.Horizontal
						- (
							frameStyle != LabelFrameStyle.None ? 2 : 0
						);
					neededSize = Size.Ceiling(GraphicsUtil.SafeMeasureString(graphics, text, Font, width))
						+ Padding.Size;
				}
				if (frameStyle != LabelFrameStyle.None) { neededSize += new Size(1, 1); }
				graphics.Dispose();
				UpdateSize();
			}
			Invalidate();
		}

		private void UpdateSize()
		{
			// Only the automatic dimensions come from neededSize, and Size is assigned only when
			// that changes it.
			Size newSize = Size;
			if (autoHeight) { newSize.Height = neededSize.Height; }
			if (autoWidth) { newSize.Width = neededSize.Width; }
			if (newSize != Size) { Size = newSize; }
		}

		private Size neededSize;
		private LabelFrameStyle frameStyle = LabelFrameStyle.Single;
		private Color frameColor = Color.Black;
		private Color backColor2 = Color.Transparent;
		private LinearGradientMode gradientMode = LinearGradientMode.Vertical;
		private ContentAlignment textAlignment = ContentAlignment.MiddleLeft;
		private bool autoHeight = true;
		private bool autoWidth = true;
	}
}
