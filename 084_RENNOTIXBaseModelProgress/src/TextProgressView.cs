/*
 * Draws a scrolling list of single-line, unwrapped text entries and keeps only as many lines as
 * fit in the control's height. Each line keeps its own color, but the last line is always painted
 * in LastLineColor. Adding a line drops the oldest once the fit is exceeded, and any size or font
 * change recomputes the fit and trims from the top. The mutators only invalidate the control;
 * painting is double-buffered and redraws on resize.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Base.Model.Progress
{
	/// <summary>
	/// Very simple control for displaying text. Supports non-wrapping lines with separate coloring and a highlighted last line.
	/// </summary>
	public class TextProgressView : Control
	{
		private struct LineData
		{
			public String Text;
			public Color Color;

			public LineData(String text, Color color)
			{
				Text = text;
				Color = color;
			}
		}

		public TextProgressView()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);

			BackColor = Color.Black;
			ForeColor = Color.LightSkyBlue;
		}

		/// <summary>
		/// Stays 0 until the first size or font change calls UpdateVisibleLines.
		/// </summary>
		private int visibleLineCount;

		private List<LineData> lines = new List<LineData>();

		[DefaultValue(typeof(Color), "Yellow")]
		public Color LastLineColor
		{
			get { return lastLineColor; }
			set { lastLineColor = value; }
		}
		private Color lastLineColor = Color.Yellow;

		public void Clear()
		{
			lines.Clear();
			Invalidate();
		}

		public void AddLine(String text)
		{
			AddLine(text, ForeColor);
		}

		public void AddLine(String text, Color color)
		{
			lines.Add(new LineData(text, color));

			// At most one line is removed here, because UpdateVisibleLines already trims the list
			// whenever the fit shrinks.
			if (lines.Count > visibleLineCount)
				lines.RemoveAt(0);

			Invalidate();
		}

		public void OverwriteLast(String text)
		{
			OverwriteLast(text, ForeColor);
		}

		public void OverwriteLast(String text, Color color)
		{
			// Requires at least one line. It replaces the whole element because LineData is a
			// value type held by the list.
			lines[lines.Count - 1] = new LineData(text, color);

			Invalidate();
		}

		public void AppendToLast(String text)
		{
			// Requires at least one line. It keeps the last line's stored color while extending
			// its text.
			LineData lastLineData = lines[lines.Count - 1];
			lines[lines.Count - 1] = new LineData(lastLineData.Text + text, lastLineData.Color);
			Invalidate();
		}

		#region Handling system events

		protected override void OnSizeChanged(EventArgs e)
		{
			UpdateVisibleLines();
			base.OnSizeChanged(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			UpdateVisibleLines();
			base.OnFontChanged(e);
		}

		protected override void OnParentFontChanged(EventArgs e)
		{
			UpdateVisibleLines();
			base.OnParentFontChanged(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics gr = e.Graphics;

			using (var brush = new SolidBrush(BackColor))
			using (var lineStringFormat = new StringFormat(StringFormatFlags.NoWrap))
			{
				gr.FillRectangle(brush, ClientRectangle);
				Rectangle lineRect = ClientRectangle;
				// Leaves a 1-pixel inset on each side, matched by the -2 in UpdateVisibleLines.
				lineRect.Inflate(-1, -1);
				lineRect.Height = Font.Height;

				for (int i = 0; i < lines.Count; i++)
				{
					// Lines outside the clip rectangle are skipped but still move the drawing
					// position down.
					if (lineRect.IntersectsWith(e.ClipRectangle))
					{
						brush.Color = (i == lines.Count - 1) ? lastLineColor : lines[i].Color;
						gr.DrawString(lines[i].Text, Font, brush, lineRect.Location, lineStringFormat);
					}
					lineRect.Y += lineRect.Height;
				}
			}
			base.OnPaint(e);
		}

		#endregion

		#region Helper methods

		private void UpdateVisibleLines()
		{
			// Example: a 364-pixel-high client area and a 15-pixel font give (364 - 2) / 15 = 24
			// lines. A control too short for one line still keeps 1.
			visibleLineCount = Math.Max(1, (ClientSize.Height - 2) / Font.Height);

			if (lines.Count > visibleLineCount)
				lines.RemoveRange(0, lines.Count - visibleLineCount);

			Invalidate();
		}

		#endregion
	}
}
