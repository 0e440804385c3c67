/*
 * Turns expression trees into XML and back. Each node is wrapped in an element named after its
 * class, and the node writes its own content inside it. Reading looks that name up in one of two
 * tables, creates the node and lets it read its content, so only classes listed there can be read
 * back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using RENNOTIX.Tools.SceneSearchEngine.Exceptions;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    /// <summary>
    /// Writes an expression node as an element named after its class holding the node's own XML,
    /// and reads it back by that name.
    /// </summary>
    public static class EntitySearchExpressionHelper
    {
        /// <summary>
        /// Keys are the class names that WriteNode uses as element names; a new expression class
        /// needs an entry here or in the table below to be readable.
        /// </summary>
        private static readonly Dictionary<string, Type> expressionTypes = new Dictionary<string, Type>
        {
            { typeof(ComparisonExpression).Name, typeof(ComparisonExpression) },
            { typeof(LogicalExpression).Name, typeof(LogicalExpression) },
        };

        private static readonly Dictionary<string, Type> valueExpressionTypes = new Dictionary<string, Type>
        {
            { typeof(ComparisonValueExpression).Name, typeof(ComparisonValueExpression) },
            { typeof(LogicalValueExpression).Name, typeof(LogicalValueExpression) },
        };

        public static IEntitySearchExpression ReadExpressionXml(XmlReader reader)
        {
            return (IEntitySearchExpression)ReadNode(reader, expressionTypes);
        }

        public static void WriteExpressionXml(XmlWriter writer, IEntitySearchExpression expression)
        {
            WriteNode(writer, expression);
        }

        public static IValueExpression ReadValueExpressionXml(XmlReader reader)
        {
            return (IValueExpression)ReadNode(reader, valueExpressionTypes);
        }

        public static void WriteValueExpressionXml(XmlWriter writer, IValueExpression expression)
        {
            WriteNode(writer, expression);
        }

        private static System.Xml.Serialization.IXmlSerializable ReadNode(XmlReader reader, Dictionary<string, Type> types)
        {
            reader.MoveToContent();
            Type type;
            // The wrong element, or a class listed only in the other table, ends here with an
            // exception.
            if (reader.NodeType != XmlNodeType.Element || !types.TryGetValue(reader.LocalName, out type))
            {
                throw new InvalidExpressionException(string.Format("Unknown search expression element '{0}'", reader.LocalName));
            }
            // The true argument allows a non-public parameterless constructor, such as
            // ComparisonValueExpression's private one.
            var node = (System.Xml.Serialization.IXmlSerializable)Activator.CreateInstance(type, true);
            // The wrapper element is read here and closed below, so the node's ReadXml sees only
            // its own content.
            reader.ReadStartElement();
            node.ReadXml(reader);
            reader.ReadEndElement();
            return node;
        }

        private static void WriteNode(XmlWriter writer, System.Xml.Serialization.IXmlSerializable node)
        {
            writer.WriteStartElement(node.GetType().Name);
            node.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
