/*
 * A boolean attribute that is written as "1" or "0", and the setter raises ValueChanged only when
 * the value actually changes.
 */
using System.Collections.Generic;
using System.Xml;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public class MaterialBoolAttribute : MaterialAttribute
    {
        private bool value = false;
        public MaterialBoolAttribute()
        {
        }

        public bool Value 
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

        public override void CopyValue(MaterialAttribute source)
        {
            MaterialBoolAttribute mba = (MaterialBoolAttribute)source;
            Value = mba.Value;
        }
        public override string ValueAsString
        {
            get
            {
                return Value ? "1" : "0";
            }
        }
		public override void InitializeFromDefinition(MaterialCommonDefinitions.AttributeDefinition attrDef)
        {
            base.InitializeFromDefinition(attrDef);
            // From a definition, only exactly "1" counts as true.
            Value = attrDef.Value == "1";
        }
        public override void SetValueFromString(string strValue)
        {
            // Anything other than "0" counts as true here, so "false" and "" both give true, while
            // the same text from a definition gives false.
            Value = strValue != "0";
        }

        protected override void CloneDataTo(MaterialAttribute attr) {
            MaterialBoolAttribute mba = (MaterialBoolAttribute)attr;
            mba.Value = Value;
        }
        protected override void WriteDataToXml(System.Xml.XmlTextWriter writer, IList<string> errors)
        {
            // The _class tag names the type that the XML reader expects.
            writer.WriteAttributeString("_class", "ZMaterialBoolAttribute");
            writer.WriteAttributeString("Value", ValueAsString);
        }
    }
}
