/*
 * Enumeration attributes hold one string chosen from a list of allowed values that is filled from
 * the definition. The Value setter checks membership and raises ValueChanged.
 * InitializeFromDefinition and SetValueFromString assign the field directly, which skips both the
 * check and the event. The allowed values are also written out as nested elements in the XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    /// <summary>
    /// Enumeration in the materialtype file.
    /// e.g. attribute 'Alpha blend mode' for plasma.
    /// </summary>
    public class MaterialEnumAttribute : MaterialAttribute
    {
        /// <summary>
        /// readonly fixes only the reference. The list is still changed through PossibleValues and
        /// by InitializeFromDefinition.
        /// </summary>
        private readonly List<string> possibleValues;
        private string currentValue;

        public MaterialEnumAttribute()
        {
            possibleValues = new List<string>();
        }

        /// <summary>
        /// The possible values as array of strings.
        /// </summary>
        public List<string> PossibleValues
        {
            get
            {
                return possibleValues;
            }
        }

        /// <summary>
        /// The current value as string.
        /// If you try to assign a value not in PossibleValues, the assignment will be ignored.
        /// </summary>
        public string Value
        {
            get
            {
                return currentValue;
            }
            set
            {
                // Contains uses case-sensitive ordinal comparison, so with ["Add", "Blend"] the
                // value "add" is rejected and the old value is kept. An accepted value raises the
                // event even when it equals the current one.
                if (possibleValues.Contains(value))  {
                    currentValue = value;
                    OnValueChanged();
                } else {
                    G2Debug.Fail("RENNOTIX.Tools.MaterialEditorModel.MaterialEnumAttribute: Illegal enum assignment");
                }
            }
        }

        public override void CopyValue(MaterialAttribute source)
        {
            MaterialEnumAttribute mea = (MaterialEnumAttribute)source;
            G2Debug.Assert(possibleValues.Contains(mea.Value));
            this.Value = mea.Value;
        }
        public override string ValueAsString
        {
            get
            {
                return this.currentValue;
            }
        }

        public override void InitializeFromDefinition(MaterialCommonDefinitions.AttributeDefinition attrDef)
        {
            base.InitializeFromDefinition(attrDef);
            // Values are appended. A null list adds nothing, and calling this twice duplicates the
            // entries.
            if (attrDef.PossibleValues != null)
            {
                this.possibleValues.AddRange(attrDef.PossibleValues);
            }
            // The definition's value is stored without checking it against the list.
            this.currentValue = attrDef.Value;
        }
        public override void SetValueFromString(string strValue)
        {
            // No membership check and no ValueChanged here, unlike the Value setter.
            this.currentValue = strValue;
        }
        
        protected override void CloneDataTo(MaterialAttribute attr)
        {
            MaterialEnumAttribute mea = (MaterialEnumAttribute)attr;
            // The list is cleared first, so the clone gets its own copy instead of adding to
            // whatever it already had.
            mea.possibleValues.Clear();
            mea.possibleValues.AddRange(possibleValues);
            mea.currentValue = currentValue;
        }
        
        protected override void WriteDataToXml(System.Xml.XmlTextWriter writer, IList<string> errors)
        {
            writer.WriteAttributeString("_class", "ZMaterialEnumAttribute");
            writer.WriteAttributeString("Value", ValueAsString);

            // WriteToXml calls this before it closes the attribute's Element, so the
            // PossibleValues block is nested inside that Element.
            writer.WriteStartElement("PossibleValues");
            foreach (string possibleValue in PossibleValues)
            {
                writer.WriteStartElement("Element");
                writer.WriteAttributeString("Name", possibleValue);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
