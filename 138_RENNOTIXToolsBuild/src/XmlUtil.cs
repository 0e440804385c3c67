/*
 * Reads attribute values and child-element text from XmlNode objects, with defaults for absent
 * optional values.
 */
using System.Xml;

namespace RENNOTIX.Tools.Build
{
    static class XmlUtil
    {
        public static string GetOptionalAttribute(XmlNode node, string attrName, string defaultValue)
        {
            // The attribute indexer yields null for a missing name, which selects the default.
            XmlAttribute attr = node.Attributes[attrName];

            if (attr != null)
            {
                return attr.Value;
            }
            else
            {
                return defaultValue;
            }
        }

        public static string GetRequiredAttribute(XmlNode node, string attrName)
        {
            // A missing attribute makes the indexer yield null, so reading Value throws
            // NullReferenceException.
            return node.Attributes[attrName].Value;
        }

        public static string ReadNode(XmlNode node, string subNode)
        {
            // subNode is an XPath expression; the first match's InnerText, including all
            // descendant text, is returned.
            XmlNode subNodeObj = node.SelectSingleNode(subNode);

            if (subNodeObj != null)
            {
                return subNodeObj.InnerText;
            }

            return "";
        }
    }
}
