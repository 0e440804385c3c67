using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TelmeVex
{
	/// <summary>
	/// Paints the parts of the skinned controls (buttons, scrollbars) in the colours of NxSysSkin.
	/// </summary>
	public static class NxControlPaint
	{
		/// <summary>
		/// Button background and frame for the state, in the skin colours overridden by the custom
		/// ones that are set. A negative rounding takes the skin's ButtonRounding.
		/// </summary>
		public static void PaintButton(Graphics g, Rectangle r, NxButtonState state, NxButtonColors customColors, TelmeVextyle style, int rounding)
		{
			if (r.Width <= 0 || r.Height <= 0)
				return;
			NxButtonColors colors = NxSysSkin.ButtonColors;
			colors.Customize(customColors);
			Color back = colors.Select(state).Back;
			if (back.IsEmpty || back.A == 0)
				return;
			if (rounding < 0)
				rounding = NxSysSkin.ButtonRounding;
			if (style == TelmeVextyle.Default)
				style = NxSysSkin.ControlStyle;
			bool pressed = (state & NxButtonState.Down) != 0;

			SmoothingMode oldMode = g.SmoothingMode;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			switch (style)
			{
				case TelmeVextyle.Windows:
					ButtonRenderer.DrawButton(g, r, pressed ? System.Windows.Forms.VisualStyles.PushButtonState.Pressed :
						(state & NxButtonState.Disabled) != 0 ? System.Windows.Forms.VisualStyles.PushButtonState.Disabled :
						System.Windows.Forms.VisualStyles.PushButtonState.Normal);
					g.SmoothingMode = oldMode;
					return;
				case TelmeVextyle.Flat:
					NxPaint.FillRoundedRect(g, r, rounding, back);
					break;
				case TelmeVextyle.Ctrl3D:
					NxPaint.FillRect(g, r, back);
					NxPaint.DrawBevelRect(g, r, NxColors.LightenColor(back, pressed ? 0.6f : 1.5f), NxColors.LightenColor(back, pressed ? 1.5f : 0.6f));
					g.SmoothingMode = oldMode;
					return;
				case TelmeVextyle.Gradient1:
				case TelmeVextyle.Gradient2:
					NxPaint.FillRoundedRect(g, r, rounding, NxColors.LightenColor(back, pressed ? 0.8f : 1.3f), NxColors.LightenColor(back, pressed ? 1.3f : 0.8f), LinearGradientMode.Vertical);
					break;
				case TelmeVextyle.Glass:
					NxPaint.PaintGlassRect(g, r, rounding, pressed, back);
					break;
				default:
					using (GraphicsPath path = NxPaint.RoundedRectPath(new RectangleF(r.X, r.Y, r.Width, r.Height), rounding))
					{
						Region old = g.Clip;
						using (Region clip = new Region(path))
						{
							g.SetClip(clip, CombineMode.Intersect);
							NxPaint.PaintPlasticRect(g, r, pressed, back);
						}
						g.Clip = old;
					}
					break;
			}
			NxPaint.DrawRoundedRect(g, r, rounding, NxColors.LightenColor(back, NxSysSkin.ButtonFrameColorFactor));
			g.SmoothingMode = oldMode;
		}

		/// <summary>
		/// Image and text of a button inside r: the image on the given side of the text (or
		/// centred without text), the text in the fore colour of the state.
		/// </summary>
		public static void PaintButtonFace(Graphics g, Rectangle r, int rounding, NxButtonState state, NxButtonColors customColors,
			Image image, Size imageSize, int imageSpacing, Side imagePosition, string text, bool drawText, NxButtonTextStyle textStyle, Font font)
		{
			NxButtonColors colors = NxSysSkin.ButtonColors;
			colors.Customize(customColors);
			Color fore = colors.Select(state).Fore;

			Rectangle content = r;
			int inset = Math.Max(2, rounding / 2);
			content.Inflate(-inset, -inset);
			bool hasText = drawText && !string.IsNullOrEmpty(text);

			if (image != null)
			{
				if (imageSize.IsEmpty)
					imageSize = image.Size;
				if (!hasText)
				{
					g.DrawImage(image, NxCommon.GetCenterRect(content, imageSize));
					return;
				}
				Rectangle imgRect = NxCommon.GetRectangleAt(content, imagePosition, imageSize);
				g.DrawImage(image, imgRect);
				switch (imagePosition)
				{
					case Side.Left: content = Rectangle.FromLTRB(imgRect.Right + imageSpacing, content.Top, content.Right, content.Bottom); break;
					case Side.Right: content = Rectangle.FromLTRB(content.Left, content.Top, imgRect.Left - imageSpacing, content.Bottom); break;
					case Side.Top: content = Rectangle.FromLTRB(content.Left, imgRect.Bottom + imageSpacing, content.Right, content.Bottom); break;
					case Side.Bottom: content = Rectangle.FromLTRB(content.Left, content.Top, content.Right, imgRect.Top - imageSpacing); break;
				}
			}
			if (!hasText || content.Width <= 0 || content.Height <= 0)
				return;

			TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
			if (textStyle == NxButtonTextStyle.Multiline)
				flags |= TextFormatFlags.WordBreak;
			else
				flags |= TextFormatFlags.SingleLine;
			if (textStyle == NxButtonTextStyle.Vertical)
			{
				using (StringFormat sf = new StringFormat(StringFormatFlags.DirectionVertical))
				using (SolidBrush b = new SolidBrush(fore))
				{
					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Center;
					g.DrawString(text, font, b, content, sf);
				}
				return;
			}
			TextRenderer.DrawText(g, text, font, content, fore, flags);
		}

		public static void PaintScrollbarBackground(Graphics g, Rectangle r, bool vertical, bool active)
		{
			Color back = NxSysSkin.ScrollbarBackColor;
			if (active)
				back = NxColors.LightenColor(back, 1.2f);
			NxPaint.FillRect(g, r, back);
		}

		public static void PaintScrollbarButton(Graphics g, Rectangle r, bool vertical, NxButtonState state)
		{
			Color back = NxSysSkin.ScrollbarButtonColors.Select(state).Back;
			if (r.Width <= 0 || r.Height <= 0)
				return;
			NxPaint.PaintGradRect(g, r, (state & NxButtonState.Down) != 0, back);
			NxPaint.DrawRect(g, r, NxColors.LightenColor(back, 0.6f));
		}

		public static void PaintScrollbarSlider(Graphics g, Rectangle r, bool vertical, NxButtonState state)
		{
			if (r.Width <= 0 || r.Height <= 0)
				return;
			Color back = NxSysSkin.ScrollbarButtonColors.Select(state).Back;
			NxPaint.FillRect(g, r, NxColors.LightenColor(back, vertical ? 1.2f : 1.1f), NxColors.LightenColor(back, 0.9f),
				vertical ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical);
			NxPaint.DrawRect(g, r, NxColors.LightenColor(back, 0.6f));
		}

		/// <summary>
		/// The square where a horizontal and a vertical scrollbar meet.
		/// </summary>
		public static void PaintScrollCorner(Graphics g, Rectangle r)
		{
			NxPaint.FillRect(g, r, NxSysSkin.ScrollbarBackColor);
		}
	}
}
