/*
 * Extension helpers that find an entity's direct Property children whose Name attribute equals the
 * given name exactly, with case counting. They either remove all such children or return the text
 * of the first one.
 */
using System.Linq;
using System.Xml;

namespace RENNOTIX.Tools.EntityModel
{
    public static class SceneUpgraderUtil_XmlExtensions
    {
        private const string PROPERTY_NAME = "Property";

        public static void RemoveProperty(this XmlNode entityNode, string propertyName)
        {
            // node.Name includes any prefix, so only children written exactly as "Property" count.
            var entityProperties = entityNode.ChildNodes.OfType<XmlNode>()
                .Where(IsPropertyNode);

            var entityProperty = entityProperties
                .Where(node => node.GetValueByNameAttribute(propertyName) != null);
            foreach (var p in entityProperty)
            {
                var parent = p.ParentNode;
                if (parent != null)
                    parent.RemoveChild(p);
            }
        }

        public static string EntityGetPropertyValue(this XmlNode entityNode, string propertyName)
        {
            var entityProperties = entityNode.ChildNodes.OfType<XmlNode>()
                .Where(IsPropertyNode);

            var values = entityProperties.Select(node => node.GetValueByNameAttribute(propertyName));
            // Returns null when no property has the name. A matching but empty property yields an
            // empty string, not null.
            var firstProperty = values.FirstOrDefault(attribute => attribute != null);

            return firstProperty;
        }

        private static string GetValueByNameAttribute(this XmlNode node, string attributeName)
        {
            if (node.Attributes == null)
                return null;

            var typeAttribute = node.Attributes.OfType<XmlAttribute>().FirstOrDefault(
                a => a.Name == "Name" && a.Value == attributeName);
            // InnerText covers the whole element, including text of any nested children.
            if (typeAttribute != null)
                return node.InnerText;

            return null;
        }

        private static bool IsPropertyNode(this XmlNode node)
        {
            return node.Name == PROPERTY_NAME;
        }
    }
}
