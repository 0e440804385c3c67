/*
 * Defines a structure data type whose values are SerializedValue objects holding an XML fragment
 * with one element per member. A map from member names to PropertyInfo gives each member's type
 * resource ID. A caller-supplied TypeGetter turns that ID into a DynamicType. ToDictionary builds
 * a map from member names to values in layers: the member types' defaults first, then the parsed
 * structure default string, then the parsed given value. FromDictionary writes such a map back
 * into a fragment. Nested structure and variable-size array members are handled by recursing
 * through these same two conversions.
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
    [G2TypeAttribute("ZStructureType" )]
    [Serializable]
    public class StructureType : DynamicType
    {
        /// <summary>
        /// Keys are member names. Each PropertyInfo's DataTypeID is the resource ID the TypeGetter
        /// resolves.
        /// </summary>
        private Dictionary<string, PropertyInfo> m_memberPropertyInfos;
        /// <summary>
        /// XML fragment content used as the structure's default. ToDictionary parses it as the
        /// middle layer.
        /// </summary>
        private string m_sDefaultValue;
        

        public StructureType(string name, Dictionary<string, PropertyInfo> properties, string defaultValueAsString) : base(name)
        {
			// The dictionary is copied, so later edits to the caller's dictionary do not change
			// this type's members.
			m_memberPropertyInfos = new Dictionary<string, PropertyInfo>( properties );
			m_sDefaultValue = defaultValueAsString;
        }

        public StructureType() : base()
        {
        }

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for a name that is not a member.
		/// </summary>
		public ResourceID GetMemberResourceID( string member ) { return m_memberPropertyInfos[ member ].DataTypeID; }
        public PropertyInfo GetMemberPropertyInfo( string member ) { return m_memberPropertyInfos[ member ]; }

		public List<string> MemberNames
		{
			// A new list is built on every call, so callers can change it without touching the
			// member set.
			get { List<string> list = new List<string>(); list.AddRange( m_memberPropertyInfos.Keys );
				      return list; }
		}

		public override Type CLRType
        {
            get { return typeof(SerializedValue); }
        }

        public override object DefaultValue
        {
            // A new SerializedValue is created on every read, so callers never share a default
            // instance.
            get { return new SerializedValue(Name,m_sDefaultValue); }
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
            // The type must match exactly, so a subclass of SerializedValue is rejected.
            return o != null && o.GetType() == typeof(SerializedValue);
        }

        /// <summary>
        /// Only the keys present in the given map are written, in its enumeration order. A key that
        /// is not a member throws in GetMemberResourceID.
        /// </summary>
        public SerializedValue FromDictionary(Dictionary<string, object> obj, TypeGetter typeGetter)
        {
            StringBuilder stringBuilder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            // Fragment conformance lets several sibling member elements be written without a
            // single root element.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            // The using block disposes the writer before the builder is read, so buffered output
            // is written out first.
            using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, settings))
            {
                foreach (KeyValuePair<string, object> pair in obj)
                {
                    string memberName = pair.Key;
                    DynamicType memberType = typeGetter(GetMemberResourceID( memberName ) );
					G2XmlSerializer.DefaultInstance.SerializeWithName( memberType.CLRType, pair.Value, memberName, xmlWriter);
                }
            }
            return new SerializedValue(Name,stringBuilder.ToString());
        }

        /// <summary>
        /// Returns one entry per member, each holding that member type's own DefaultValue.
        /// </summary>
        private Dictionary<string, object> TypeDefaultToDictionary(TypeGetter typeGetter)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            foreach (string memberName in this.MemberNames)
            {
                DynamicType memberType = typeGetter(GetMemberResourceID(memberName));

				result.Add(memberName, memberType.DefaultValue);
            }

            return result;
        }


        /// <summary>
        /// Starts from a copy of the defaults. An override replaces a value with the same key, and
        /// override keys that are not in the defaults are added.
        /// </summary>
        private static Dictionary<string, object> OverrideValues(Dictionary<string, object> overrideValues, Dictionary<string, object> defaultValues)
        {
            Dictionary<string, object> result = new Dictionary<string, object>( defaultValues );
            foreach( KeyValuePair<string, object> pair in overrideValues )
            {
                result[ pair.Key ] = pair.Value;
            }

            return result;
        }


        private Dictionary<string, object> DeserializeValue(SerializedValue value, TypeGetter typeGetter)
        {
            Dictionary<string, object> result = new Dictionary<string,object>();
            // The stored content can hold several sibling elements, and LoadXml needs one root.
            // Empty content becomes an empty Doc element and yields an empty result.
            string xmlStr = "<Doc>" + value.Content + "</Doc>";
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the XML are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(xmlStr);
			XmlNode docNode = doc.SelectSingleNode("Doc");
            G2Debug.Assert(docNode != null);
			foreach (string memberName in this.MemberNames)
            {
                //Retrieve & check the member structure type
                DynamicType memberType = typeGetter(GetMemberResourceID( memberName ) );
                // Members whose type cannot be resolved are skipped.
                if ((memberType != null))
                {
                    XmlNode memberNode = docNode.SelectSingleNode(memberName);
                    // Members missing from the XML are skipped, so the value from the earlier
                    // layer in ToDictionary stays.
                    if(memberNode != null)
                    {
                        object memberValue = null;
                        if (memberType is StructureType)
                        {
                            StructureType memberStructureType = (memberType as StructureType);
                            // A nested structure goes through ToDictionary and then
                            // FromDictionary, so its missing sub-members are filled with their
                            // defaults.
                            Dictionary<string, object> subValue = memberStructureType.ToDictionary(new SerializedValue(memberType.Name,memberNode.InnerXml), typeGetter);
                            memberValue = memberStructureType.FromDictionary(subValue, typeGetter);
                        }
                        else if (memberType is VariableSizeArrayType)
                        {
                            VariableSizeArrayType memberArrayType = (memberType as VariableSizeArrayType);
                            List<object> subValue = memberArrayType.ToList(new SerializedValue(memberType.Name,memberNode.InnerXml), typeGetter);
                            memberValue = memberArrayType.FromList(subValue, typeGetter);
                        }
                        else if (memberType.CLRType == typeof(SerializedValue))
                        {
                            memberValue = new SerializedValue(memberType.Name,memberNode.InnerXml);
                        }
                        else
                        {
							memberValue = G2XmlSerializer.DefaultInstance.DeserializeWithName( memberType.CLRType, memberName, docNode );
                        }
                        // store it
                        if (memberValue != null)
                        {
                            result.Add(memberName, memberValue );
                        }
                    }
                }
            }
            return result;
        }

        public Dictionary<string, object> ToDictionary(SerializedValue value, TypeGetter typeGetter)
        {
			Dictionary<string, object> result = TypeDefaultToDictionary(typeGetter);
            // Later layers win. For example, if member x has a type default of 0, the default
            // string sets x to 5, and the given value has no x element, the result holds x=5.
            result = OverrideValues( DeserializeValue((SerializedValue)DefaultValue,typeGetter), result );
			result = OverrideValues(DeserializeValue(value, typeGetter), result);
            return result;
        }

    }
}
