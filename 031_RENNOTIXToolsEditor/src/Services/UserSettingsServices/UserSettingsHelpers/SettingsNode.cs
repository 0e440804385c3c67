using System;
using System.Linq;
using System.Xml;
namespace RENNOTIX.Tools.Editor.Services.UserSettingsServices.UserSettingsHelpers
{
    // Helper methods for handling XML
    internal static class XmlHelper
    {
        // GetAttribute - Grabs the inner text of the named attribute, or null if it is missing
        public static string GetAttribute(XmlNode node, string name)
        {

            // Matching is exact and case-sensitive; the first attribute with that name wins.
            foreach (XmlAttribute att in node.Attributes)
                if (att.Name == name)
                    return att.InnerText;

            return null;
        }
    }
    // Settings Node is a simple node made up of a name and data. The data is very
    // flexible and can contain a variety of types, but is all stored internally as string data.
    // Settings Node is actually build and driven from the Settings class it owns the majority
    // of member methods for the Settings node
    public sealed class SettingsNode : IXmlSerializable
    {
        #region Member_Variables
        private string name = "";
        private string data;
        #endregion

        #region Properties
        // Name. Name of this setting option. Get only because its setup via SetName
        public string Name { get { return name; } }

        // Data of the node
        public string Data
        {
            get
            {
                return data;
            }
            set
            {
                // Null is stored as an empty string, so Data is never null after assignment.
                if (value == null)
                    data = "";
                else
                    data = value;
            }
        }
        #endregion

        #region Constructors
        public SettingsNode(string name, string data)
        {
            SetName(name);
            Data = data;
        }
        #endregion

        #region Member_Methods
        // Serializes this class into a string.
        public void Serialize(XmlWriter writer)
        {
            if (name != null && name != "")
            {
                writer.WriteStartElement("settingsnode");
                writer.WriteAttributeString("name", name);
                // Data is written raw, not escaped, so it must already be well-formed XML content;
                // Deserialize reads it back through InnerXml.
                if (data != null && data != "")
                    writer.WriteRaw(data);
                writer.WriteEndElement();
            }
        }

        // Deserializes this node from the string given by the XmlNode
        public bool Deserialize(XmlNode node)
        {
            if (node.Name == "settingsnode")
            {
                // Set the name using XML serialization->
                String name = XmlHelper.GetAttribute(node, "name");
                String type = XmlHelper.GetAttribute(node, "type");
                // A missing or empty name keeps the previous name, so a node read from "" stays
                // nameless.
                SetName(name);
                // Set the data using XML serialization.
                Data = node.InnerXml;
                return true;
            }
            return false;
        }
        // SetName called only when needed.
        private void SetName(string name)
        {
            // Null or empty names are ignored rather than replacing the current name.
            if (name != null && name != "")
                this.name = name;

        }
        #endregion


    }
}
