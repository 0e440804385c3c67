using System;
using System.ComponentModel;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.CombatConfigurationEditorUI
{
	/// <summary>
	/// Represents an nRange float.
	/// </summary>
	[G2TypeAttribute("SFRange"), Serializable()]
    public class FRange
    {
        #region instance variables

        /// <summary>Indicates the minimum value of this range.</summary>
		[G2NameAttribute("m_fMin")]
		public float min;

		/// <summary>Indicates the maximum value of this range.</summary>
		[G2NameAttribute("m_fMax")]
        public float max;

        #endregion

        #region construction

        /// <summary>
        /// Initializes a new empty range value.
        /// </summary>
        public FRange()
        {
			min = 0.0f; max = 0.0f;
        }

		/// <summary>
		/// Initializes a range from a string.
		/// </summary>
        public static FRange ParseFromString(string s)
        {
            // Accepts "a..b" or "a,b", and a single number gives min = max. Example: "1.5 .. 3"
            // gives 1.5 and 3, and "2" gives 2 and 2. Parsing uses the current culture, so a comma
            // decimal separator clashes with the comma form.
            FRange rangeValues = new FRange();

            string[] splitArray;
            if (s.Contains(".."))
            {
                string[] delimiters = { ".." };
                splitArray = s.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                char[] delimiters = { ',' };
                splitArray = s.Split(delimiters);
            }

            // An empty or whitespace-only string still reaches float.Parse and throws
            // FormatException; text after a second separator is ignored.
            if (splitArray.Length > 0)
                rangeValues.min = float.Parse(splitArray[0].Trim());
            else
                rangeValues.min = 0.0f;

			if (splitArray.Length > 1)
				rangeValues.max = float.Parse(splitArray[1].Trim());
            else
                rangeValues.max = rangeValues.min;
                
            return rangeValues;
        }

        #endregion

        /// <summary>
        /// The output parses back through ParseFromString because it has the ".." form.
        /// </summary>
        public override string ToString()
		{
            return min + " .. " + max;
		}

		/// <summary>
		/// Gets the higher value of the two ranges.
		/// </summary>
		public float GetHighestValue()
		{
			// min greater than max is not rejected, so these two methods return the true bounds
			// either way.
			if (min > max) return min;
			return max;
		}

		/// <summary>
		/// Gets the lower value of the two ranges.
		/// </summary>
		public float GetLowestValue()
		{
			if (min < max) return min;
            return max;
		}
    }
}
