/*
 * Holds one floating-point material attribute with optional limits and a display precision, and
 * moves its value between definitions, strings, copies and saved XML. InitializeFromDefinition
 * sets the value and reads MinValue, MaxValue and Precision from the definition's Params, and the
 * Value setter raises OnValueChanged only on an actual change. All text conversion uses the
 * invariant culture. Limits are not enforced when the value is set; they are checked by a debug
 * assertion in CopyValue and reported as an error at save time.
 */
using System.Xml;
using System.Collections.Generic;

namespace RENNOTIX.Tools.MaterialEditorModel
{
	using Base = RENNOTIX.Tools.Base;
	using System.Globalization;
	public class MaterialFloatAttribute : MaterialAttribute
	{
		private float value;

		public MaterialFloatAttribute()
		{
		}

		public float Value
		{
			get
			{
				return value;
			}

			set
			{
                if (this.value != value)
                {
                    this.value = value;
                    OnValueChanged();
                }
			}
		}

		public float MinValue
		{
			get;
			set;
		}

		public float MaxValue
		{
			get;
			set;
		}

		public int Precision
		{
			get;
			set;
		}

		public override void CopyValue(MaterialAttribute source)
		{
			MaterialFloatAttribute f = (MaterialFloatAttribute)source;
			// Checks the incoming value against this instance's limits, not the source's; it is a
			// debug assertion only.
			Base.G2Debug.Assert(f.Value >= MinValue && f.Value <= MaxValue);
			Value = f.Value;
		}

		public override string ValueAsString
		{
			// The round-trip format keeps enough digits to parse back to the same float, for
			// example 0.1f gives "0.1".
			get { return Value.ToString("R", CultureInfo.InvariantCulture); }
		}

		public override void InitializeFromDefinition(MaterialCommonDefinitions.AttributeDefinition attrDef)
		{
			base.InitializeFromDefinition(attrDef);

			// Parsed with the invariant culture, like the limit parsing below, and
			// throws on bad text.
			Value = float.Parse(attrDef.Value, NumberStyles.Float, CultureInfo.InvariantCulture);

			// A missing limit gets a wide default, -1e20 or 1e20. A present but unparsable one
			// leaves the property unchanged, which is 0 on a new instance.
			if( attrDef.Params.ContainsKey( "MinValue" ) )
			{
				float minValue;

				if (float.TryParse(attrDef.Params["MinValue"], NumberStyles.Float, CultureInfo.InvariantCulture, out minValue))
				{
					MinValue = minValue;
				}
			}
			else
				MinValue = -1e20f;

			if( attrDef.Params.ContainsKey( "MaxValue" ) )
			{
				float maxValue;

				if (float.TryParse(attrDef.Params["MaxValue"], NumberStyles.Float, CultureInfo.InvariantCulture, out maxValue))
				{
					MaxValue = maxValue;
				}
			}
			else
				MaxValue = 1e20f;

			// Precision defaults to 4 when absent; text like "3" parses, and unparsable text
			// leaves the property unchanged.
			if( attrDef.Params.ContainsKey( "Precision" ) )
			{
				int precision;

				if (int.TryParse(attrDef.Params["Precision"], NumberStyles.Float, CultureInfo.InvariantCulture, out precision))
				{
					Precision = precision;
				}
			}
			else
				Precision = 4;
		}

		/// <summary>
		/// Unparsable text is ignored and the old value kept; for example "1,5" fails because
		/// thousands separators are not allowed, and no limit clamping is applied.
		/// </summary>
		public override void SetValueFromString(string strValue)
		{
			float val;

			if (float.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
			{
				Value = val;
			}
		}

		protected override void CloneDataTo(MaterialAttribute attr)
		{
			MaterialFloatAttribute fltAttr = (MaterialFloatAttribute)attr;
			fltAttr.MinValue = MinValue;
			fltAttr.MaxValue = MaxValue;
			fltAttr.Precision = Precision;
			// Value is assigned through the setter, so the copy raises its change notification if
			// the value differs.
			fltAttr.Value    = Value;
		}

		protected override void WriteDataToXml(XmlTextWriter writer, IList<string> errors)
		{
			writer.WriteAttributeString("_class", "ZMaterialFloatAttribute");
			writer.WriteAttributeString("Value", ValueAsString);

			// The value is still written when out of range; the caller learns of it only through
			// the errors list.
			if (Value < MinValue || Value > MaxValue)
				errors.Add("Attribute " + Name + " is invalid. Min/max limits not upheld");
		}
	}
}
