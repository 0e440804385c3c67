using System;

namespace RENNOTIX.Editor.VertexPaintingServices
{
    /// <summary>
    /// In short:
    /// This class allows to Clamp a decimal value.
    /// </summary>
    /// <remarks>
    /// This class allows to Clamp a decimal value.
    /// Each time you set a clampedValue that is either
    /// greater than maxValue or smaller than minValue,
    /// the clampedValue will be clamped to either maxValue
    /// or minValue (respectively).
    /// </remarks>
    public class ClampeDecimal
    {
        private Decimal clampedValue;
        private Decimal maxValue;
        private Decimal minValue;

        /// <summary>
        /// Use minValue and maxValue to clamp clampedValue each time it is set.
        /// </summary>
        /// <param name="value">Set this value as initial clampedValue.</param>
        /// <param name="min">The minimum value`s lower limit.</param>
        /// <param name="max">The maximum value`s upper limit.</param>
        public ClampeDecimal(Decimal value, Decimal min, Decimal max)
        {
            minValue = min;
            maxValue = max;
            // The limits are assigned first so that the setter clamps against them rather than
            // against the zero defaults.
            ClampedValue = value; // Setter will do the clamping.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClampeDecimal"/> class.
        /// </summary>
        public ClampeDecimal()
        {
            // The default range is 0 to 1, so ClampedValue and Fraction start out equal.
            clampedValue = 0;
            minValue = 0;
            maxValue = 1;
        }

        /// <summary>
        /// Gets the Clamped Value of the value stored.
        /// <para>Sets the current Value and clamps it.</para>
        /// </summary>
        /// <remarks>
        /// Gets the Clamped Value of the value stored.
        /// </remarks>
        /// <value>
        /// The Value clamped to minValue and maxValue.
        /// </value>
        public Decimal ClampedValue
        {
            get { return clampedValue; }
            set
            {
                if (value < minValue)
                {
                    clampedValue = minValue;
                }
                else if (value > maxValue)
                {
                    clampedValue = maxValue;
                }
                else
                {
                    clampedValue = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Fraction. (Use instead of the standard (clampedValue/100) )
        /// </summary>
        /// <value>The Value clamped to minValue and maxValue</value>
        public Decimal Fraction
        {
            get
            {
                Decimal range = maxValue - minValue;
                // An empty range returns 0 instead of throwing a DivideByZeroException. With
                // limits 10 and 20 and a value of 15, this gives 0.5.
                return range == 0 ? 0 : (clampedValue - minValue) / range;
            }
            set
            {
                // This goes through the ClampedValue setter, so a fraction outside 0 to 1 is still
                // clamped. With limits 10 and 20, a fraction of 1.5 gives 25, which is then stored
                // as 20.
                ClampedValue = (maxValue - minValue) * value + minValue;
            }
        }
    }
}
