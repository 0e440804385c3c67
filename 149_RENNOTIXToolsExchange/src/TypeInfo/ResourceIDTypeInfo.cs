/*
 * Converts ResourceID values to and from XML element text. Writing emits the value's string form,
 * and reading builds a ResourceID from the element's inner text through CreateUniqueFromURI.
 */
#region

using System;
using System.Xml;
using RENNOTIX.Tools.G2Utility;

#endregion

namespace RENNOTIX.Tools.Exchange.TypeInfo {
    internal class ResourceIDTypeInfo : TypeInfoBase {
        public ResourceIDTypeInfo()
            : base(typeof (global::RENNOTIX.Tools.G2Utility.ResourceID), "ZResourceID") {}

        public override object DeserializeXml(XmlNode node, G2XmlSerializer serializer) {
            // The round trip relies on ToString producing text that CreateUniqueFromURI accepts.
            return ResourceID.CreateUniqueFromURI(node.InnerText);
        }

        public override void SerializeXml(object o, Type type, XmlWriter writer, G2XmlSerializer serializer) {
            var data = o as ResourceID;
            writer.WriteString(data.ToString());
        }
    }
}
