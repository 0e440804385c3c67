/*
 * Material attributes share a name, a numeric ID, free-form string parameters, child attributes
 * and a serialize flag. Subclasses supply value text conversion, value copying, data cloning and
 * the XML data. The base class handles the shared fields in InitializeFromDefinition, WriteToXml
 * and Clone, and calls the subclass hooks from there. Subclasses call OnValueChanged to raise
 * ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    /// <summary>
    /// Base class for all attributes.
    /// </summary>
    public abstract class MaterialAttribute
    {
        public string Name
        {
            get;
            set;
        }
        public int ID
        {
            get;
            set;
        }
        public IDictionary<string, string> Parameters
        {
            get;
            private set;
        }
        public ICollection<MaterialAttribute> ChildAttributes
        {
            get;
            private set;
        }
        public bool ShouldSerialize
        {
            get;
            set;
        }

        public MaterialAttribute()
        {
            Name = "";
            // -1 marks an attribute whose ID has not been assigned yet.
            ID = -1;

            this.ShouldSerialize = true;
            this.Parameters = new Dictionary<string, string>();
            this.ChildAttributes = new List<MaterialAttribute>();
        }

        public virtual void InitializeFromDefinition(MaterialCommonDefinitions.AttributeDefinition attrDef)
        {
            Name = attrDef.Name;

            CollectionUtil.AddRange(Parameters, attrDef.Params);
        }

        /// <summary>
        /// Copies only the Attribute's value from the source value.
        /// The name and ID of the source will not be copied.
        /// </summary>
        /// <param name="source"></param>
        public abstract void CopyValue(MaterialAttribute source);


        /// <summary>
        /// Event which indicates that the user has changed the attribute value via UI.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// The subclasses call this method to inform about value changes.
        /// </summary>
        protected void OnValueChanged()
        {
            // Copying the delegate to a local keeps it from becoming null if a handler
            // unsubscribes between the check and the call.
            EventHandler handler = ValueChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        public abstract string ValueAsString
        {
            get;
        }
        public abstract void SetValueFromString(string strValue);

        /// <summary>
        /// The output is one Element with _id, Name and one attribute per parameter, followed by
        /// the subclass data. Children are written as sibling Elements after this one is closed,
        /// not nested inside it. A child with ShouldSerialize false is skipped together with all of
        /// its descendants.
        /// </summary>
        public void WriteToXml(XmlTextWriter writer, IList<string> errors)
        {
            writer.WriteStartElement("Element");
            writer.WriteAttributeString("_id", ID.ToString());
            writer.WriteAttributeString("Name", Name);

            foreach (KeyValuePair<string, string> keyValue in Parameters)
            {
                writer.WriteAttributeString(keyValue.Key, keyValue.Value);
            }

            WriteDataToXml(writer, errors);

            writer.WriteEndElement();

            foreach (MaterialAttribute childAttribute in ChildAttributes)
            {
                if (childAttribute.ShouldSerialize)
                {
                    childAttribute.WriteToXml(writer, errors);
                }
            }
        }
        protected abstract void WriteDataToXml(XmlTextWriter writer, IList<string> errors);

        /// <summary>
        /// The subclass needs a public parameterless constructor. ChildAttributes and
        /// ShouldSerialize are not copied, so the clone has no children and the flag is true.
        /// </summary>
        public MaterialAttribute Clone()
        {
            MaterialAttribute cloneAttr = (MaterialAttribute)Activator.CreateInstance(GetType());
            cloneAttr.ID = ID;
            cloneAttr.Name = Name;
            CollectionUtil.AddRange(cloneAttr.Parameters, Parameters);

            CloneDataTo(cloneAttr);
            return cloneAttr;
        }

        protected abstract void CloneDataTo(MaterialAttribute attr);

        /// <summary>
        /// Examples: "" and "_" are false, "2d" is false because it starts with a digit, "a-b" is
        /// false, "__" and "Base/Color" are true. char.IsLetterOrDigit accepts non-ASCII letters as
        /// well.
        /// </summary>
        public static bool IsNameValid(string name)
        {
            if (EnumerableUtil.IsNullOrEmpty(name))
            {
                return false;
            }
            // Only letters, digits, '_', '/' or \ allowed as attribute name
            if (name == "_")
            {
                return false;
            }
            if (char.IsDigit(name[0]))
            {
                return false;
            }

            foreach (char ch in name)
            {
                if (!char.IsLetterOrDigit(ch)
                  && ch != '_'
                  && ch != '/'
                  && ch != '\\')
                    return false;
            }
            return true;
        }
    }
}
