/*
 * Draws one horizontal bar per non-negative value, stacked top to bottom, each scaled against Max
 * with a marker at Limit. Property setters store state and call Invalidate, and OnPaint rebuilds
 * the picture from values, titles, icon, max and limit. From left to right it paints an optional
 * square icon, a column of centered titles, then the bars. Each bar is split into a filled part up
 * to the limit, a free gradient, the limit marker, a red-tinted part past the limit, and an arrow
 * when the value was clipped at Max. Tooltip text changes go through toolTipUpdateLimiter, whose
 * Invoked event calls UpdateTooltip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using TelmeVex;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler {
	internal sealed class StackedBarGraph : Control {
		#region Fields

		/// <summary>
		/// OnPaint and BrushSet index this by a value's dimension index, not its visible row, so a
		/// dimension keeps its color when negative values before it are skipped.
		/// </summary>
		private static readonly Color[] barColors = new[] {
			Color.Blue,
			Color.Green,
			Color.Yellow,
			Color.Cyan,
			Color.Chocolate,
		};

		/// <summary>
		/// Parallel lists kept the same length by DimensionCount; a negative value hides its row.
		/// </summary>
		private readonly List<float> values = new List<float>();
		private readonly List<string> titles = new List<string>();

		private Image icon;
		/// <summary>
		/// max maps to the full bar width and limit places the marker: with max 1.5 and limit 1.0
		/// the marker sits at two thirds of the bar.
		/// </summary>
		private float max = 1.5f;
		private float limit = 1.0f;
		private Pen limitPen;
		
		private string toolTipText;
		private ToolTip toolTip;
		private FloodProtectedDelegate toolTipUpdateLimiter;

		#endregion
		#region Properties

		public Image Icon {
			get { return icon; }
			set {
				icon = value;
				Invalidate();
			}
		}
		public float Max {
			get { return max; }
			set {
				G2Debug.Assert(value > 0.0f);
				max = value;
				Invalidate();
			}
		}
		public float Limit {
			get { return limit; }
			set {
				G2Debug.Assert(value >= 0.0f);
				limit = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Grows by appending limit * 0.75 with a null title (0.75 for the default limit of 1.0),
		/// and shrinks by removing from the end, so existing values keep their indices.
		/// </summary>
		public int DimensionCount {
			get { return values.Count; }
			set {
				G2Debug.Assert(value >= 1);
				while (values.Count < value) {
					var index = values.Count;
					values.Add(limit * 0.75f);
					titles.Add((string)null);
				}
				while (values.Count > value) {
					var index = values.Count - 1;
					values.RemoveAt(index);
					titles.RemoveAt(index);
				}
				Invalidate();
			}
		}
		/// <summary>
		/// A negative value hides the row; a value above Max is drawn clipped at full width with an
		/// arrow.
		/// </summary>
		public float this[int index] {
			get { return values[index]; }
			set {
				values[index] = value;
				Invalidate();
			}
		}
		public string ToolTipText {
			get { return toolTipText; }
			set {
				toolTipText = value;
				toolTipUpdateLimiter.Invoke();
			}
		}

		#endregion
		#region Methods

		#region Constructors

		/// <summary>
		/// DimensionCount runs after the field initializers, so the first value is 0.75. The
		/// tooltip shows with no delay and stays for 10000 ms.
		/// </summary>
		public StackedBarGraph()
		{
			toolTip = new ToolTip();
			limitPen = Pens.White;

			DimensionCount = 1;
			MinimumSize = new Size(150, 9);

			toolTip.ReshowDelay = 0;
			toolTip.AutoPopDelay = 10000;
			toolTip.InitialDelay = 0;

			toolTipUpdateLimiter = new FloodProtectedDelegate(500);
			toolTipUpdateLimiter.Invoked += UpdateTooltip;
		}

		#endregion
		#region Public

		/// <summary>
		/// Does not call Invalidate, so the new title appears at the next repaint.
		/// </summary>
		public void SetTitle(int index, string value)
		{
			titles[index] = value;
		}

		#endregion
		#region OnPaint

		protected override void OnPaint(PaintEventArgs e)
		{
			var prefixWidth = 0;
			
			if (icon != null) {
				// The icon is a square with sides equal to the control height, followed by a
				// 2-pixel gap.
				var width = this.Height;
				e.Graphics.FillRectangle(SystemBrushes.Control, 0, 0, width + 2, this.Height);
				e.Graphics.DrawImage(icon, 0, 0, width, width);
				prefixWidth += width + 2;
			}

			// Only these rows share the height, so hidden dimensions leave no empty row.
			var nonNegativeValues = new List<Pair<int, float>>();
			for (var i = 0; i < values.Count; i++) {
				if (values[i] >= 0f) {
					nonNegativeValues.Add(new Pair<int, float>(i, values[i]));
				}
			}

			if (nonNegativeValues.Count == 0) {
				e.Graphics.FillRectangle(SystemBrushes.Control, prefixWidth, 0, Width - prefixWidth, Height);
				return;
			}

			// The font size uses the total value count, not the visible count, with integer
			// division: a height of 9 and 3 values gives 3-pixel text.
			using (var font = new Font(this.Font.FontFamily, this.Height / values.Count, GraphicsUnit.Pixel)) {
				var titleWidth = 0.0f;

				// Calculate maximum width of the labels
				foreach (var pair in nonNegativeValues) {
					var stringSize = e.Graphics.MeasureString(titles[pair.First], font);
					titleWidth = Math.Max(stringSize.Width, titleWidth);
				}

				// Clear the background behind the labels
				e.Graphics.FillRectangle(SystemBrushes.Control, prefixWidth, 0, (int)Math.Ceiling(titleWidth), Height);

				// Each title is centered horizontally in the column and vertically in its row
				// band, which starts at i * Height / n.
				for (var i = 0; i < nonNegativeValues.Count; i++) {
					var stringSize = e.Graphics.MeasureString(titles[nonNegativeValues[i].First], font);
					e.Graphics.DrawString(titles[nonNegativeValues[i].First], font, Brushes.Black, prefixWidth + (int)((titleWidth - stringSize.Width) / 2.0f), i * this.Height / nonNegativeValues.Count + (int)((this.Height / nonNegativeValues.Count - stringSize.Height) / 2.0f));
					titleWidth = Math.Max(stringSize.Width, titleWidth);
				}

				prefixWidth += (int)Math.Ceiling(titleWidth);
			}

			var barWidth = Width - prefixWidth;
			// Example: prefix 20, Width 170, barWidth 150, limit 1, max 1.5 gives ceil(100) + 20 =
			// 120.
			var limitPos = G2Math.Clamp(prefixWidth + (int)Math.Ceiling(limit / max *
				barWidth), 0, Width);
			// The marker is 2 pixels wide, narrower only when it falls within 2 pixels of the
			// right edge.
			var limitWidth = G2Math.Clamp(Width - limitPos, 0, 2);

			for (var i = 0; i < nonNegativeValues.Count; i++) {
				var minY = i * this.Height / nonNegativeValues.Count;
				var maxY = (i + 1) * this.Height / nonNegativeValues.Count;

				var ownColor = Mix(barColors[nonNegativeValues[i].First], Color.White, 0.5);
				var overcommittedColor = Mix(ownColor, Color.Red, 0.25);

				var value = G2Math.Clamp(nonNegativeValues[i].Second, 0, max);
				// Scaling over barWidth - limitWidth keeps room for the marker. Value 0.75 with
				// the numbers above gives 20 + ceil(0.5 * 148) = 94.
				var valuePos = prefixWidth + (int)Math.Ceiling(value / max * (barWidth - limitWidth));

				var height = maxY - minY;

				using (var brushes = new BrushSet(nonNegativeValues[i].First, height)) {

					// Filled up to the value or the limit, whichever is smaller. The gap up to the
					// limit and the area after both use the free brush.
					var bounds1 = new Rectangle(prefixWidth, minY, Math.Min(valuePos, limitPos) - prefixWidth, height);
					if (bounds1.Width > 0) {
						NxPaint.PaintGlassRect(e.Graphics, bounds1, false, ownColor);
					}
					if (valuePos < limitPos) {
						e.Graphics.FillRectangle(brushes.free, valuePos, minY, limitPos - valuePos, height);
					}
					if (limitWidth > 0) {
						e.Graphics.FillRectangle(brushes.limit, limitPos, minY, limitWidth, height);
					}
					if (valuePos > limitPos) {
						var bounds2 = new Rectangle(limitPos + limitWidth, minY, valuePos - limitPos, height);
						NxPaint.PaintGlassRect(e.Graphics, bounds2, false, overcommittedColor);
					}
					var x = Math.Max(limitPos, valuePos) + limitWidth;
					if (x < Width) {
						e.Graphics.FillRectangle(brushes.free, x, minY, Width - x, height);
					}

					// The raw value exceeded Max and was clamped, so an arrow at the right edge
					// marks the clipping.
					if (nonNegativeValues[i].Second > value) {
						var arrowSize = height;
						var points = new[] {
							new Point(Width - arrowSize, minY + 1),
							new Point(Width, (minY + maxY) / 2),
							new Point(Width - arrowSize, maxY - 1),
						};
						// Smoothing is restored so the rectangles of the following rows are drawn
						// without anti-aliasing.
						e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
						e.Graphics.FillPolygon(brushes.arrow, points);
						e.Graphics.SmoothingMode = SmoothingMode.Default;
					}
				}
			}
		}

		/// <summary>
		/// Left empty because OnPaint fills the client area itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		#endregion
		#region Dispose

		protected override void Dispose(bool disposing)
		{
			// Unhooks the handler before disposing the limiter. limitPen holds the shared
			// Pens.White, so it is only dropped, not disposed.
			if (disposing) {
				if (toolTipUpdateLimiter != null) {
					toolTipUpdateLimiter.Invoked -= UpdateTooltip;
				}
				DisposableUtil.DisposeAndNull(ref toolTipUpdateLimiter);
				DisposableUtil.DisposeAndNull(ref toolTip);
				limitPen = null;
			}
			base.Dispose(disposing);
		}

		#endregion
		#region Tooltips

		protected override void OnMouseLeave(EventArgs e)
		{
			// Needed to avoid lagging of Xceed grid.
			toolTip.RemoveAll();
			base.OnMouseLeave(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			// Restores the text that OnMouseLeave removed.
			UpdateTooltip();
			base.OnMouseEnter(e);
		}

		private void UpdateTooltip()
		{
			toolTip.SetToolTip(this, toolTipText);
		}

		#endregion

		/// <summary>
		/// Linear blend per channel: p 0 gives a, p 1 gives b. Blue mixed with White at 0.5 gives
		/// (127, 127, 255), because 127.5 is truncated by the byte cast.
		/// </summary>
		private static Color Mix(Color a, Color b, double p)
		{
			return Color.FromArgb(
				(byte)(a.A * (1.0 - p) + b.A * p),
				(byte)(a.R * (1.0 - p) + b.R * p),
				(byte)(a.G * (1.0 - p) + b.G * p),
				(byte)(a.B * (1.0 - p) + b.B * p)
			);
		}

		/// <summary>
		/// Per-row brushes, created and disposed once for each row in every paint. The gradients
		/// run vertically from y 0 to the row height.
		/// </summary>
		private sealed class BrushSet : IDisposable {
			public readonly Brush free;
			public readonly Brush limit;
			public readonly Brush arrow;

			private bool disposed = false;

			public BrushSet(int index, int height)
			{
				var freeColor = Mix(barColors[index], SystemColors.Control, 0.75);
				free = new LinearGradientBrush(
					new Point(0, 0), new Point(0, height),
					Mix(freeColor, Color.Black, 0.5),
					Mix(freeColor, Color.White, 0.1)
				);
				limit = new LinearGradientBrush(
					new Point(0, 0), new Point(0, height),
					Color.White, Mix(Color.White, Color.Black, 0.5)
				);

				arrow = new SolidBrush(Mix(Color.Red, Color.White, 0.1));
			}

			public void Dispose()
			{
				// The flag makes a repeated Dispose call do nothing.
				if (!disposed) {
					free.Dispose();
					limit.Dispose();
					arrow.Dispose();
					disposed = true;
				}
			}
		}

		#endregion
	}
}
