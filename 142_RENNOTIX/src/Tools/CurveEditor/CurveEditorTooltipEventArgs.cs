/*
 * Carries the curve, key, time and value that a tooltip is being built for, all fixed at
 * construction inside the assembly, plus a Tooltip text that handlers may replace.
 */
using RENNOTIX.Tools.G2Utility.CurveModel;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.CurveEditor
{
    public class CurveEditorTooltipEventArgs
    {
        private Curve curve;
        private CurveKey key;
        private double time;
        private double value;
        private string tooltip;

        internal CurveEditorTooltipEventArgs(Curve curve, CurveKey key, double time, double value, string tooltip)
        {
            this.curve = curve;
            this.key = key;
            this.time = time;
            this.value = value;
            this.tooltip = tooltip;
        }
        
        public Curve Curve { get { return curve; } }

        public CurveKey Key { get { return key; } }

        public double Time { get { return time; } }

        public double Value { get { return value; } }

        public string Tooltip
        {
            set
            {
                // Only this setter asserts non-null; the constructor stores whatever tooltip it is
                // given.
                G2Debug.Assert(value != null);

                tooltip = value;
            }

            get { return tooltip; }
        }
    }
}
