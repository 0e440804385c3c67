/*
 * Writes a Type as the type name registered in TypeManager and, on reading, looks that name up
 * again to return the matching Type.
 */
#region

using System;
using System.Xml;

#endregion

namespace RENNOTIX.Tools.Exchange.TypeInfo {
    internal class TypeTypeInfo : TypeInfoBase {
        public TypeTypeInfo() : base(typeof (Type), "TypeID") {}

        public override object DeserializeXml(XmlNode node, G2XmlSerializer serializer) {
            // The text is a TypeManager name, not a CLR assembly-qualified name.
            var ti = TypeManager.Instance.GetTypeInfo(node.InnerText);
            return ti.Type;
        }

        public override void SerializeXml(object o, Type type, XmlWriter writer, G2XmlSerializer serializer) {

            var ti = TypeManager.Instance.GetTypeInfo((Type) o);
            writer.WriteString(ti.TypeName);
        }
    }
}
