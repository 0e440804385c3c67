/*
 * Converts ResourceVersionID values to and from XML element text. It writes the value's string
 * form as plain text and parses it back with ResourceVersionID.FromString.
 */
#region

using System;
using System.Xml;
using RENNOTIX.Tools.G2Utility;

#endregion

namespace RENNOTIX.Tools.Exchange.TypeInfo {
    internal class ResourceVersionIDTypeInfo : TypeInfoBase {
        public ResourceVersionIDTypeInfo()
            : base(typeof (global::RENNOTIX.Tools.G2Utility.ResourceVersionID), "ResourceVersionID") {}

        public override object DeserializeXml(XmlNode node, G2XmlSerializer serializer) {
            // InnerText joins the text of all descendants, so the element is expected to hold just
            // the string written by SerializeXml.
            return ResourceVersionID.FromString(node.InnerText);
        }

        public override void SerializeXml(object o, Type type, XmlWriter writer, G2XmlSerializer serializer) {
            var data = o as ResourceVersionID;
            writer.WriteString(data.ToString());
        }
    }
}
