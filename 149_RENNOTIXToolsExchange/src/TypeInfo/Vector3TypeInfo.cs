/*
 * Converts a Vector3 to one text value of three comma-separated invariant-culture floats and back;
 * reading also accepts spaces as separators.
 */
#region

using System;
using System.Globalization;
using System.Xml;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

#endregion

namespace RENNOTIX.Tools.Exchange.TypeInfo {
    internal class Vector3TypeInfo : TypeInfoBase {
        public Vector3TypeInfo() : base(typeof (global::RENNOTIX.Tools.G2Utility.Vector3), "SVector3") {}

        public override bool CanDeserializeFromNode(XmlNode node) {
            // True only when the node has exactly one child and that child has no children, as
            // with a plain text value; nested elements are rejected.
            var result = (node.ChildNodes.Count == 1) && (!node.FirstChild.HasChildNodes);
            return result;
        }

        public override object DeserializeXml(XmlNode node, G2XmlSerializer serializer) {
            var delimiters = new[] {' ', ','};
            // Example: "1 2.5,3" splits into "1", "2.5" and "3", giving x 1, y 2.5 and z 3, and
            // SerializeXml writes it back as "1,2.5,3".
            var split = node.InnerText.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            G2Debug.Assert(split.Length == 3);
            Vector3 result;
            result.x = Convert.ToSingle(split[0], CultureInfo.InvariantCulture);
            result.y = Convert.ToSingle(split[1], CultureInfo.InvariantCulture);
            result.z = Convert.ToSingle(split[2], CultureInfo.InvariantCulture);
            return result;
        }

        public override void SerializeXml(object o, Type type, XmlWriter writer, G2XmlSerializer serializer) {
            var data = (Vector3) o;
            // Formatting uses the invariant culture, so a comma decimal separator cannot produce extra
            // split parts on reading.
            var temp = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", data.x, data.y, data.z);
            writer.WriteString(temp);
        }
    }
}
