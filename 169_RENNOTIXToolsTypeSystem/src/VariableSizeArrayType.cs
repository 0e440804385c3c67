/*
 * Defines a variable-size array data type. Its values are SerializedValue objects whose content is
 * a run of i elements, each wrapping one item's content. The element type's resource ID is
 * resolved through a caller-supplied TypeGetter, and the element type is asserted to store its
 * values as SerializedValue too. FromList joins items into this form. ToList splits it back,
 * sending nested structures and arrays through their own round trip.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.TypeSystem
{
    [G2TypeAttribute("ZVariableSizeArrayType" )]
    [Serializable]
    public class VariableSizeArrayType : DynamicType
    {
        /// <summary>
        /// Resolved through the TypeGetter by the two-argument overloads on every call.
        /// </summary>
        private readonly ResourceID elementTypeID;

        public VariableSizeArrayType(string name, ResourceID elementTypeID) : base(name)
        {
            this.elementTypeID = elementTypeID;
        }

        public VariableSizeArrayType() : base()
        {
        }

		public ResourceID GetElementTypeID() { return this.elementTypeID; }

        public override Type CLRType
        {
            get { return typeof(SerializedValue); }
        }

        public override object DefaultValue
        {
            // Empty content means zero items, and ToList then returns an empty list.
            get { return new SerializedValue(Name, ""); }
        }

        public override object FromString(string str)
        {
            return new SerializedValue(Name,str);
        }

        public override string ObjectToString(object o)
        {
            return ((SerializedValue)o).Content;
        }

        public override bool IsValueValid(object o)
        {
            return o != null && o.GetType() == typeof(SerializedValue);
        }

        public SerializedValue FromList(List<object> obj, TypeGetter typeGetter)
        {
            return FromList(obj, typeGetter, typeGetter(elementTypeID));
        }
        
        public SerializedValue FromList(List<object> obj, TypeGetter typeGetter, DynamicType elementType)
        {
            // Both the element type and every item must use SerializedValue, because only their
            // Content strings are joined.
            G2Debug.Assert(elementType.CLRType == typeof(SerializedValue));
            StringBuilder concatenatedString = new StringBuilder();
            for (int i = 0; i < obj.Count; i++)
            {
                object currentObj = obj[i];
                G2Debug.Assert(currentObj.GetType() == elementType.CLRType);
                SerializedValue value = (SerializedValue)currentObj;
                // Content is inserted without escaping, so it must already be valid XML. Items
                // with content "<a>1</a>" and "" give "<i><a>1</a></i><i></i>".
                concatenatedString.AppendFormat("<i>{0}</i>", value.Content);
            }
            return new SerializedValue(Name, concatenatedString.ToString());
        }

        public List<object> ToList(SerializedValue value, TypeGetter typeGetter)
        {
            return ToList(value, typeGetter, typeGetter(elementTypeID));
        }
        public List<object> ToList(SerializedValue value, TypeGetter typeGetter, DynamicType elementType)
        {
            G2Debug.Assert(elementType.CLRType == typeof(SerializedValue));
            List<object> result = new List<object>();

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // Wraps the sibling i elements in one root so LoadXml accepts them. With no resolver,
            // external resources are not fetched.
            doc.LoadXml("<Doc>" + value.Content + "</Doc>");

            G2Debug.Assert(doc.ChildNodes.Count == 1);
            XmlNode docNode = doc.SelectSingleNode("Doc");
            G2Debug.Assert(docNode != null);
            // Each child node of the wrapper becomes one list item, using its inner XML as the
            // element content. The tag name is not checked.
            foreach (XmlNode node in docNode.ChildNodes)
            {
               SerializedValue elementValue = (SerializedValue)elementType.FromString(node.InnerXml);

                // A structure element goes through ToDictionary and then FromDictionary, filling
                // any missing members with defaults. An array element is rebuilt through ToList
                // and then FromList.
                if (elementType is StructureType)
                {
                    StructureType structType = elementType as StructureType;
                    Dictionary<string, object> subValue = structType.ToDictionary(elementValue, typeGetter);
                    elementValue = structType.FromDictionary(subValue, typeGetter);
                }
                else if (elementType is VariableSizeArrayType)
                {
                    VariableSizeArrayType arrayType = elementType as VariableSizeArrayType;
                    List<object> subValue = arrayType.ToList(elementValue, typeGetter);
                    elementValue = arrayType.FromList(subValue, typeGetter);
                }
                result.Add(elementValue);
            }
            return result;
        }
    }
}
