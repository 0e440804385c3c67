/*
 * Static helpers that convert numeric property values between decimal and their own type, and
 * between degrees and radians, for float and double only.
 */
using System;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    internal static class NumericPropertyEditorUtil
    {
        /// <summary>
        /// Convert.ToInt32, ToUInt32 and ToUInt16 round a fractional decimal to the nearest even
        /// integer and throw OverflowException when the value is outside the target range. Any type
        /// other than int, uint, ushort, float or double asserts and yields null.
        /// </summary>
        public static object ConvertFromDecimal(Type targetType, decimal value)
        {
            object newValue;
            if (targetType == typeof(int))
            {
                newValue = Convert.ToInt32(value);
            }
            else if (targetType == typeof(uint))
            {
                newValue = Convert.ToUInt32(value);
            }
            else if (targetType == typeof(ushort))
            {
                newValue = Convert.ToUInt16(value);
            }
            else if (targetType == typeof(float))
            {
                newValue = Convert.ToSingle(value);
            }
            else if (targetType == typeof(double))
            {
                newValue = Convert.ToDouble(value);
            }
            else
            {
                G2Debug.Assert(false, "Unsupported property type");
                newValue = null;
            }
            return newValue;
        }

        /// <summary>
        /// Float and double values go through G2Math.ToClampedDecimal before Convert.ToDecimal.
        /// Integer types are passed to Convert.ToDecimal directly.
        /// </summary>
        public static decimal ToClampedDecimal(object value)
        {
            if (value is float)
            {
                value = G2Math.ToClampedDecimal((float)value);
            }
            else if (value is double)
            {
                value = G2Math.ToClampedDecimal((double)value);
            }

            return Convert.ToDecimal(value);
        }


        /// <summary>
        /// Null stays null. A type other than float or double triggers G2Debug.Fail and yields
        /// null.
        /// </summary>
        public static object ConvertToRadians(object value)
        {
            if (value == null)
                return null;

            if (value is float)
                return G2Math.ConvertToRadians((float)value);

            if (value is double)
                return G2Math.ConvertToRadians((double)value);

            G2Debug.Fail("Unsupported type.");

            return null;
        }

        /// <summary>
        /// Mirrors ConvertToRadians, with the same null and unsupported-type results.
        /// </summary>
        public static object ConvertToDegree(object value)
        {
            if (value == null)
                return null;

            if (value is float)
                return G2Math.ConvertToDegree((float)value);

            if (value is double)
                return G2Math.ConvertToDegree((double)value);

            G2Debug.Fail("Unsupported type.");

            return null;
        }
    }
}
