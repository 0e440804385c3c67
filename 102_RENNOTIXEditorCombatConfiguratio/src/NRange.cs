using System;
using System.ComponentModel;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.CombatConfigurationEditorUI
{
	/// <summary>
	/// Represents an nRange int.
	/// </summary>
	[G2TypeAttribute("SNRange"), Serializable()]
    public class NRange
    {
        #region instance variables

        /// <summary>Indicates the minimum value of this range.</summary>
		[G2NameAttribute("m_nMin")]
		public int min;

		/// <summary>Indicates the maximum value of this range.</summary>
		[G2NameAttribute("m_nMax")]
        public int max;

        #endregion

        #region construction

        /// <summary>
        /// Initializes a new empty range value.
        /// </summary>
        public NRange()
        {
			min = 0; max = 0;
        }

		/// <summary>
		/// Initializes a range from a string.
		/// </summary>
        public static NRange ParseFromString(string s)
        {
            // Same rules as FRange, but values must be whole numbers: "2.5" throws FormatException
            // and so does a value outside the int range.
            NRange rangeValues = new NRange();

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

            // The comma form keeps empty entries, so ",5" tries to parse "" and throws.
            if (splitArray.Length > 0)
                rangeValues.min = int.Parse(splitArray[0].Trim());
            else
                rangeValues.min = 0;

			if (splitArray.Length > 1)
				rangeValues.max = int.Parse(splitArray[1].Trim());
            else
                rangeValues.max = rangeValues.min;

            return rangeValues;
        }

        #endregion

        public override string ToString()
		{
            return min + " .. " + max;
		}

		/// <summary>
		/// Gets the higher value of the two ranges.
		/// </summary>
		public int GetHighestValue()
		{
			// min greater than max is kept as entered, so these two methods return the real bounds
			// either way.
			if (min > max) return min;
			return max;
		}

		/// <summary>
		/// Gets the lower value of the two ranges.
		/// </summary>
		public int GetLowestValue()
		{
			if (min < max) return min;
            return max;
		}
    }
}
