/*
 * A WinForms control that stores paired long samples, caches their bounds and a linear regression,
 * and hands every drawing job to a ScatterPlotRenderer, both for on-screen painting and for
 * off-screen bitmaps. Each property setter stores its value and calls Invalidate, so the next
 * paint picks it up. OnPaint keeps the renderer's pixel-to-sample-index map, and OnMouseMove
 * searches that map for the nearest dot and asks QueryToolTip subscribers for its text. Bitmap
 * rendering discards its own map, so hover lookups keep matching screen coordinates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	public sealed class ScatterPlot : Control
	{
		private const int MARGIN = 16;
		private const float DEFAULT_DOT_SIZE = 5f;

		private double horizontalScale = 1.0;
		private double verticalScale = 1.0;

		private readonly List<long> xValues = new List<long>();
		private readonly List<long> yValues = new List<long>();

		private float dotSize = DEFAULT_DOT_SIZE;

		private bool showLinearRegression = true;

		private long minX;
		private long minY;
		private long maxX;
		private long maxY;

		private string caption;

		private string horizontalAxisLabel;
		private string verticalAxisLabel;

		private G2Math.LinearRegressionResult? linearRegressionResult;

		private readonly ScatterPlotRenderer renderer = new ScatterPlotRenderer();

		/// <summary>
		/// Filled only by OnPaint, so it stays null until the first paint and hovering then shows
		/// "No data.". Keys are pixel positions, and several sample indices share one key when they
		/// land on the same pixel.
		/// </summary>
		private MultiMap<PointF, int> pointToValueIndexMap;

		private ToolTip toolTip;
		/// <summary>
		/// Compared with the new text so that SetToolTip is called only when the text changes, not
		/// on every mouse move.
		/// </summary>
		private string prevToolTip;

		public ScatterPlot()
		{
			toolTip = new ToolTip();

			this.DoubleBuffered = true;
			this.ResizeRedraw = true;

			// Placeholder samples let the control draw something before SetValues is called. The
			// repeated pair (40, 90) falls on one pixel and is drawn as one larger dot.
			this.SetValues(new long[] { 10, 20, 30, 40, 40, 100 }, new long[] { 30, 50, 70, 90, 90, 220 });
		}

		public event QueryToolTipHandler QueryToolTip;

		public bool ShowLinearRegression
		{
			get
			{
				return this.showLinearRegression;
			}
			set
			{
				this.showLinearRegression = value;
				this.Invalidate();
			}
		}

		public double HorizontalScale
		{
			get
			{
				return this.horizontalScale;
			}
			set
			{
				this.horizontalScale = value;
				this.Invalidate();
			}
		}

		public double VerticalScale
		{
			get
			{
				return this.verticalScale;
			}
			set
			{
				this.verticalScale = value;
				this.Invalidate();
			}
		}

		public float DotSize
		{
			get
			{
				return this.dotSize;
			}
			set
			{
				this.dotSize = value;
				this.Invalidate();
			}
		}

		public string Caption
		{
			get
			{
				return caption;
			}
			set
			{
				caption = value;
				this.Invalidate();
			}
		}

		public string HorizontalAxisLabel
		{
			get
			{
				return horizontalAxisLabel;
			}
			set
			{
				horizontalAxisLabel = value;
				this.Invalidate();
			}
		}

		public string VerticalAxisLabel
		{
			get
			{
				return verticalAxisLabel;
			}
			set
			{
				verticalAxisLabel = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Gives the regression equation only when a result exists and the regression is shown.
		/// Otherwise it gives the axis labels with the sample count.
		/// </summary>
		public string ValueDescription
		{
			get
			{
				if (!this.linearRegressionResult.HasValue || !this.showLinearRegression)
				{
					return string.Format("{0} vs. {1} (N = {2})", this.horizontalAxisLabel, this.verticalAxisLabel, this.xValues.Count);
				}
				else
				{
					return string.Format("{0:F4} x {1} + {2:F4} = {3} (R^2 = {4:F4}, N = {5})", this.linearRegressionResult.Value.beta, this.horizontalAxisLabel, this.linearRegressionResult.Value.alpha, this.verticalAxisLabel, this.linearRegressionResult.Value.rSquared, this.linearRegressionResult.Value.n);
				}
			}
		}

		/// <summary>
		/// Enumerable.Min and Max throw on an empty sequence, so at least one pair is required.
		/// Each argument is enumerated several times and must give the same items every time. A
		/// length mismatch is only asserted. The regression is computed once here and cached for
		/// painting and ValueDescription.
		/// </summary>
		public void SetValues(IEnumerable<long> newXValues, IEnumerable<long> newYValues)
		{
			G2Debug.Assert(newXValues.Count() == newYValues.Count(), "G2Debug.Assert(newXValues.Count() == newYValues.Count());");

			this.minX = newXValues.Min();
			this.maxX = newXValues.Max();
			this.minY = newYValues.Min();
			this.maxY = newYValues.Max();

			this.xValues.Clear();
			this.xValues.AddRange(newXValues);

			this.yValues.Clear();
			this.yValues.AddRange(newYValues);

			this.linearRegressionResult = G2Math.ComputeLinearRegression(this.xValues, this.yValues);

			this.Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposableUtil.DisposeAndNull(ref this.toolTip);
			}

			base.Dispose(disposing);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Without a subscriber there is no way to label a dot, so the current tooltip is left
			// unchanged.
			if (this.QueryToolTip == null)
			{
				return;
			}

			IEnumerable<int> indices = null;

			if (pointToValueIndexMap != null)
			{
				// Acts as a 5-pixel pick radius. A group wins only if it is strictly closer than
				// the radius and than every earlier group, so the nearest dot within 5 px is
				// chosen and a tie keeps the first one found.
				float minDistance = 5.0f;

				foreach (var item in pointToValueIndexMap.Groups)
				{
					float distance = (float)Math.Sqrt(
						G2Math.Sqr(item.Key.X - e.Location.X) +
						G2Math.Sqr(item.Key.Y - e.Location.Y));

					if (minDistance > distance)
					{
						minDistance = distance;
						indices = item.Value;
					}
				}
			}

			string toolTipText;

			if (indices != null)
			{
				var args = new QueryToolTipEventArgs(indices);

				this.QueryToolTip(this, args);

				toolTipText = args.Label;
			}
			else
			{
				toolTipText = "No data.";
			}

			if (this.prevToolTip != toolTipText)
			{
				this.toolTip.SetToolTip(this, toolTipText);
				this.prevToolTip = toolTipText;
			}

			base.OnMouseMove(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Passing null when the regression is hidden drops its line and legend, but the
			// equality line is still drawn.
			this.renderer.DrawScatterPlot(
				e.Graphics,
				Width,
				Height,
				MARGIN,
				Font,
				this.dotSize,
				this.caption,
				this.horizontalAxisLabel,
				this.horizontalScale,
				this.xValues,
				this.minX,
				this.maxX,
				this.verticalAxisLabel,
				this.verticalScale,
				this.yValues,
				this.minY,
				this.maxY,
				this.showLinearRegression ? this.linearRegressionResult : null,
				out pointToValueIndexMap);
		}

		/// <summary>
		/// The output size does not depend on the control's size, because the renderer lays out the
		/// plot for the bitmap's own dimensions.
		/// </summary>
		public void SaveToFile(string path, int width, int height)
		{
			using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
			{
				this.DrawToBitmap(bitmap);
				bitmap.Save(path, ImageFormat.Png);
			}
		}

		public bool CopyToClipboard(int width, int height)
		{
			using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
			{
				this.DrawToBitmap(bitmap);
				return ClipboardUtil.SafeSetDataObject(this, bitmap, copy: true);
			}
		}

		/// <summary>
		/// Uses a local point map so pointToValueIndexMap keeps the screen coordinates that
		/// OnMouseMove relies on.
		/// </summary>
		private void DrawToBitmap(Bitmap bitmap)
		{
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				MultiMap<PointF, int> bitmapPointMap;

				this.renderer.DrawScatterPlot(
					graphics,
					bitmap.Width,
					bitmap.Height,
					MARGIN,
					Font,
					this.dotSize,
					this.caption,
					this.horizontalAxisLabel,
					this.horizontalScale,
					this.xValues,
					this.minX,
					this.maxX,
					this.verticalAxisLabel,
					this.verticalScale,
					this.yValues,
					this.minY,
					this.maxY,
					this.showLinearRegression ? this.linearRegressionResult : null,
					out bitmapPointMap);
			}
		}
	}
}
