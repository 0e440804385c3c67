/*
 * A flat store that maps setting names to string data, each held in a SettingsNode and kept in a
 * list sorted by name. It is written as a "settings" element with one "settingsnode" child per
 * entry and read back the same way. The indexer returns null for a missing name, and assigning
 * through it creates a new node through Add.
 */
using System.Collections.Generic;
using System.Xml;
namespace RENNOTIX.Tools.Editor.Services.UserSettingsServices.UserSettingsHelpers
{
    // Settings. IXMLSerialize based class for serializing settings.
    public sealed class Settings : IXmlSerializable
    {
        #region Member_Variables
        // Collection of all nodes.
        private System.Collections.Generic.SortedList<string, SettingsNode> nodes = new System.Collections.Generic.SortedList<string, SettingsNode>();
        #endregion

        #region Properties
        // Collection of nodes
        public System.Collections.Generic.SortedList<string, SettingsNode> Nodes
        {
            get { return nodes; }
        }

        // Indexer for accessing node data
        public string this[string name]
        {
            get
            {

                SettingsNode node = GetNode(name);

                if (node != null)
                    return node.Data;
                else
                    return null;
            }
            // Assigning replaces any existing node; a null or empty name is silently ignored.
            set { Add(name, value); }
        }
        #endregion

        #region Member_Methods
        public void Add(string name, string data)
        {
            // Null data is stored as "" because SettingsNode.Data converts null.
            if (name != null && name != "")
                nodes[name] = new SettingsNode(name, data);
        }
        public bool Remove(string name)
        {
            return nodes.Remove(name);
        }
        public bool Contains(string name)
        {
            return nodes.ContainsKey(name);
        }
        public SettingsNode GetNode(string name)
        {
            // Returns null for a missing name instead of throwing.
            if (Contains(name))
                return nodes[name];
            else
                return null;
        }

        public void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("settings");

            // Nodes are written in sorted name order; a node with empty data becomes an empty
            // element.
            foreach (SettingsNode node in nodes.Values)
                node.Serialize(writer);

            writer.WriteEndElement();
        }

        public bool Deserialize(XmlNode node)
        {
            if (node.Name == "settings")
            {
                if (node.HasChildNodes)
                {
                    SettingsNode newNode;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        // Deserialize node and if valid, add to SortedList
                        newNode = new SettingsNode("", "");
                        // A repeated name makes SortedList.Add throw ArgumentException; a node
                        // without a name attribute keeps "" as its key, so a second such node
                        // throws as well.
                        if (newNode.Deserialize(child))
                            nodes.Add(newNode.Name, newNode);
                    }
                }
                // True even with no children; nodes already present are kept.
                return true;
            }
            return false;
        }
        #endregion
    }
}
