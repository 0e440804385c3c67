/*
 * Colour attributes store RGB or RGBA channels as floats, nominally from 0 to 1. They convert to
 * System.Drawing.Color by scaling with 255 and are written as space-separated invariant-culture
 * numbers. Each channel setter raises ValueChanged only when that channel changes, so setting a
 * whole colour can raise the event up to three times, or four for RGBA. On the RGB class, bad text
 * from SetValueFromString or from a definition leaves the old colour in place.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Drawing;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public class MaterialColorAttribute : MaterialAttribute
    {
        /// <summary>
        /// All channels start at 0, so a new attribute is black.
        /// </summary>
        private float red;
        private float green;
        private float blue;

        public MaterialColorAttribute()
        {
        }

        public float Red 
        {
            get
            {
                return red;
            }
            set
            {
                if (red != value)
                {
                    red = value;
                    OnValueChanged();
                }
            }
        }
        public float Green 
        {
            get
            {
                return green;
            }
            set
            {
                if (green != value)
                {
                    green = value;
                    OnValueChanged();
                }
            }
        }
        public float Blue 
        {
            get
            {
                return blue;
            }
            set
            {
                if (blue != value)
                {
                    blue = value;
                    OnValueChanged();
                }
            }
        }

        public virtual Color Color 
        {
            get
            {
                // The byte cast truncates: Red 0.5 gives 127.5, which becomes 127, and 1.0 gives
                // 255. Alpha is always 255 here.
                return Color.FromArgb(255, (byte)(255.0 * Red), (byte)(255.0 * Green), (byte)(255.0 * Blue));
            }
            set
            {
                // Example: R 127 becomes about 0.498, so a 0.5 channel that goes through Color and
                // back comes out as 0.498, not 0.5.
                Red = value.R * (1f / 255f);
                Green = value.G * (1f / 255f);
                Blue = value.B * (1f / 255f);
            }
        }

        public override void CopyValue(MaterialAttribute source)
        {
            // An RGBA source passes this cast, but only its RGB channels are copied.
            MaterialColorAttribute other = (MaterialColorAttribute)source;
            this.Red = other.Red;
            this.Green = other.Green;
            this.Blue = other.Blue;
        }
        public override string ValueAsString
        {
            get
            {
                // Round-trip format keeps the exact float value, e.g. "1 0.5 0.25"; formatting
                // and parsing both use the invariant culture.
                return string.Format(CultureInfo.InvariantCulture, "{0:R} {1:R} {2:R}", Red, Green, Blue);
            }
        }
		/// <summary>
		/// InitializeFromString is virtual, so the RGBA subclass replaces this lenient parse with
		/// its own.
		/// </summary>
		public override void InitializeFromDefinition(MaterialCommonDefinitions.AttributeDefinition attrDef)
        {
            base.InitializeFromDefinition(attrDef);
            InitializeFromString(attrDef.Value);
        }
        public override void SetValueFromString(string strValue)
        {
            // Only spaces separate the values, and repeated spaces are allowed. All three numbers
            // are parsed before any channel is assigned, so a wrong count or a failed parse leaves
            // every channel unchanged.
            string[] words = strValue.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 3)
            {
                float red, green, blue;
                if (float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out red) && 
                    float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out green) &&
                    float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out blue))
                {
                    Red = red;
                    Green = green;
                    Blue = blue;
                }
            }
        }
        public virtual void InitializeFromString(string colorString)
        {
            SetValueFromString(colorString);
        }

        protected override void CloneDataTo(MaterialAttribute attr)
        {
            MaterialColorAttribute mca = (MaterialColorAttribute) attr;
            mca.Red = Red;
            mca.Green = Green;
            mca.Blue = Blue;
        }

        protected override void WriteDataToXml(System.Xml.XmlTextWriter writer, IList<string> errors)
        {
            writer.WriteAttributeString("_class", "ZMaterialColorAttribute");
            writer.WriteAttributeString("Value", ValueAsString);
        }
    }

    /// <summary>
    /// Adds an alpha channel. The RGB parsing and Color conversion are replaced so that all four
    /// channels are handled.
    /// </summary>
    public class MaterialColorRGBAAttribute : MaterialColorAttribute
    {
        /// <summary>
        /// Alpha starts at 0, so a new RGBA attribute is fully transparent until a value is set.
        /// </summary>
        private float alpha;
        public MaterialColorRGBAAttribute()
        {
        }

        public float Alpha 
        {
            get
            {
                return alpha;
            }
            set
            {
                if (alpha != value)
                {
                    alpha = value;
                    OnValueChanged();
                }
            }
        }

        public override Color Color
        {
            get
            {
                // Alpha is scaled and truncated the same way as the other channels, so 0.5 gives
                // 127.
                return Color.FromArgb((byte)(255.0 * Alpha), (byte)(255.0 * Red), (byte)(255.0 * Green), (byte)(255.0 * Blue));
            }
            set
            {
                Red = value.R * (1f / 255f);
                Green = value.G * (1f / 255f);
                Blue = value.B * (1f / 255f);
                Alpha = value.A * (1f / 255f);
            }
        }

        /// <summary>
        /// An RGB-only source fails this cast with InvalidCastException.
        /// </summary>
        public override void CopyValue(MaterialAttribute source)
        {
            MaterialColorRGBAAttribute other = (MaterialColorRGBAAttribute)source;
            this.Red = other.Red;
            this.Green = other.Green;
            this.Blue = other.Blue;
            this.Alpha = other.Alpha;
        }
        public override string ValueAsString
        {
            get
            {
                // Same format as the RGB version with alpha as a fourth value, for example "1 0.5
                // 0.25 1".
                return String.Format(CultureInfo.InvariantCulture, "{0:R} {1:R} {2:R} {3:R}", Red, Green, Blue, Alpha);
            }
        }
		public override void InitializeFromDefinition(MaterialCommonDefinitions.AttributeDefinition attrDef)
        {
            base.InitializeFromDefinition(attrDef);
            InitializeFromString(attrDef.Value);
        }
        public override void SetValueFromString(string strValue)
        {
            // Anything other than four parseable numbers is ignored silently and the old colour
            // is kept.
            string[] words = strValue.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 4)
            {
                float red, green, blue, alpha;
                if (float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out red) &&
                    float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out green) &&
                    float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out blue) &&
                    float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out alpha))
                {
                    Red = red;
                    Green = green;
                    Blue = blue;
                    Alpha = alpha;
                }
            }
        }
        public override void InitializeFromString(string colorString)
        {
            // Unlike the RGB version this throws on bad input;
            // fewer than four words throws once past the assert.
            string[] words = colorString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            RENNOTIX.Tools.Base.G2Debug.Assert(words.Length == 4);
            Red = Convert.ToSingle(words[0], CultureInfo.InvariantCulture);
            Green = Convert.ToSingle(words[1], CultureInfo.InvariantCulture);
            Blue = Convert.ToSingle(words[2], CultureInfo.InvariantCulture);
            Alpha = Convert.ToSingle(words[3], CultureInfo.InvariantCulture);
        }

        protected override void CloneDataTo(MaterialAttribute attr) {
            MaterialColorRGBAAttribute mca = (MaterialColorRGBAAttribute)attr;
            mca.Red = Red;
            mca.Green = Green;
            mca.Blue = Blue;
            mca.Alpha = Alpha;
        }

        protected override void WriteDataToXml(System.Xml.XmlTextWriter writer, IList<string> errors)
        {
            writer.WriteAttributeString("_class", "ZMaterialColorRGBAAttribute");
            writer.WriteAttributeString("Value", ValueAsString);
        }
    }
    
}
