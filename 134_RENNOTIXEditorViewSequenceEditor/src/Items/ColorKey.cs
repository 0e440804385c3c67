/*
 * Holds one key of a color curve as a value type: a time relative to the item and a color.
 */
namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    using System.Drawing;
    using RENNOTIX.Tools.G2Utility.CurveModel;

    internal struct ColorKey : ICurveKey
    {
        private double time;
        private Color color;

        public ColorKey(double time, Color color)
        {
            // The constructor bounds the time to 0–1 through ToRange, while the Time setter stores
            // whatever it is given.
            this.time = TelmeVex.NxCommon.ToRange(time, 0, 1);
            this.color = color;
        }

        public double Time
        {
            get { return this.time; }
            set { this.time = value; }
        }

        public Color Color
        {
            get { return this.color; }
            set { this.color = value; }
        }
    }
}
