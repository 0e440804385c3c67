/*
 * Displays one G-buffer sample in a two-column WinForms table of captions and values. The four
 * vector channels appear as flat colour swatches labelled with their components, and the scalar
 * channels and shading model as invariant-culture text. Assigning SampledData redraws every row
 * through ShowSample, and null, which is also the initial state, blanks them all.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.GBufferPickingServices
{
    /// <summary>
    /// Shows the channels of one picked G-buffer sample: the vector channels as a colour swatch
    /// with their values, the scalar channels and the shading model as text.
    /// </summary>
    public class GBufferPickingPanel : UserControl
    {
        readonly TableLayoutPanel table = new TableLayoutPanel();
        readonly GradientLabel normal, diffuse, specular, accumulatedLight;
        readonly Label glossiness, translucency, ao, shadingModel;
        GBufferSample? sampledData;

        public GBufferPickingPanel()
        {
            table.Dock = DockStyle.Fill;
            table.AutoScroll = true;
            table.ColumnCount = 2;
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            normal = AddRow("Normal", new GradientLabel());
            diffuse = AddRow("Diffuse", new GradientLabel());
            specular = AddRow("Specular", new GradientLabel());
            accumulatedLight = AddRow("Light", new GradientLabel());
            glossiness = AddRow("Glossiness", new Label());
            translucency = AddRow("Translucency", new Label());
            ao = AddRow("AO", new Label());
            shadingModel = AddRow("Shading model", new Label());

            Controls.Add(table);
            // sampledData is still null here, so the rows start blank in the control colour.
            ShowSample();
        }

        /// <summary>
        /// The sample on display; null clears the display.
        /// </summary>
        public GBufferSample? SampledData
        {
            get { return sampledData; }
            set { sampledData = value; ShowSample(); }
        }

        public void Close()
        {
            SampledData = null;
        }

        T AddRow<T>(string caption, T value) where T : Label
        {
            Label captionLabel = new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left };
            value.Dock = DockStyle.Fill;
            value.TextAlign = ContentAlignment.MiddleLeft;
            // Each row adds two controls, so the count before adding gives the row index: with
            // three rows placed (six controls), RowCount becomes 4 and the new pair goes into row
            // 3.
            table.RowCount = table.Controls.Count / 2 + 1;
            table.Controls.Add(captionLabel, 0, table.RowCount - 1);
            table.Controls.Add(value, 1, table.RowCount - 1);
            return value;
        }

        void ShowSample()
        {
            // A missing sample is read as the default struct so the calls below need no branches;
            // shown alone decides whether anything is displayed.
            GBufferSample sample = sampledData.GetValueOrDefault();
            bool shown = sampledData.HasValue;

            // Normals lie in [-1, 1]; they are shown as the usual colour n * 0.5 + 0.5.
            ShowVector(normal, sample.normal, 0.5f, 0.5f, shown);
            ShowVector(diffuse, sample.diffuse, 1, 0, shown);
            ShowVector(specular, sample.specular, 1, 0, shown);
            ShowVector(accumulatedLight, sample.accumulatedLight, 1, 0, shown);
            glossiness.Text = shown ? Format(sample.glossiness) : "";
            translucency.Text = shown ? Format(sample.translucency) : "";
            ao.Text = shown ? Format(sample.ao) : "";
            shadingModel.Text = shown ? sample.shadingModel.ToString(CultureInfo.InvariantCulture) : "";
        }

        static void ShowVector(GradientLabel label, Vector3 value, float scale, float offset, bool shown)
        {
            // Each component maps through value * scale + offset into a byte: a diffuse 0.5 gives
            // 128, a normal of -1 gives 0 and a normal of 0 gives 128.
            Color color = shown
                ? Color.FromArgb(ToByte(value.x * scale + offset), ToByte(value.y * scale + offset), ToByte(value.z * scale + offset))
                : SystemColors.Control;
            label.GradientTopColor = color;
            label.GradientBottomColor = color;
            // White text on dark swatches and black on light ones keeps the numbers readable
            // against any channel colour.
            label.ForeColor = color.GetBrightness() < 0.5f ? Color.White : Color.Black;
            label.Text = shown ? Format(value.x) + ", " + Format(value.y) + ", " + Format(value.z) : "";
        }

        static int ToByte(float channel)
        {
            // Clamped to [0, 1] before scaling, so -0.2 gives 0 and 1.7 gives 255; Math.Round
            // rounds halves to even, so 0.5 * 255 = 127.5 becomes 128.
            return (int)Math.Round(Math.Max(0f, Math.Min(1f, channel)) * 255);
        }

        static string Format(float value)
        {
            // At most three decimals with trailing zeros dropped: 0.12345 shows as 0.123 and 2 as
            // 2.
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
