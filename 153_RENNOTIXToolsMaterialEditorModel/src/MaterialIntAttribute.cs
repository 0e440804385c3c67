/*
 * Integer counterpart of the float attribute: it holds a value with optional bounds, raises
 * OnValueChanged only when the value really changes, and supports copying, cloning, string parsing
 * and XML output. Unlike the float version, parsing and formatting use the current culture because
 * no culture is passed. Missing bounds default to the full int range, so the save-time range check
 * can only fail when the definition supplies limits.
 */
using System.Xml;
using System.Collections.Generic;

namespace RENNOTIX.Tools.MaterialEditorModel
{
	using Base = RENNOTIX.Tools.Base;
	
	public class MaterialIntAttribute : MaterialAttribute
	{
		private int value;

		public int Value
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

        public int MinValue
        {
            get;
            set ;
        }
        public int MaxValue
        {
            get;
            set;
        }

        public override void CopyValue(MaterialAttribute source)
        {
            MaterialIntAttribute i = (MaterialIntAttribute)source;
            // Debug-only check of the incoming value against this instance's bounds.
            Base.G2Debug.Assert(i.Value >= this.MinValue && i.Value <= this.MaxValue);
            this.Value = i.Value;
        }

        public override string ValueAsString
        {
            get { return Value.ToString(); }
        }

		public override void InitializeFromDefinition(MaterialCommonDefinitions.AttributeDefinition attrDef)
		{
			base.InitializeFromDefinition(attrDef);

			// Throws on text that is not an integer, for example "1.5", or out of range, for
			// example "3000000000".
			Value    = int.Parse(attrDef.Value);

			// When MinValue or MaxValue is present but unparsable, the property keeps its current
			// value, which is 0 on a new instance.
			if( attrDef.Params.ContainsKey( "MinValue" ) )
			{
				int minValue;

				if (int.TryParse(attrDef.Params["MinValue"], out minValue))
				{
					MinValue = minValue;
				}
			}
			else
				MinValue = int.MinValue;

			if( attrDef.Params.ContainsKey( "MaxValue" ) )
			{
				int maxValue;

				if (int.TryParse(attrDef.Params["MaxValue"], out maxValue))
				{
					MaxValue = maxValue;
				}
			}
			else
				MaxValue = int.MaxValue;
		}

		public override void SetValueFromString(string strValue)
		{
			int val;

			// Invalid text is ignored and no bounds are applied.
			if (int.TryParse(strValue, out val))
			{
				Value = val;
			}
		}

		protected override void CloneDataTo(MaterialAttribute attr)
		{
			MaterialIntAttribute intAttr = (MaterialIntAttribute)attr;
			intAttr.MinValue = MinValue;
			intAttr.MaxValue = MaxValue;
			intAttr.Value    = Value;
		}

		protected override void WriteDataToXml(XmlTextWriter writer, IList<string> errors)
		{
			writer.WriteAttributeString("_class", "ZMaterialIntAttribute");
			writer.WriteAttributeString("Value", ValueAsString);
			// The value is written before the bounds check, so an out-of-range value is saved and
			// reported.
			if (Value < MinValue || Value > MaxValue)
				errors.Add("Attribute " + Name + " is invalid. Min/max limits not upheld");
		}

		public MaterialIntAttribute()
		{
		}
	}
}
