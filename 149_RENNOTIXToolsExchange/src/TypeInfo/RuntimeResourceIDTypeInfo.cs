/*
 * Maps a RuntimeResourceID to two child elements, m_IDHigh and m_IDLow, each holding one 32-bit
 * half as decimal text. On reading it rebuilds the ID from those two children.
 */
#region

using System;
using System.Xml;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

#endregion

namespace RENNOTIX.Tools.Exchange.TypeInfo {
    internal class RuntimeResourceIDTypeInfo : TypeInfoBase {
        public RuntimeResourceIDTypeInfo()
            : base(typeof (global::RENNOTIX.Tools.G2Utility.RuntimeResourceID), "ZRuntimeResourceID") {}

        public override object DeserializeXml(XmlNode node, G2XmlSerializer serializer) {
            // Children are found by name, so their order in the file does not matter when reading.
            XmlNode n = node.SelectSingleNode("m_IDHigh");
            var high = Convert.ToUInt32(n.InnerText);
            n = node.SelectSingleNode("m_IDLow");
            var low = Convert.ToUInt32(n.InnerText);
            return new RuntimeResourceID(high, low);
        }

        public override void SerializeXml(object o, Type type, XmlWriter writer, G2XmlSerializer serializer) {

            G2Debug.Assert(o is RuntimeResourceID);

            var data = o as RuntimeResourceID;
            // Example: IDHigh 1 and IDLow 42 produce an m_IDHigh element with text 1, then an
            // m_IDLow element with text 42, both inside the element already open on the writer.
            writer.WriteStartElement("m_IDHigh");
            writer.WriteString(data.IDHigh.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement("m_IDLow");
            writer.WriteString(data.IDLow.ToString());
            writer.WriteEndElement();
        }
    }
}
