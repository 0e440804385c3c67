/*
 * Material attribute whose value is a resource identifier, optionally tagged with a resource type.
 * InitializeFromDefinition builds the ID from the definition's Value text and takes the type from
 * the Type parameter when present. Otherwise it takes the text before the first colon of the ID's
 * string form. Copy, clone and string setting all assign through the Value setter, which raises
 * OnValueChanged when the new ID compares unequal to the old one. No range or error checks apply
 * when writing to XML.
 */
using System.Xml;
using System.Collections.Generic;
using MaterialResourceID = RENNOTIX.Tools.G2Utility.ResourceID;

namespace RENNOTIX.Tools.MaterialEditorModel
{
	public class MaterialResourceAttribute : MaterialAttribute
	{
		private const char ResourceTypeSeparator = ':';

		private MaterialResourceID value;

		public MaterialResourceAttribute()
		{
		}

		public MaterialResourceID Value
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

		public string ResourceType
		{
			get;
			set;
		}

		public override void CopyValue(MaterialAttribute source)
		{
			MaterialResourceAttribute resAttr = (MaterialResourceAttribute)source;
			// Only the ID is copied; ResourceType stays as it is on this instance.
			Value = resAttr.Value;
		}

		public override string ValueAsString
		{
			get { return Value.ToString(); }
		}

		public override void InitializeFromDefinition(MaterialCommonDefinitions.AttributeDefinition attrDef)
		{
			base.InitializeFromDefinition(attrDef);

			Value = new MaterialResourceID(attrDef.Value);

			if (attrDef.Params.ContainsKey("Type"))
			{
				ResourceType = attrDef.Params["Type"];
			}
			else
			{
				// backwards compatibility with Emperor's N' Bones
				string[] split = ValueAsString.Split(ResourceTypeSeparator);
				if (split.Length > 1)
				{
					ResourceType = split[0];
				}
			}
		}

		public override void SetValueFromString(string strValue)
		{
			// Any text is accepted here; whatever validation applies is up to the ResourceID
			// constructor.
			Value = new MaterialResourceID(strValue);
		}

		protected override void CloneDataTo(MaterialAttribute attr)
		{
			// Unlike CopyValue, cloning carries ResourceType over as well.
			MaterialResourceAttribute resAttr = (MaterialResourceAttribute)attr;
			resAttr.ResourceType = ResourceType;
			resAttr.Value = Value;
		}

		protected override void WriteDataToXml(XmlTextWriter writer, IList<string> errors)
		{
			writer.WriteAttributeString("_class", "ZMaterialResourceIdentifierAttribute");
			// The errors list is not used; resource attributes add no save-time errors.
			writer.WriteAttributeString("Value", ValueAsString);
		}
	}
}
