/*
 * Lays out and paints a scatter plot on any Graphics. The public DrawScatterPlot wraps each axis
 * in an AxisInfo and builds a DrawScatterPlotOperation. Its constructor does all measuring and
 * layout (text height, tick counts, graph rectangle, pixel scales) and groups samples by pixel
 * before Run paints anything. The operation owns the pens, brushes and string format it creates
 * and disposes them when the using block ends. The grouped point map is returned so callers can
 * hit-test with the same coordinates used for drawing. The first overload computes the regression
 * itself; the second takes it, or null to leave it out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	public sealed class ScatterPlotRenderer
	{
		private const float MAX_SIZE_CONCENTRATION = 12.5f;

		private const bool HORIZONTAL = true;
		private const bool VERTICAL = false;

		private const int MIN_TICK_COUNT = 2;
		private const int MAX_TICK_COUNT = 100;

		private enum BrushKey { Plot, AxisLabel, TickLabel, Caption, Equality, Regression }
		private enum PenKey { Regression, Equality, GraphBorder, GraphLine }

		public void DrawScatterPlot(Graphics graphics, int canvasWidth, int canvasHeight, int margin, Font font, float dotSize, string caption, string xAxisLabel, double xValueScale, List<long> xValues, long minXValue, long maxXValue, string yAxisLabel, double yValueScale, List<long> yValues, long minYValue, long maxYValue, out MultiMap<PointF, int> pointToValueIndexMap)
		{
			G2Math.LinearRegressionResult? linearRegressionResult = G2Math.ComputeLinearRegression(xValues, yValues);

			this.DrawScatterPlot(graphics, canvasWidth, canvasHeight, margin, font, dotSize, caption, xAxisLabel, xValueScale, xValues, minXValue, maxXValue, yAxisLabel, yValueScale, yValues, minYValue, maxYValue, linearRegressionResult, out pointToValueIndexMap);
		}

		public void DrawScatterPlot(Graphics graphics, int canvasWidth, int canvasHeight, int margin, Font font, float dotSize, string caption, string xAxisLabel, double xValueScale, List<long> xValues, long minXValue, long maxXValue, string yAxisLabel, double yValueScale, List<long> yValues, long minYValue, long maxYValue, G2Math.LinearRegressionResult? linearApproximation, out MultiMap<PointF, int> pointToValueIndexMap)
		{
			AxisInfo xAxis = new AxisInfo(xAxisLabel, xValueScale, xValues, minXValue, maxXValue);
			AxisInfo yAxis = new AxisInfo(yAxisLabel, yValueScale, yValues, minYValue, maxYValue);

			using (var operation = new DrawScatterPlotOperation(graphics, canvasWidth, canvasHeight, margin, font, dotSize, caption, xAxis, yAxis, linearApproximation))
			{
				operation.Run(out pointToValueIndexMap);
			}
		}

		private static int FindMaxTickCount(Graphics graphics, Font font, long min, long max, float minPos, float maxPos, bool horizontal)
		{
			float maxTextWidth;

			return FindMaxTickCount(graphics, font, min, max, minPos, maxPos, horizontal, out maxTextWidth);
		}

		/// <summary>
		/// Tries tick counts from 2 upward, capped at the value span plus one and never above 100.
		/// It returns the count just before two neighbouring labels first overlap along the axis,
		/// and never less than 2. Labels are measured at index*(range)/tickCount. maxTextWidth is
		/// always a label's width, even on the vertical axis, where it sets the room reserved left
		/// of the graph. It holds the widest label measured in the last count tried.
		/// </summary>
		private static int FindMaxTickCount(Graphics graphics, Font font, long min, long max, float minPos, float maxPos, bool horizontal, out float maxTextWidth)
		{
			maxTextWidth = 0.0f;

			int calculatedMaxTickCount = (int)G2Math.Clamp(max - min + 1, MIN_TICK_COUNT, MAX_TICK_COUNT);

			for (int tickCount = MIN_TICK_COUNT; tickCount <= calculatedMaxTickCount; tickCount++)
			{
				float prevTextTailPos = float.MinValue;

				maxTextWidth = float.MinValue;

				for (int tickIndex = 0; tickIndex < tickCount; tickIndex++)
				{
					string text = FormatTickLabel(GetPosInRange(min, max, tickIndex, tickCount));

					float pos = GetPosInRange(minPos, maxPos, tickIndex, tickCount);

					SizeF size = graphics.SafeMeasureString(text, font);

					float textWidth = horizontal ? size.Width : size.Height;

					maxTextWidth = Math.Max(maxTextWidth, size.Width);

					float textHeadPos = pos - textWidth / 2.0f;
					float textTailPos = pos + textWidth / 2.0f;

					// The current label starts before the previous one ends, so this count is too
					// dense.
					if (prevTextTailPos > textHeadPos)
					{
						// Text overlap!

						return Math.Max(tickCount - 1, MIN_TICK_COUNT);
					}

					prevTextTailPos = textTailPos;
				}
			}

			return calculatedMaxTickCount;
		}

		/// <summary>
		/// Linear interpolation in float, so long values lose precision above 2^24. Example: min 0,
		/// max 100, index 1, count 4 gives 25.
		/// </summary>
		private static float GetPosInRange(float min, float max, float index, float count)
		{
			return min + index * (max - min) / count;
		}

		/// <summary>
		/// Rounds to a whole number with culture-specific digit grouping, e.g. 12345.6 becomes
		/// "12,346" under en-US.
		/// </summary>
		private static string FormatTickLabel(double value)
		{
			return value.ToString("N0");
		}

		/// <summary>
		/// Holds everything for a single draw. Every layout field is computed once in the
		/// constructor, and Run is the only drawing entry point.
		/// </summary>
		private sealed class DrawScatterPlotOperation : DisposableUtil.ManagedStrictDisposable
		{
			private DisposableAssetManager disposableAssets = new DisposableAssetManager();

			private readonly DisposableAssetMap<PenKey, Pen> pens;
			private readonly DisposableAssetMap<BrushKey, Brush> brushes;

			private readonly Graphics graphics;

			private readonly int canvasWidth;
			private readonly int canvasHeight;

			private readonly Font font;

			private readonly float dotSize;

			private readonly string caption;

			private readonly AxisInfo xAxis;
			private readonly AxisInfo yAxis;

			private readonly G2Math.LinearRegressionResult? linearApproximation;

			private readonly StringFormat verticalTextFormat;

			private readonly int valueCount;

			private readonly int yTickCount;
			private readonly int xTickCount;

			private readonly RectangleF graphArea;

			private readonly float maxYTickLabelWidth;
			private readonly SizeF verticalAxisLabelSize;

			private readonly float xScale;
			private readonly float yScale;

			private readonly float textHeight;

			private readonly MultiMap<PointF, int> points;

			public DrawScatterPlotOperation(Graphics graphics, int canvasWidth, int canvasHeight, int margin, Font font, float dotSize, string caption, AxisInfo xAxis, AxisInfo yAxis, G2Math.LinearRegressionResult? linearApproximation)
			{
				this.graphics = graphics;
				this.caption = caption;

				this.canvasWidth = canvasWidth;
				this.canvasHeight = canvasHeight;
				this.font = font;
				this.dotSize = dotSize;
				this.xAxis = xAxis;
				this.yAxis = yAxis;
				this.linearApproximation = linearApproximation;

				this.valueCount = xAxis.Values.Count();

				G2Debug.Assert(this.valueCount == yAxis.Values.Count(), "G2Debug.Assert(valueCount == yAxis.Values.Count());");

				this.disposableAssets.GetOrAddNewMap(out this.brushes);
				this.disposableAssets.GetOrAddNewMap(out this.pens);

				// Cloned so that adding the vertical flag does not change the shared
				// GenericDefault instance, and registered so it is disposed with the other assets.
				this.disposableAssets.Set(ref this.verticalTextFormat, (StringFormat)StringFormat.GenericDefault.Clone());
				this.verticalTextFormat.FormatFlags |= StringFormatFlags.DirectionVertical;

				this.brushes.Set(BrushKey.Plot, new SolidBrush(Color.DarkRed));
				this.brushes.SetShared(BrushKey.AxisLabel, Brushes.Black);
				this.brushes.SetShared(BrushKey.TickLabel, Brushes.Black);
				this.brushes.SetShared(BrushKey.Caption, Brushes.Black);

				var regressionColor = Color.FromArgb(128, 0, 0, 200);

				this.pens.Set(PenKey.Regression, new Pen(regressionColor, 2));
				this.brushes.Set(BrushKey.Regression, new SolidBrush(regressionColor));

				var equalityColor = Color.FromArgb(128, 0, 200, 0);

				this.pens.Set(PenKey.Equality, new Pen(equalityColor, 2));
				this.brushes.Set(BrushKey.Equality, new SolidBrush(equalityColor));

				this.pens.Set(PenKey.GraphBorder, new Pen(Color.Black, 2.0f));
				this.pens.Set(PenKey.GraphLine, new Pen(Color.LightGray));

				// A sample number is measured only to get one line of text height, used for the
				// caption row and for layout.
				this.textHeight = graphics.SafeMeasureString("100", font).Height;

				this.verticalAxisLabelSize = graphics.SafeMeasureString(yAxis.AxisLabel, font, PointF.Empty, this.verticalTextFormat);

				float chartHeightReserved = this.textHeight;

				// Top leaves one text row above the graph for the caption and legends. Bottom
				// leaves two margins plus one row for the x tick labels and the x axis label drawn
				// under them.
				float top = margin + this.textHeight;
				float bottom = canvasHeight - margin * 2 - chartHeightReserved;

				float graphHeight = bottom - top;

				// Pixels per value unit over the scaled range. Example: graph height 200, min 30,
				// scaled max 220 gives range 190 and about 1.05 px per unit. A zero range gives 0,
				// so every sample lands on the bottom edge.
				this.yScale = (yAxis.ValueRange > 0) ? graphHeight / yAxis.ValueRange : 0;

				// This must run before the left edge is fixed, because the widest y tick label
				// decides how far the graph is pushed right.
				this.yTickCount = FindMaxTickCount(graphics, font, yAxis.MinValue, yAxis.ScaledMaxValue, top, bottom, VERTICAL, out this.maxYTickLabelWidth);

				float left = margin + this.verticalAxisLabelSize.Width + this.maxYTickLabelWidth;
				float right = canvasWidth - margin;

				float graphWidth = right - left;

				this.xScale = (xAxis.ValueRange > 0) ? graphWidth / xAxis.ValueRange : 0;

				this.xTickCount = FindMaxTickCount(graphics, font, xAxis.MinValue, xAxis.ScaledMaxValue, left, right, HORIZONTAL);

				this.graphArea = new RectangleF(left, top, graphWidth, graphHeight);

				// Runs last because it needs graphArea and both scales.
				this.points = GroupPoints();
			}

			public void Run(out MultiMap<PointF, int> pointToValueIndexMap)
			{
				pointToValueIndexMap = this.points;

				this.DrawScatterPlot();
			}

			protected override void DisposeManagedResources()
			{
				DisposableUtil.DisposeAndNull(ref this.disposableAssets);
			}

			private void DrawScatterPlot()
			{
				this.graphics.SmoothingMode = SmoothingMode.HighQuality;

				// Covers the whole canvas so a fresh bitmap does not keep its initial contents
				// behind the plot.
				this.graphics.FillRectangle(Brushes.White, 0, 0, this.canvasWidth, this.canvasHeight);

				this.DrawTicks(this.xAxis, this.xAxis.ScaledMaxValue, this.xTickCount, this.xAxis.ValueRange, this.graphArea.Left, this.graphArea.Right, HORIZONTAL);
				this.DrawTicks(this.yAxis, this.yAxis.ScaledMaxValue, this.yTickCount, this.yAxis.ValueRange, this.graphArea.Bottom, this.graphArea.Top, VERTICAL);

				// The clip is saved and restored so the border, caption, legends and axis labels
				// outside the graph area still draw, while dots and lines are trimmed to it.
				var prevClipArea = this.graphics.Clip;

				try
				{
					this.graphics.IntersectClip(new RectangleF(this.graphArea.Left, this.graphArea.Top, this.graphArea.Width, this.graphArea.Height));

					this.DrawSamples();
					// With alpha 0 and beta 1 this draws y = x, the equality reference line.
					this.DrawLinearFunction(0.0, 1.0, PenKey.Equality);
					if (this.linearApproximation != null)
					{
						this.DrawLinearFunction(this.linearApproximation.Value.alpha, this.linearApproximation.Value.beta, PenKey.Regression);
					}
				}
				finally
				{
					this.graphics.Clip = prevClipArea;
				}

				this.graphics.DrawRectangle(
					this.pens[PenKey.GraphBorder],
					this.graphArea.Left,
					this.graphArea.Top,
					this.graphArea.Width,
					this.graphArea.Height);

				this.graphics.DrawString(this.caption, this.font, this.brushes[BrushKey.Caption], this.graphArea.Left, this.graphArea.Top - this.textHeight);

				// Legends are placed right to left from the graph's right edge, each moving x left
				// by its own width. The equality legend is therefore the rightmost.
				float legendRight = this.graphArea.Right;

				this.DrawLegend(ref legendRight, BrushKey.Equality, string.Format("{0} = {1}", this.xAxis.AxisLabel, this.yAxis.AxisLabel));

				if (this.linearApproximation != null)
				{
					var linearApproximationString = string.Format(
						"{0:F4} {1} + {2:F4} = {3}",
						this.linearApproximation.Value.beta,
						this.xAxis.AxisLabel,
						this.linearApproximation.Value.alpha,
						this.yAxis.AxisLabel);

					this.DrawLegend(ref legendRight, BrushKey.Regression, linearApproximationString);
				}

				this.DrawAxisLabels();
			}

			private void DrawLegend(ref float x, BrushKey brushKey, string label)
			{
				x -= this.graphics.SafeMeasureString(label, this.font).Width;
				this.graphics.DrawString(label, this.font, this.brushes[brushKey], x, this.graphArea.Top - this.textHeight);
			}

			/// <summary>
			/// Tick values are spread over tickCount - 1 intervals so the first and last ticks hit
			/// min and scaled max. Example: min 10, scaled max 100, 4 ticks gives 10, 40, 70, 100.
			/// Each is rounded and placed by its rounded value, so grid lines line up with dot
			/// positions. For the vertical axis the caller passes bottom as minPos and top as
			/// maxPos, so values grow upward.
			/// </summary>
			private void DrawTicks(AxisInfo axis, long scaledMaxValue, int tickCount, long valueRange, float minPos, float maxPos, bool horizontal)
			{
				for (int tickIndex = 0; tickIndex < tickCount; tickIndex++)
				{
					long tickValue = (long)Math.Round(GetPosInRange(axis.MinValue, scaledMaxValue, tickIndex, tickCount - 1));

					string tickValueString = FormatTickLabel(tickValue);

					float pos;

					if (valueRange > 0)
					{
						pos = GetPosInRange(minPos, maxPos, tickValue - axis.MinValue, valueRange);
					}
					else
					{
						pos = GetPosInRange(minPos, maxPos, tickIndex, tickCount - 1);
					}

					SizeF tickValueSize = this.graphics.SafeMeasureString(tickValueString, this.font);

					if (horizontal)
					{
						this.graphics.DrawString(
							tickValueString,
							this.font,
							this.brushes[BrushKey.TickLabel],
							pos - tickValueSize.Width / 2.0f,
							this.graphArea.Bottom);

						this.graphics.DrawLine(this.pens[PenKey.GraphLine], pos, this.graphArea.Top, pos, this.graphArea.Bottom);
					}
					else
					{
						this.graphics.DrawString(
							tickValueString,
							this.font,
							this.brushes[BrushKey.TickLabel],
							this.graphArea.Left - tickValueSize.Width,
							pos - tickValueSize.Height / 2.0f);

						this.graphics.DrawLine(this.pens[PenKey.GraphLine], this.graphArea.Left, pos, this.graphArea.Right, pos);
					}
				}
			}

			/// <summary>
			/// Dot diameter grows with the share of samples in a pixel group: c = count/total*8,
			/// clamped to 1, and diameter = dotSize*(1.5c + 0.5). Example with 100 samples and
			/// dotSize 5: a single sample gives c = 0.08 and 3.1 px, and 13 or more give 10 px.
			/// </summary>
			private void DrawSamples()
			{
				int maxSamples = this.valueCount;

				foreach (var item in this.points.Groups)
				{
					float sizeConcentration = G2Math.Clamp(item.Value.Count / (float)maxSamples * 8.0f, 0, 1.0f);
					float directDotSize = this.dotSize * (1.5f * sizeConcentration + 0.5f);

					var point = item.Key;

					this.graphics.FillEllipse(
						this.brushes[BrushKey.Plot],
						point.X - directDotSize / 2.0f,
						point.Y - directDotSize / 2.0f,
						directDotSize,
						directDotSize);
				}
			}

			/// <summary>
			/// Evaluates y = beta*x + alpha at both ends of the x range and maps the results with
			/// the same formula as GroupPoints. The line may run past the graph, and the clip set
			/// by the caller trims it. An OverflowException while drawing only leaves this line
			/// out.
			/// </summary>
			private void DrawLinearFunction(double alpha, double beta, PenKey penKey)
			{
				double yMin = beta * this.xAxis.MinValue + alpha;
				double yMax = beta * this.xAxis.ScaledMaxValue + alpha;

				float yPosMin = (float)((yMin - this.yAxis.MinValue) * -this.yScale + this.graphArea.Bottom);
				float yPosMax = (float)((yMax - this.yAxis.MinValue) * -this.yScale + this.graphArea.Bottom);

				try
				{
					this.graphics.DrawLine(this.pens[penKey], this.graphArea.Left, yPosMin, this.graphArea.Right, yPosMax);
				}
				catch (OverflowException)
				{
				}
			}

			/// <summary>
			/// The vertical y label sits left of the widest y tick label and is centred on the
			/// graph's height. The x label is centred horizontally, one label height below the
			/// bottom edge, under the tick labels.
			/// </summary>
			private void DrawAxisLabels()
			{
				this.graphics.DrawString(
					this.yAxis.AxisLabel,
					this.font,
					this.brushes[BrushKey.AxisLabel],
					this.graphArea.Left - this.maxYTickLabelWidth - this.verticalAxisLabelSize.Width,
					this.graphArea.Top + (this.graphArea.Height - this.verticalAxisLabelSize.Height) / 2.0f,
					this.verticalTextFormat);

				SizeF xAxisLabelSize = this.graphics.SafeMeasureString(this.xAxis.AxisLabel, this.font);

				this.graphics.DrawString(
					this.xAxis.AxisLabel,
					this.font,
					this.brushes[BrushKey.AxisLabel],
					this.graphArea.Left + (this.graphArea.Width - xAxisLabelSize.Width) / 2.0f,
					this.graphArea.Bottom + xAxisLabelSize.Height);
			}

			/// <summary>
			/// Converts each sample to pixels with y inverted, so larger values sit higher. Samples
			/// outside the graph area are skipped. Example: min 0, max 100, scale 0.5 gives a
			/// scaled max of 50, so a value of 80 falls above Top and is dropped. Samples with
			/// identical float coordinates share one key.
			/// </summary>
			private MultiMap<PointF, int> GroupPoints()
			{
				var map = new MultiMap<PointF, int>();

				for (int index = 0; index < this.valueCount; index++)
				{
					float posX = (this.xAxis.Values[index] - this.xAxis.MinValue) * this.xScale + this.graphArea.Left;
					float posY = (this.yAxis.Values[index] - this.yAxis.MinValue) * -this.yScale + this.graphArea.Bottom;

					if (posX < this.graphArea.Left ||
						posX > this.graphArea.Right ||
						posY < this.graphArea.Top ||
						posY > this.graphArea.Bottom)
					{
						continue;
					}

					map.Add(new PointF(posX, posY), index);
				}

				return map;
			}
		}

		/// <summary>
		/// Keeps a reference to the caller's list rather than a copy.
		/// </summary>
		private struct AxisInfo
		{
			private readonly string axisLabel;
			private readonly double valueScale;
			private readonly List<long> values;
			private readonly long minValue;
			private readonly long maxValue;

			public AxisInfo(string axisLabel, double valueScale, List<long> values, long minValue, long maxValue)
			{
				this.axisLabel = axisLabel;
				this.valueScale = valueScale;
				this.values = values;
				this.minValue = minValue;
				this.maxValue = maxValue;
			}

			public string AxisLabel
			{
				get
				{
					return this.axisLabel;
				}
			}

			public long ScaledMaxValue
			{
				get
				{
					// Stretches or shrinks the span above min by valueScale and rounds up.
					// Example: min 10, max 100, scale 1.5 gives 90*1.5 + 10 = 145, so ValueRange
					// is 135.
					return (long)Math.Ceiling((this.maxValue - this.minValue) * this.valueScale + this.minValue);
				}
			}

			public long MinValue
			{
				get
				{
					return this.minValue;
				}
			}

			public List<long> Values
			{
				get
				{
					return this.values;
				}
			}

			public long ValueRange
			{
				get
				{
					return this.ScaledMaxValue - this.minValue;
				}
			}
		}
	}
}
