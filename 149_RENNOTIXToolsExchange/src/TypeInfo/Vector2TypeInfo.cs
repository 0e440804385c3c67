/*
 * Converts a Vector2 to one text value of two comma-separated floats in invariant culture, and
 * parses it back accepting commas or spaces between the numbers.
 */
#region

using System;
using System.Globalization;
using System.Xml;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

#endregion

namespace RENNOTIX.Tools.Exchange.TypeInfo {
    internal class Vector2TypeInfo : TypeInfoBase {
        public Vector2TypeInfo()
            : base(typeof (global::RENNOTIX.Tools.G2Utility.Vector2), "SVector2") {}

        public override bool CanDeserializeFromNode(XmlNode node) {
            // Accepts only a node with exactly one child that has no children itself, such as a
            // lone text node, so an element with nested elements is rejected.
            var result = (node.ChildNodes.Count == 1) && (!node.FirstChild.HasChildNodes);
            return result;
        }

        public override object DeserializeXml(XmlNode node, G2XmlSerializer serializer) {
            var delimiters = new[] {' ', ','};
            // Example: the text "1.5, -2" splits on both delimiters with empty entries dropped
            // into "1.5" and "-2", giving x 1.5 and y -2.
            var split = node.InnerText.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            G2Debug.Assert(split.Length == 2);
            Vector2 result;
            result.x = Convert.ToSingle(split[0], CultureInfo.InvariantCulture);
            result.y = Convert.ToSingle(split[1], CultureInfo.InvariantCulture);
            return result;
        }

        public override void SerializeXml(object o, Type type, XmlWriter writer, G2XmlSerializer serializer) {
            var data = (Vector2) o;
            // Invariant-culture formatting must match the culture used by Convert.ToSingle when
            // reading back.
            var temp = string.Format(CultureInfo.InvariantCulture, "{0},{1}", data.x, data.y);
            writer.WriteString(temp);
        }
    }
}
