/*
 * Edits one reflected property value as text. It parses and formats the text by the property's
 * type (string, int, uint, float, double, decimal or FramedTime) and tracks whether the typed text
 * is valid. SetValue loads a value, or shows a mixed marker for null. Each user edit reparses the
 * text, checks it against the range attributes and an optional static validator, recolors it, and
 * raises ValidChanged when validity flips. Accept commits the value and raises ValueChanged; it
 * runs on Return, on validation, or after a step. Escape, or invalid text on validation, restores
 * the last value through Reset.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using TelmeVex.Values;

namespace TelmeVex.ContextTools
{
    internal class ContextTextBox : TextBox
    {
        /// <summary>
        /// Text shown in place of a value when SetValue receives null, which the toolbar editor
        /// passes when selected targets disagree.
        /// </summary>
        private static string sMixedStr = "<mixed>";
        /// <summary>
        /// Chosen once in the constructor from the property type; every parse, format, range check
        /// and step switches on it.
        /// </summary>
        private enum ValueType
        {
            String = 0,
            Int = 1,
            UInt = 2,
            Float = 3,
            Double = 4,
            Decimal = 5,
            FramedTime = 6,
        }
        /// <summary>
        /// Reads the range, precision, validator and step attributes, then fixes the value type. An
        /// unsupported property type throws here, and so does a named validator that is missing or
        /// not static, so a misconfigured property fails when the box is built.
        /// </summary>
        public ContextTextBox(PropertyInfo prop)
            : base()
        {
            mProperty = prop;
            this.BorderStyle = BorderStyle.None;
            this.Text = "";
            this.TabStop = false;
            var attr = NxCommon.GetPropAttribute<ContextPropertyRangeAttribute>(mProperty);
            if (attr != null)
            {
                mMin = attr.Minimum;
                mMax = attr.Maximum;
            }
            var attr2 = NxCommon.GetPropAttribute<ContextPropertyPrecisionAttribute>(mProperty);
            if (attr2 != null)
            {
                // A negative attribute precision is raised to 0, so only the field's default of -1
                // selects general formatting in FormatValue.
                mPrecision = Math.Max(attr2.Precision, 0);
            }
            var attrv = NxCommon.GetPropAttribute<ContextPropertyValidatorAttribute>(mProperty);
            if (attrv != null)
            {
                // The validator must be a public method on the property's declaring class taking
                // exactly the property type, e.g. a static bool method with one string parameter
                // for a string property.
                MethodInfo func = prop.DeclaringType.GetMethod(attrv.ValidatorFunctionName, new Type[] { prop.PropertyType });
                if (func == null || !func.IsStatic)
                {
                    throw new Exception(string.Format("Validator function {0} is not found in class or not static {1} for property {2}",
                        attrv.ValidatorFunctionName, prop.DeclaringType.FullName, prop.Name));
                }
                mValidator = func;
            }
            var attr3 = NxCommon.GetPropAttribute<ContextPropertyUpDownEditAttribute>(mProperty);
            if (attr3 != null)
            {
                mStep = attr3.Step;
                mTracking = attr3.Tracking;
            }
            // With no attribute step, or a null one, a default matching the property type is
            // stored so Step can unbox it; FramedTime steps by one int frame, and strings get
            // none.
            if (mStep == null)
            {
                if (mProperty.PropertyType == typeof(int)) mStep = 1;
                else if (mProperty.PropertyType == typeof(uint)) mStep = (uint)1;
                else if (mProperty.PropertyType == typeof(float)) mStep = (float)0.1f;
                else if (mProperty.PropertyType == typeof(double)) mStep = (double)0.1;
                else if (mProperty.PropertyType == typeof(decimal)) mStep = (decimal)0.1m;
                else if (mProperty.PropertyType == typeof(FramedTime)) mStep = (int)1;
            }
            if (mProperty.PropertyType == typeof(string)) mValueType = ValueType.String;
            else if (mProperty.PropertyType == typeof(int)) mValueType = ValueType.Int;
            else if (mProperty.PropertyType == typeof(uint)) mValueType = ValueType.UInt;
            else if (mProperty.PropertyType == typeof(float)) mValueType = ValueType.Float;
            else if (mProperty.PropertyType == typeof(double)) mValueType = ValueType.Double;
            else if (mProperty.PropertyType == typeof(decimal)) mValueType = ValueType.Decimal;
            else if (mProperty.PropertyType == typeof(FramedTime)) mValueType = ValueType.FramedTime;
            else throw new Exception("Invalid property type for ContextEditor");
        }

        private PropertyInfo mProperty;
        /// <summary>
        /// Bounds keep whatever boxed type the attribute supplies; CheckValid and CheckRange unbox
        /// them as the property's type, except that FramedTime bounds are unboxed as double.
        /// </summary>
        private object mMin;
        private object mMax;
        private object mStep;
        /// <summary>
        /// Frame rate passed to FramedTime.Parse; the owning editor sets it after construction and
        /// before any text is parsed.
        /// </summary>
        internal int mFPS;
        /// <summary>
        /// Last loaded or accepted value; null stands for the mixed display.
        /// </summary>
        private object mValue;
        public event EventHandler ValueChanged;
        public event EventHandler ValidChanged;
        private MethodInfo mValidator;
        /// <summary>
        /// Set while code assigns Text, so OnTextChanged skips validating programmatic changes.
        /// </summary>
        private bool mChanging;
        private ValueType mValueType;
        /// <summary>
        /// When true, each Step commits at once through Accept; otherwise the stepped text waits
        /// for a later Accept.
        /// </summary>
        private bool mTracking = true;
        private bool mValid = true;
        private Color mNormalForeColor = Color.Black;
        public Color NormalForeColor
        {
            get { return mNormalForeColor; }
            // Also assigns ForeColor, so the new normal color shows immediately.
            set { ForeColor = mNormalForeColor = value; }
        }
        private Color mErrorForeColor = Color.Red;
        public Color ErrorForeColor
        {
            get { return mErrorForeColor; }
            set { mErrorForeColor = value; }
        }
        /// <summary>
        /// -1 means general (G) formatting; 0 or more gives fixed-point output with that many
        /// decimals.
        /// </summary>
        private int mPrecision = -1;
        /// <summary>
        /// Text as last set by SetValue or Accept; comparing it with Text tells whether the user
        /// has edited since.
        /// </summary>
        private string mOriginal = "";
        /// <summary>
        /// Loads a value without validation: mChanging suppresses OnTextChanged, the text is
        /// recolored normal, and mOriginal records the shown text. mValid is left alone, which is
        /// why Reset sets it before calling here.
        /// </summary>
        public void SetValue(object value)
        {
            mValue = value;
            mChanging = true;
            if (mValue != null)
                Text = FormatValue(mValue);
            else
                Text = sMixedStr;
            mOriginal = Text;
            ForeColor = mNormalForeColor;
            mChanging = false;
        }
        public object Value
        {
            get { return mValue; }
        }
        public object ParsedValue
        {
            get
            {
                // Unedited text returns the stored value (null for the mixed marker), so the
                // marker never goes through parsing; edited text is parsed and gives null if
                // malformed.
                return mOriginal == Text ? mValue : ParseValue(Text);
            }
        }
        public bool IsValid
        {
            get
            {
                return mValid;
            }
        }
        /// <summary>
        /// False when the value is below mMin or above mMax, with the bounds inclusive, or when the
        /// validator returns anything but a boxed true. E.g. with an int range of 0..10, 10 passes
        /// and 11 fails. Strings skip both range switches and meet only the validator.
        /// </summary>
        protected bool CheckValid(object value)
        {
            if (mMin != null)
            {
                switch (mValueType)
                {
                    case ValueType.Int:
                        if ((int)mMin > (int)value) return false; break;
                    case ValueType.UInt:
                        if ((uint)mMin > (uint)value) return false; break;
                    case ValueType.Float:
                        if ((float)mMin > (float)value) return false; break;
                    case ValueType.Double:
                        if ((double)mMin > (double)value) return false; break;
                    case ValueType.Decimal:
                        if ((decimal)mMin > (decimal)value) return false; break;
                    case ValueType.FramedTime:
                        // FramedTime values are converted to double to compare with a double
                        // bound.
                        if ((double)mMin > (double)((FramedTime)value)) return false; break;
                }
            }
            if (mMax != null)
            {
                switch (mValueType)
                {
                    case ValueType.Int:
                        if ((int)mMax < (int)value) return false; break;
                    case ValueType.UInt:
                        if ((uint)mMax < (uint)value) return false; break;
                    case ValueType.Float:
                        if ((float)mMax < (float)value) return false; break;
                    case ValueType.Double:
                        if ((double)mMax < (double)value) return false; break;
                    case ValueType.Decimal:
                        if ((decimal)mMax < (decimal)value) return false; break;
                    case ValueType.FramedTime:
                        if ((double)mMax < (double)((FramedTime)value)) return false; break;
                }
            }
            if (mValidator != null)
            {
                // The method is static, so the target is null and the boxed value is the only
                // argument.
                object res = mValidator.Invoke(null, new object[] { value });
                if (res == null || res.GetType() != typeof(bool) || (bool)res == false)
                    return false;
            }
            return true;
        }
        private void OnValidChanged()
        {
            if (ValidChanged != null)
                ValidChanged(this, EventArgs.Empty);
        }
        /// <summary>
        /// Revalidates each user edit, coloring malformed or rejected text with the error color.
        /// ValidChanged fires when validity flips. It also fires on every valid edit while the
        /// stored value is null, so a listener learns that a mixed display now holds usable text.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            if (mChanging)
                return;
            bool oldvalid = mValid;
            object val = ParseValue(Text);
            if (val == null || !CheckValid(val))
            {
                ForeColor = mErrorForeColor;
                mValid = false;
            }
            else
            {
                ForeColor = NormalForeColor;
                mValid = true;
            }
            if (mValid != oldvalid || (mValid && mValue == null)) OnValidChanged();
        }
        /// <summary>
        /// Returns null instead of throwing on malformed text, and callers treat that as invalid.
        /// Strings always parse, so they are never null here.
        /// </summary>
        private object ParseValue(string text)
        {
            try
            {
                switch (mValueType)
                {
                    case ValueType.String: return text;
                    case ValueType.Int: return int.Parse(text);
                    case ValueType.UInt: return uint.Parse(text);
                    case ValueType.Float: return float.Parse(text);
                    case ValueType.Double: return double.Parse(text);
                    case ValueType.Decimal: return decimal.Parse(text);
                    case ValueType.FramedTime: return FramedTime.Parse(mFPS, text);
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Integer and FramedTime values use ToString. Floating types use G, or a format string
        /// built from the precision: precision 2 yields {0:F2}, turning 1.5 into 1.50.
        /// </summary>
        private string FormatValue(object value)
        {
            switch (mValueType)
            {
                case ValueType.String: return (string)value;
                case ValueType.Int:
                case ValueType.UInt:
                case ValueType.FramedTime: return value.ToString();
            }
            if (mPrecision < 0)
                return string.Format("{0:G}", value);
            return string.Format(string.Format("{{0:F{0}}}", mPrecision), value);
        }
        /// <summary>
        /// Restores the text of the last accepted value, marks it valid, and always raises
        /// ValidChanged so listeners redraw even when validity was already true.
        /// </summary>
        public void Reset()
        {
            mValid = true;
            SetValue(mValue);
            OnValidChanged();
        }
        /// <summary>
        /// Commits only when the text differs from mOriginal, reparsing it so the stored value
        /// matches what is shown. It does not check validity itself; OnValidated and OnKeyDown call
        /// it only when mValid is true.
        /// </summary>
        public void Accept()
        {
            if (mOriginal != Text)
            {
                mOriginal = Text;
                mValue = ParseValue(Text);
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Leaving the box commits valid text and reverts invalid text, so focus loss never passes
        /// invalid text to ValueChanged.
        /// </summary>
        protected override void OnValidated(EventArgs e)
        {
            if (mValid)
                Accept();
            else
                Reset();
            base.OnValidated(e);
        }
        /// <summary>
        /// Treating Escape and Return as input keys delivers them to OnKeyDown instead of letting
        /// the form use them for its default buttons.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            return (keyData == Keys.Escape ||
                keyData == Keys.Return ||
            base.IsInputKey(keyData));
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape matches only without modifiers, while Return matches by key code with any
            // modifiers. On Return, invalid text stays red and uncommitted, but the key is still
            // consumed.
            if (e.KeyData == Keys.Escape)
            {
                Reset();
                e.Handled = true;
                return;
            }
            else if (e.KeyCode == Keys.Return)
            {
                if (mValid) Accept();
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
        /// <summary>
        /// Clamps to the nearer violated bound and returns that bound object itself: an int range
        /// of 0..100 with value 105 returns the boxed 100. String and FramedTime values pass
        /// through unchanged.
        /// </summary>
        private object CheckRange(object value)
        {
            switch (mValueType)
            {
                case ValueType.Int:
                    if (mMin != null && (int)mMin > (int)value) return mMin;
                    if (mMax != null && (int)mMax < (int)value) return mMax;
                    break;
                case ValueType.UInt:
                    if (mMin != null && (uint)mMin > (uint)value) return mMin;
                    if (mMax != null && (uint)mMax < (uint)value) return mMax;
                    break;
                case ValueType.Float:
                    if (mMin != null && (float)mMin > (float)value) return mMin;
                    if (mMax != null && (float)mMax < (float)value) return mMax;
                    break;
                case ValueType.Double:
                    if (mMin != null && (double)mMin > (double)value) return mMin;
                    if (mMax != null && (double)mMax < (double)value) return mMax;
                    break;
                case ValueType.Decimal:
                    if (mMin != null && (decimal)mMin > (decimal)value) return mMin;
                    if (mMax != null && (decimal)mMax < (decimal)value) return mMax;
                    break;
            }
            return value;
        }
        /// <summary>
        /// Moves the stored value by dir steps; the editor passes 1 or -1. It starts from the last
        /// accepted value, not from unaccepted typed text, which the formatted result then
        /// replaces. mValue must not be null.
        /// </summary>
        internal void Step(int dir)
        {
            switch (mValueType)
            {
                case ValueType.Int:
                    mValue = (int)mValue + dir * (int)mStep;
                    break;
                case ValueType.UInt:
                    if (dir > 0)
                        mValue = (uint)mValue + (uint)dir * (uint)mStep;
                    else
                    {
                        // Decrementing a uint stops at 0 instead of wrapping: with value 3 and
                        // step 5, dec is 5, and 3 > 5 fails, so the result is 0.
                        uint dec = (uint)(-dir) * (uint)mStep;
                        mValue = (uint)mValue > dec ? (uint)mValue - dec : 0u;
                    }
                    break;
                case ValueType.Float:
                    mValue = (float)mValue + dir * (float)mStep;
                    break;
                case ValueType.Double:
                    mValue = (double)mValue + dir * (double)mStep;
                    break;
                case ValueType.Decimal:
                    mValue = (decimal)mValue + dir * (decimal)mStep;
                    break;
                case ValueType.FramedTime:
                    mValue = FramedTime.AddFrames((FramedTime)mValue, dir * (int)mStep);
                    break;
            }
            mValue = CheckRange(mValue);
            // Text is set with validation suppressed, so mValid and the text color are not
            // recomputed for the stepped value.
            mChanging = true;
            Text = FormatValue(mValue);
            mChanging = false;
            // With tracking, Accept reparses the formatted text, so the stored value is rounded to
            // the display. E.g. a double 0.1 + 0.2 shown with precision 1 as 0.3 is stored back as
            // exactly 0.3.
            if (mTracking)
                Accept();
        }
    }
}
