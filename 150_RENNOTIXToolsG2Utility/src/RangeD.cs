using System;
using System.ComponentModel;

namespace RENNOTIX.Tools.G2Utility
{
    /// <summary>
    /// Represents a range of doubles.
    /// </summary>
    [Serializable]
    [Browsable(true)]
    [TypeConverter(typeof(RangeDConverter))]
    public struct RangeD
    {
        private double mMin;
        private double mMax;

        /// <summary>
        /// Constructs a new range.
        /// </summary>
        /// <param name="min">Minimum.</param>
        /// <param name="max">Maximum.</param>
        public RangeD(double min, double max)
        {
            mMin = min;
            mMax = max;
        }

        /// <summary>
        /// The minimum.
        /// </summary>
        public double Min
        {
            get
            {
                return mMin;
            }
            set
            {
                mMin = value;
            }
        }

        /// <summary>
        /// The maximum.
        /// </summary>
        public double Max
        {
            get
            {
                return mMax;
            }
            set
            {
                mMax = value;
            }
        }

        /// <summary>
        /// Maximum - Minimum
        /// Note: It's possible to modify this value, which has the effect of
        /// moving the maximum, so that Max = Min + Length.
        /// </summary>
        [Browsable(false)]
        public double Length
        {
            get
            {
                // Negative when Max is below Min; Normalize is not applied first.
                return mMax - mMin;
            }
            set
            {
                // Only Max moves; setting a negative length leaves the range empty.
                mMax = mMin + value;
            }
        }

        /// <summary>
        /// Is this range empty?
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                // A range whose Min equals Max counts as empty even though Contains still accepts
                // that single value.
                return mMax <= mMin;
            }
        }

        /// <summary>
        /// Ensures that Max >= Min, swapping them if necessary.
        /// </summary>
        public void Normalize()
        {
            // If either bound is NaN the comparison is false, so nothing is swapped.
            if (mMax < mMin)
            {
                var tmp = mMin;
                mMin = mMax;
                mMax = tmp;
            }
        }

        /// <summary>
        /// Offsets the range by d units.
        /// </summary>
        /// <param name="d">Offset.</param>
        public void Offset(double d)
        {
            mMin += d;
            mMax += d;
        }

        /// <summary>
        /// Performs linear interpolation between Min and Max by s%
        /// </summary>
        /// <param name="s">% value (0-1)</param>
        /// <returns></returns>
        public double Lerp(double s)
        {
            // With Min 10, Max 20 and s 0.25 this gives 12.5; values of s outside 0 to 1
            // extrapolate beyond the bounds.
            return (mMax * s) + ((1.0f - s) * mMin);
        }

        /// <summary>
        /// Does this range contain value, v.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <returns>True if it's within the range.</returns>
        public bool Contains(double value)
        {
            // Both ends are inclusive; an inverted range contains nothing.
            return value >= mMin && value <= mMax;
        }


        /// <summary>
        /// Expand the range so that it contains value.  Equivalent to
        /// Min = Math.Min(Min, value); Max = Math.Max(Max, value);
        /// </summary>
        /// <param name="value">Value to add to the range.</param>
        public void Unite(double value)
        {
            // Assumes Min <= Max; on an inverted range a value below Min moves only Min and Max is
            // left unchanged.
            if (value < mMin)
                mMin = value;
            else if (value > mMax)
                mMax = value;
        }

        #region Overrides from object

        public override int GetHashCode()
        {
            // Swapping Min and Max gives the same hash, which is allowed because equality still
            // tells them apart.
            return mMin.GetHashCode() ^ mMax.GetHashCode();
        }

        public override string ToString()
        {
            // Uses the current culture and the same comma separator as Parse, so a culture with a
            // decimal comma produces text that Parse rejects.
            return string.Format("{0}, {1}", mMin, mMax);
        }

        #endregion

        #region Conversion

        public static RangeD Parse(string s)
        {
            // Exactly one comma is required; extra commas or a missing comma throw
            // FormatException.
            var bits = s.Split(',');

            if (bits.Length != 2)
                throw new FormatException("Invalid RangeD format");

            // Numbers are parsed with the current culture; surrounding spaces are accepted by
            // double.Parse.
            return new RangeD(double.Parse(bits[0]), double.Parse(bits[1]));
        }


        #endregion

        #region Clipping support

        /// <summary>
        /// Return the minimum and maximum.
        /// </summary>
        /// <param name="min">Minimum.</param>
        /// <param name="max">Maximum.</param>
        public void Assign(out double min, out double max)
        {
            min = mMin;
            max = mMax;
        }

        /// <summary>
        /// Clip a value between this range.
        /// </summary>
        /// <param name="value">The value to clip.</param>
        /// <returns>Returns Min if value less than Min and Max if
        /// value greater than max, otherwise value.
        /// </returns>
        public double Clip(double value)
        {
            // Assumes Min <= Max; on an inverted range values below Min return Min even when above
            // Max.
            if (value < mMin)
                return mMin;
            else if (value > mMax)
                return mMax;
            else
                return value;
        }
        #endregion

        public override bool Equals(object obj)
        {
            if (obj is RangeD)
            {
                var cmp = (RangeD)obj;
                // Uses exact floating-point equality, so a NaN bound makes a range unequal to
                // itself.
                return cmp.mMin == mMin && cmp.mMax == mMax;
            }
            else
                return base.Equals(obj);
        }

        public static bool operator ==(RangeD r1, RangeD r2)
        {
            return r1.mMin == r2.mMin && r1.mMax == r2.mMax;
        }

        public static bool operator !=(RangeD r1, RangeD r2)
        {
            return r1.mMin != r2.mMin || r1.mMax != r2.mMax;
        }

        /// <summary>
        /// An empty range, whose Min and Max are both zero.
        /// </summary>
        public static readonly RangeD Empty = new RangeD(0.0, 0.0);
    }
}
