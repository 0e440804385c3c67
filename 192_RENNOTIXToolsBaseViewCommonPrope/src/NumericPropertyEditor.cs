/*
 * Numeric property editor for ushort, uint, short, int, float and double values. It can check
 * typed values against optional MinValue/MaxValue constraints and can show float/double angles in
 * degrees while storing them in radians. OnTargetChanged reads these constraints for each new
 * target. After that, ConvertStringToValue checks the range, TransformValue converts the stored
 * value to degrees for display, and SetValue converts degrees back before storing. Paste does not
 * reject out-of-range text; it clamps the value to the nearest bound.
 */
using System;
using System.ComponentModel;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using PropertyGrid = RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    /// <summary>
    /// Property editor for numeric types: ushort, uint, short, int, float, double.
    /// </summary>
    internal sealed class NumericPropertyEditor : TextualPropertyEditor, PropertyGrid.IPropertyCopyPaste
    {
        /// <summary>
        /// Both factors are computed in double. Float values are multiplied in double and then cast
        /// back, so 180f becomes (float)π.
        /// </summary>
        private const double DEG_TO_RAD = Math.PI / 180.0;
        private const double RAD_TO_DEG = 180.0 / Math.PI;

        private double? minValue;
        private double? maxValue;
        /// <summary>
        /// Set only when the target has an EditAsDegree constraint and its type is float or double,
        /// so integer properties are never converted.
        /// </summary>
        private bool editAsDegree;   // property constraint: EditAsDegree

        protected override object ConvertStringToValue(string text)
        {
            // The range is checked on the value parsed from the typed text. In degree mode this is
            // before SetValue converts to radians, so the bounds are compared in the units the
            // user typed.
            object value = base.ConvertStringToValue(text);

            // Verify range if set
            if (minValue.HasValue || maxValue.HasValue)
            {
                // Stays false if the conversion to double throws, so a value that cannot be
                // compared is reported as out of range.
                bool ok = false;
                try
                {
                    double valueAsDouble = Convert.ToDouble(value);
                    // Either bound may be missing. With MinValue 0 and MaxValue 10, the text "10"
                    // passes and "12" throws FormatException.
                    if ((!minValue.HasValue || minValue.Value <= valueAsDouble) &&
                        (!maxValue.HasValue || maxValue.Value >= valueAsDouble))
                    {
                        ok = true;
                    }
                }
                catch (InvalidCastException) { } // Guard
                catch (OverflowException) { } // Guard

                if (!ok)
                {
                    throw new FormatException("Value out of range");
                }
            }

            return value;
        }

        protected override void OnTargetChanged()
        {
            // Cleared first so that bounds from a previous target are not kept when the new target
            // has no constraint or its text does not parse.
            minValue = maxValue = null;
            string parsedValue;
            double d;
            if (PropertyGrid.PropertyWrapperUtil.TryGetParsedConstraintText(Target, "MinValue", out parsedValue) &&
                double.TryParse(parsedValue, out d))
            {
                minValue = d;
            }
            if (PropertyGrid.PropertyWrapperUtil.TryGetParsedConstraintText(Target, "MaxValue", out parsedValue) &&
                double.TryParse(parsedValue, out d))
            {
                maxValue = d;
            }

            // Order should be correct
            if (minValue.HasValue && maxValue.HasValue) { G2Debug.Assert(minValue.Value < maxValue.Value); }

            editAsDegree = PropertyGrid.PropertyWrapperUtil.HasParsedConstraintText(Target, "EditAsDegree") &&
                (TargetType == typeof(float) || TargetType == typeof(double));
        }

        /// <summary>
        /// Turns the stored radians into degrees for display, so π is shown as 180. Null values and
        /// integer types pass through unchanged.
        /// </summary>
        protected override object TransformValue(object originalValue)
        {
            if (editAsDegree && originalValue != null)
            {
                if (originalValue is float)
                {
                    originalValue = (float)((float)originalValue * RAD_TO_DEG);
                }
                else if (originalValue is double)
                {
                    originalValue = (double)originalValue * RAD_TO_DEG;
                }
            }
            return originalValue;
        }

        /// <summary>
        /// Reverses TransformValue before storing, so the text 90 is stored as π/2.
        /// </summary>
        protected override void SetValue(object value)
        {
            if (editAsDegree && value != null)
            {
                if (value is float)
                {
                    value = (float)((float)value * DEG_TO_RAD);
                }
                else if (value is double)
                {
                    value = (double)value * DEG_TO_RAD;
                }
            }
            base.SetValue(value);
        }

        #region IPropertyCopyPaste Members

        /// <summary>
        /// Uses the invariant culture so the copied text does not depend on the current locale.
        /// </summary>
        public string Copy()
        {
            return GetConverter().ConvertToInvariantString(GetValue());
        }

        /// <summary>
        /// Reports only whether the text parses, not whether it is in range, because Paste clamps
        /// instead of rejecting.
        /// </summary>
        public bool CanPasteFrom(string text)
        {
            try
            {
                base.ConvertStringToValue(text);
                return true;
            }
            catch (FormatException) { }

            return false;
        }

        /// <summary>
        /// Text that cannot be parsed is ignored without any change. With MinValue 0 and MaxValue
        /// 10, pasting "-5" stores 0 and pasting "12" stores 10.
        /// </summary>
        public void Paste(string text)
        {
            object newValue;
            try
            {
                newValue = base.ConvertStringToValue(text);
            }
            catch (FormatException) { return; }

            // Validate value
            double valueAsDouble = Convert.ToDouble(newValue);
            if (minValue.HasValue && minValue.Value > valueAsDouble)
            {
                // Each bound is turned back into text and reparsed so that the clamped value has
                // the property's own type rather than double.
                string minText = minValue.Value.ToString();
                try
                {
                    newValue = base.ConvertStringToValue(minText);
                }
                catch (FormatException) { return; }

                // Revalidate.
                valueAsDouble = Convert.ToDouble(newValue);
            }
            if (maxValue.HasValue && maxValue.Value < valueAsDouble)
            {
                string maxText = maxValue.Value.ToString();
                try
                {
                    newValue = base.ConvertStringToValue(maxText);
                }
                catch (FormatException) { return; }
            }

            // Goes through SetValue, so in degree mode the pasted number is treated as degrees.
            SetValue(newValue);
        }

        private TypeConverter GetConverter()
        {
            TypeConverter converter = TypeConverters.GetTypeConverter(Target.PropertyType);
            G2Debug.Assert(converter != null);
            return converter;
        }

        #endregion
    }
}
