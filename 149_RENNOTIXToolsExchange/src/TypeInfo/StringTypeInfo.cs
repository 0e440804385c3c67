/*
 * Writes strings as element text after checking that every character is legal in XML, and reads
 * them back as the element's inner text.
 */
#region

using System;
using System.Xml;
using RENNOTIX.Tools.Base;

#endregion

namespace RENNOTIX.Tools.Exchange.TypeInfo {
    internal class StringTypeInfo : TypeInfoBase {
        public StringTypeInfo() : base(typeof (string), "ZString") {}

        public override object DeserializeXml(XmlNode node, G2XmlSerializer serializer) {
            // An empty element yields an empty string, not null.
            return node.InnerText;
        }

        public override void SerializeXml(object o, Type type, XmlWriter writer, G2XmlSerializer serializer) {
            // check for invalid characters
            try {
                XmlConvert.VerifyXmlChars((string) o);
            }
            catch (XmlException exception) {
                // The error is traced under the serializer's type name and raised as a debug
                // failure. It is then rethrown with its original stack, so nothing is written for
                // the invalid string.
                var msg = string.Format(
                    "Failed serializing \"{0}\": {1}", 
                    o, 
                    exception.Message);
                Trace.TraceSink.TraceError(typeof (G2XmlSerializer).Name, msg);
                G2Debug.Fail(msg);

                throw;
            }

            // write string
            writer.WriteString((string) o);
        }
    }
}
