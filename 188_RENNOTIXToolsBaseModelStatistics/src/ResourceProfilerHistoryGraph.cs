/*
 * Draws a per-build memory history chart for one scene resource. The constructor loads the build
 * labels, a color and a budget amount for every platform and pool, and a data table per platform
 * from the cache. It then takes one shared maximum for vertical scaling and measures text to fix
 * the column width and margins. LoadImage paints grid lines, build labels, the legend, usage
 * curves and budget lines onto a new bitmap, and can limit the drawing to one platform.
 * GetBuildLabelRegions and GetLegendRegions rerun the same layout code on a 1x1 bitmap, so the
 * rectangles they return match the rendered image.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    /// <summary>
    /// History graph of resource profiler build history
    /// </summary>
    public class ResourceProfilerHistoryGraph
    {
        /// <summary>
        /// Plot height in pixels, with y = 200 meaning zero and y = 0 meaning maxValue; the rotated
        /// build labels and the legend sit below it.
        /// </summary>
        private const int GRAPH_AREA_HEIGHT = 200;
        private const float BUDGET_WIDTH = 1.0f;
        private const float MAX_BAR_WIDTH = 5.0f;

        private readonly IEnumerable<string> buildLabels;

        /// <summary>
        /// Colors are handed out in order across the pools of all platforms, since colorIndex is
        /// not reset per platform.
        /// </summary>
        private readonly static Color[] colorTable = new Color[]
        {
            Color.Green,
            Color.DarkOrange,
            Color.Red,
            Color.Blue, 
            Color.DeepPink,
        };

        private readonly Dictionary<TargetPlatformID, Dictionary<PoolID, Color>> colors = new Dictionary<TargetPlatformID, Dictionary<PoolID, Color>>();
        private readonly Dictionary<TargetPlatformID, Dictionary<PoolID, double>> budgetValues = new Dictionary<TargetPlatformID, Dictionary<PoolID, double>>();
        private readonly Dictionary<TargetPlatformID, DataTable> tables = new Dictionary<TargetPlatformID, DataTable>();

        /// <summary>
        /// barWidth is the height of the measured sample label, because each label is drawn rotated
        /// so one column is one text line wide; bottomMargin is that label's width, which leaves
        /// room for it below the plot.
        /// </summary>
        private readonly float barWidth;
        private readonly float leftMargin;
        private readonly float bottomMargin;
        /// <summary>
        /// Largest value among every budget amount and every Sum value on all platforms; every y
        /// coordinate is divided by it.
        /// </summary>
        private readonly double maxValue;

        public ResourceProfilerHistoryGraph(BuildDataCache cache, ResourceID sceneResourceID)
        {
            buildLabels = cache.GetBuildLabels();

            Budget budget = cache.GetBudget(sceneResourceID);
            int colorIndex = 0;

            foreach (var platform in TargetPlatformFactory.Instance.All)
            {
                colors[platform.ID] = new Dictionary<PoolID, Color>();
                budgetValues[platform.ID] = new Dictionary<PoolID, double>();

                foreach (var pool in platform.Pools)
                {
                    colors[platform.ID][pool] = colorTable[colorIndex++];
                    // Budget amounts are stored in bytes, the same unit as the Sum column and
                    // maxValue.
                    budgetValues[platform.ID][pool] = budget.GetAmount(platform.ID, pool, null).Bytes;
                }

                // Each table is read later through its xKey (pool name), BuildLabel and Sum
                // columns.
                tables[platform.ID] = cache.GetGraphData(platform.ID, sceneResourceID);
            }

            maxValue = GetMaxValue(budgetValues, tables);

            // create dummy objects for measuring label
            using (Bitmap bmp = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // The 1x1 bitmap exists only to get a Graphics for measuring text, so the
                    // sizes are known before any image is made.
                    SizeF barSize =  g.MeasureString("9999.99.99.99999", SystemFonts.DefaultFont);
                    barWidth = barSize.Height;
                    bottomMargin = barSize.Width;
                    // This width is used for both the y-axis label area and the legend column,
                    // whose rectangles span from x = 0 to leftMargin.
                    leftMargin = g.MeasureString("PS3 (System)", SystemFonts.DefaultFont).Width;
                }
            }
        }

        #region Public functions
        public Image LoadImage(TargetPlatformID? targetPlatformIDFilter)
        {
            // One column per build label after the left margin; for example, leftMargin 80, 10
            // labels and barWidth 13 give a width of 210.
            Bitmap bmp = new Bitmap(
                (int)Math.Ceiling(leftMargin + buildLabels.Count() * barWidth),
                (int)Math.Ceiling(GRAPH_AREA_HEIGHT + bottomMargin)
            );

            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.Clear(SystemColors.Window);

                // A throwaway dictionary is passed because only the drawing is needed here; the
                // layout is identical to GetBuildLabelRegions.
                DrawVerticalAxes(bmp, g, new Dictionary<string, RectangleF>());
                DrawHorizontalAxes(bmp, g);
                DrawLegend(g, new Dictionary<KeyValuePair<TargetPlatformID, PoolID>, RectangleF>());

                // All curves are drawn first and budget lines in a second pass, so every
                // platform's budget lines end up on top of every curve.
                foreach (var platform in TargetPlatformFactory.Instance.All)
                {
                    // A null filter draws every platform; otherwise only the platform whose ID
                    // equals the filter is drawn.
                    if (targetPlatformIDFilter == null || platform.ID == targetPlatformIDFilter)
                        DrawGraph(bmp, g, platform);
                }

                foreach (var platform in TargetPlatformFactory.Instance.All)
                {
                    if (targetPlatformIDFilter == null || platform.ID == targetPlatformIDFilter)
                        DrawBudgetLines(bmp, g, platform);
                }
            }

            return bmp;
        }

        /// <summary>
        /// Maps each build label to its column, from the top of the plot through the bottom margin;
        /// a duplicate label makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, RectangleF> GetBuildLabelRegions()
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                var buildLabelRegions = new Dictionary<string, RectangleF>();
                DrawVerticalAxes(bmp, g, buildLabelRegions);
                return buildLabelRegions;
            }
        }


        /// <summary>
        /// Maps each platform and pool pair to its legend entry rectangle in the left column below
        /// the plot.
        /// </summary>
        public Dictionary<KeyValuePair<TargetPlatformID, PoolID>, RectangleF> GetLegendRegions()
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                var legendRegions = new Dictionary<KeyValuePair<TargetPlatformID, PoolID>, RectangleF>();
                DrawLegend(g, legendRegions);
                return legendRegions;
            }
        }
        #endregion

        private static double GetMaxValue(Dictionary<TargetPlatformID, Dictionary<PoolID, double>> budgetValues, Dictionary<TargetPlatformID, DataTable> tables)
        {
            // compute maximum value for scaling and drawing
            double maxValue = 0;
            foreach (var platform in TargetPlatformFactory.Instance.All)
            {
                foreach (var pool in platform.Pools)
                {
                    double value = budgetValues[platform.ID][pool];
                    if (maxValue < value)
                        maxValue = value;
                }

                foreach (DataRow row in tables[platform.ID].Rows)
                {
                    // The unboxing cast requires the Sum column to hold decimal values; any other
                    // type throws InvalidCastException.
                    double value = (double)(decimal)row["Sum"];
                    if (maxValue < value)
                        maxValue = value;
                }
            }

            return maxValue;
        }

        private void DrawBudgetLines(Bitmap bmp, Graphics g, TargetPlatform targetPlatform)
        {
            // draw budget lines
            foreach (var poolID in targetPlatform.Pools)
            {
                // For example, a budget of 256 MiB with maxValue 512 MiB gives 200 - 100 = 100;
                // the int cast drops fractional pixels.
                int barY = GRAPH_AREA_HEIGHT - (int)(budgetValues[targetPlatform.ID][poolID] / maxValue * GRAPH_AREA_HEIGHT);
                using (Pen dotPen = new Pen(colors[targetPlatform.ID][poolID], BUDGET_WIDTH))
                {
                    g.DrawLine(dotPen, leftMargin, barY, bmp.Width, barY);
                }
            }
        }

        private void DrawGraph(Bitmap bmp, Graphics g, TargetPlatform targetPlatform)
        {
            // Maps build label to pool to the largest Sum found; rows whose xKey matches no pool
            // name of this platform are skipped.
            Dictionary<string, Dictionary<PoolID, double>> totalUsages = new Dictionary<string, Dictionary<PoolID, double>>();

            foreach (DataRow r in tables[targetPlatform.ID].Rows)
            {
                PoolID? poolIDOrNull = null;
                foreach (var n in targetPlatform.Pools)
                {
                    if (n.Name == (string)r["xKey"])
                    {
                        poolIDOrNull = n;
                        break;
                    }
                }

                if (poolIDOrNull.HasValue)
                {
                    var poolID = poolIDOrNull.Value;
                    string buildLabel = (string)r["BuildLabel"];
                    double totalUsage = (double)(decimal)r["Sum"];

                    // When several rows share a build label and pool, only the largest Sum is
                    // kept.
                    if (totalUsages.GetValueOrAddNew(buildLabel).GetValueOrAddNew(poolID) < totalUsage)
                        totalUsages[buildLabel][poolID] = totalUsage;
                }
            }

            foreach (PoolID poolID in targetPlatform.Pools)
            {
                // mb is the column index in buildLabels order; it advances for every label,
                // including labels with no data, so points stay aligned with the vertical grid
                // lines.
                int mb = 0;
                double poolUsage;
                // lastMb is the column of the previous plotted point, and -1 means there is none
                // yet; lastX holds that point's y coordinate.
                int lastMb = -1;
                float lastX = -1;
                foreach (string buildLabel in buildLabels)
                {
                    double budgetValue = budgetValues[targetPlatform.ID][poolID];
                    if (totalUsages.GetValueOrNew(buildLabel).TryGetValue(poolID, out poolUsage))
                    {
                        float barX = leftMargin + mb*barWidth;
                        // For example, usage of 384 MiB with maxValue 512 MiB gives 200 - 150 =
                        // 50.
                        float barY = GRAPH_AREA_HEIGHT - (float)(totalUsages[buildLabel][poolID] * GRAPH_AREA_HEIGHT / maxValue);
                        // Pixel row of this pool's budget line; the clip regions below split the
                        // drawing at this row.
                        float belowBudgetY = GRAPH_AREA_HEIGHT - (float)(budgetValue / maxValue * GRAPH_AREA_HEIGHT);

                        float lastBarX;
                        float lastBarY;
                        // With no previous point, the segment starts and ends at the current
                        // point, so only the dot is visible.
                        if (lastMb != -1)
                        {
                            lastBarX = leftMargin + lastMb*barWidth;
                            lastBarY = lastX;
                        }
                        else
                        {
                            lastBarX = barX;
                            lastBarY = barY;
                        }

                        float currentBarX = barX;
                        float currentBarY = barY;

                        // This is true when the previous plotted column is not immediately before
                        // this one, for example lastMb 2 and mb 5; its negation is passed as
                        // hasData.
                        bool isAdjacentBar = (lastMb != mb - 1);

                        // The current clip is saved so it can be restored after the two clipped
                        // passes.
                        Region tmp = g.Clip;

                        // Represent data drawn above the budget line.
                        g.Clip = new Region(new RectangleF(0, 0, bmp.Width, belowBudgetY));
                        DrawGraphLine(g, targetPlatform, poolID, lastBarX, lastBarY, currentBarX, currentBarY, !isAdjacentBar, false);
                        DrawGraphDataPoint(g, targetPlatform, poolID, barX, barY, !isAdjacentBar, false);

                        // Represent data drawn below the budget line.
                        g.Clip = new Region(new RectangleF(0, belowBudgetY, bmp.Width, bmp.Height - belowBudgetY));
                        DrawGraphLine(g, targetPlatform, poolID, lastBarX, lastBarY, currentBarX, currentBarY, !isAdjacentBar, true);
                        DrawGraphDataPoint(g, targetPlatform, poolID, barX, barY, !isAdjacentBar, true);

                        // Revert back to the normal clip mode
                        g.Clip = tmp;

                        // These are stored after drawing so the next plotted column in this pool
                        // connects back to this point.
                        lastX = barY;
                        lastMb = mb;
                    }
                    mb++;
                }
            }
        }

        private void DrawGraphDataPoint(Graphics g, TargetPlatform targetPlatform, PoolID poolID, float x, float y, bool hasData, bool isWithinBudget)
        {
            using (Brush brush = CreateGraphBrush(targetPlatform.ID, poolID, hasData, isWithinBudget))
            using (Pen pen = CreateGraphPen(brush, targetPlatform.ID, poolID, hasData, isWithinBudget))
            {
                // Draws a 5-pixel circle centered on the data point.
                g.DrawEllipse(pen, x - 2.5f, y - 2.5f, 5, 5);
            }
        }

        private void DrawGraphLine(Graphics g, TargetPlatform targetPlatform, PoolID poolID, float startX, float startY, float endX, float endY, bool hasData, bool isWithinBudget)
        {
            using (Brush brush = CreateGraphBrush(targetPlatform.ID, poolID, hasData, isWithinBudget))
            using (Pen pen = CreateGraphPen(brush, targetPlatform.ID, poolID, hasData, isWithinBudget))
            {
                g.DrawLine(pen, startX, startY, endX, endY);
            }
        }

        private void DrawLegend(Graphics g, Dictionary<KeyValuePair<TargetPlatformID, PoolID>, RectangleF> regions)
        {
            // The legend starts 4 pixels below the plot, in the bottom-left area beside the
            // rotated labels.
            float currentHeight = GRAPH_AREA_HEIGHT + 4;
            float rightMargin = leftMargin;

            foreach (TargetPlatformID platformID in colors.Keys)
            {
                foreach (PoolID poolID in colors[platformID].Keys)
                {
                    string platformInfo = platformID.ToString();
                    // The pool name is added only when the platform has more than one pool.
                    if (colors[platformID].Keys.Count > 1)
                        platformInfo += " (" + poolID + ")";

                    float rectHeightArea = 5;  // Height of the rectangle area for the line.
                    float lineHeight = g.MeasureString(platformInfo, SystemFonts.DefaultFont).Height;

                    // The hit rectangle covers the text line plus the 5-pixel sample strip drawn
                    // under it.
                    regions.Add(
                        new KeyValuePair<TargetPlatformID, PoolID>(platformID, poolID),
                        new RectangleF(0, currentHeight, rightMargin, lineHeight + rectHeightArea)
                    );

                    g.DrawString(platformInfo, SystemFonts.DefaultFont, SystemBrushes.WindowText, 0, currentHeight);

                    currentHeight += lineHeight;

                    // Four quarter-width samples across leftMargin show the pen styles: quarters
                    // one and three are solid (isWithinBudget false), and quarters two and four
                    // are hatched.
                    using (Brush normalBrush = CreateGraphBrush(platformID, poolID, true, false))
                    using (Pen normalPen = CreateGraphPen(normalBrush, platformID, poolID, true, false))
                        g.DrawLine(normalPen, rightMargin*0/4.0f, currentHeight, rightMargin*1/4.0f, currentHeight);

                    using (Brush bothBudgetsBrush = CreateGraphBrush(platformID, poolID, true, true))
                    using (Pen bothBudgetsPen = CreateGraphPen(bothBudgetsBrush, platformID, poolID, true, true))
                        g.DrawLine(bothBudgetsPen, rightMargin*1/4.0f, currentHeight, rightMargin*2/4.0f, currentHeight);

                    using (Brush noDataBrush = CreateGraphBrush(platformID, poolID, false, false))
                    using (Pen noDataPen = CreateGraphPen(noDataBrush, platformID, poolID, false, false))
                        g.DrawLine(noDataPen, rightMargin*2/4.0f, currentHeight, rightMargin*3/4.0f, currentHeight);

                    using (Brush bothDataBrush = CreateGraphBrush(platformID, poolID, true, true))
                    using (Pen bothDataPen = CreateGraphPen(bothDataBrush, platformID, poolID, true, true))
                        g.DrawLine(bothDataPen, rightMargin*3/4.0f, currentHeight, rightMargin*4/4.0f, currentHeight);

                    currentHeight += rectHeightArea;
                }
            }
        }

        /// <summary>
        /// Grid lines run upward from the bottom, spaced one label height apart, until they reach
        /// the top.
        /// </summary>
        private void DrawHorizontalAxes(Bitmap bmp, Graphics g)
        {
            // axes
            float currentHeight = GRAPH_AREA_HEIGHT;
            while (currentHeight > 0)
            {
                // Megabyte value at this height. For example, with maxValue 536870912 (512 MiB)
                // and text height 13, the line at 187 gets 512 * 13 / 200 = 33.28, which is
                // truncated to 33.
                int bytesInMegaBytes = (int)(maxValue / (1<<20) * (GRAPH_AREA_HEIGHT - currentHeight) / GRAPH_AREA_HEIGHT);
                string label = bytesInMegaBytes.ToString();

                float textHeight = g.MeasureString(label, SystemFonts.DefaultFont).Height;
                g.DrawLine(Pens.LightGray, 0, currentHeight, bmp.Width, currentHeight);
                // The label is drawn just above its grid line at the left edge.
                g.DrawString(label, SystemFonts.DefaultFont, SystemBrushes.WindowText, 0, currentHeight - textHeight);
                currentHeight -= textHeight;
            }
        }

        private void DrawVerticalAxes(Bitmap bmp, Graphics g, Dictionary<string, RectangleF> regions)
        {
            int mb = 0; // Which build section are we on?

            foreach (string buildLabel in buildLabels)
            {
                float barX = leftMargin + mb*barWidth;
                // A full-height grid line marks the left edge of the column.
                g.DrawLine(Pens.LightGray, barX, bmp.Height, barX, 0);
                // This matrix maps (x, y) to (barX + barWidth - 1 - y, 200 + x). The text
                // therefore runs downward from the bottom of the plot, and its height extends
                // leftward to fill the column.
                g.Transform = new Matrix(0, 1, -1, 0, barX + barWidth - 1, GRAPH_AREA_HEIGHT);
                g.DrawString(buildLabel, SystemFonts.DefaultFont, SystemBrushes.WindowText, 0, 0);
                // The transform is reset to identity so that later drawing is not rotated.
                g.Transform = new Matrix();

                regions.Add(buildLabel, new RectangleF(barX, 0, barWidth, GRAPH_AREA_HEIGHT + bottomMargin));

                mb++;
            }
        }

        /// <summary>
        /// Within budget, the brush is a 50% hatch of the pool color over the window color;
        /// otherwise it is the solid pool color.
        /// </summary>
        private Brush CreateGraphBrush(TargetPlatformID targetPlatformID, PoolID poolID, bool hasData, bool isWithinBudget)
        {
            if (isWithinBudget)
                return new HatchBrush(HatchStyle.Percent50, colors[targetPlatformID][poolID], SystemColors.Window);
            else
                return new SolidBrush(colors[targetPlatformID][poolID]);
        }

        /// <summary>
        /// The pen is 4.5 pixels wide within budget and 5 pixels wide otherwise.
        /// </summary>
        private Pen CreateGraphPen(Brush brush, TargetPlatformID targetPlatformID, PoolID poolID, bool hasData, bool isWithinBudget)
        {
            if (isWithinBudget)
                return new Pen(brush, MAX_BAR_WIDTH - 0.5f);
            else
                return new Pen(brush, MAX_BAR_WIDTH);
        }
    }
}
