/*
 * Records which entity types have been changed into which others and persists the whole map in
 * user settings. Each source type keeps its own list of destination types, without duplicates.
 * RegisterChange adds entries and saves only when the map grows, GetDestinations reads entries
 * back, and LoadSettings replaces the in-memory map with the stored one. The nested serializer
 * writes the map as Item elements with a Key attribute and nested Value elements.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    public sealed class EntityTypeChangeManager : Singleton<EntityTypeChangeManager>
    {
        /// <summary>
        /// Wraps the map for XML storage. The parameterless constructor starts with an empty map,
        /// while the other holds the caller's dictionary by reference instead of copying it.
        /// </summary>
        public class RegistrySerializer : IXmlSerializable
        {
            private Dictionary<ResourceID, List<ResourceID>> data;

            public RegistrySerializer()
            {
                this.data = new Dictionary<ResourceID, List<ResourceID>>();
            }

            public RegistrySerializer(Dictionary<ResourceID, List<ResourceID>> data)
            {
                this.data = data;
            }

            public Dictionary<ResourceID, List<ResourceID>> Data
            {
                get { return this.data; }
            }

            public XmlSchema GetSchema()
            {
                return null;
            }

            /// <summary>
            /// Expects the reader to be on the wrapper element. An empty wrapper is consumed and
            /// leaves the map empty. Otherwise each Item becomes one key, and Dictionary.Add throws
            /// if two Items share a Key. The final ReadEndElement consumes the wrapper's closing
            /// tag.
            /// </summary>
            public void ReadXml(XmlReader reader)
            {
                this.data.Clear();
                bool isEmptyWrapper = reader.IsEmptyElement;
                reader.Read();
                if (isEmptyWrapper)
                {
                    return;
                }
                while (reader.IsStartElement("Item"))
                {
                    string fromResourceIDString = reader.GetAttribute("Key");

                    List<ResourceID> toResourceIDList = new List<ResourceID>();
                    this.data.Add(new ResourceID(fromResourceIDString), toResourceIDList);

                    reader.ReadStartElement("Item");
                    while (reader.IsStartElement("Value"))
                    {
                        reader.ReadStartElement("Value");
                        string resourceIDString = reader.ReadString();
                        toResourceIDList.Add(new ResourceID(resourceIDString));
                        reader.ReadEndElement();
                    }
                    reader.ReadEndElement();
                }
                reader.ReadEndElement();
            }

            /// <summary>
            /// Writes only the Item children, because with IXmlSerializable the serializer calling
            /// this method writes the enclosing element.
            /// </summary>
            public void WriteXml(XmlWriter writer)
            {
                foreach (KeyValuePair<ResourceID, List<ResourceID>> kvp in this.data)
                {
                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("Key", kvp.Key.ToString());
                    foreach (ResourceID id in kvp.Value)
                    {
                        writer.WriteStartElement("Value");
                        writer.WriteString(id.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Example: registering A to B on an empty map creates A's list, adds B and saves.
        /// Registering A to B again changes nothing and skips the save.
        /// </summary>
        public void RegisterChange(ResourceID fromRes, ResourceID toRes)
        {
            bool changableChanged = false;
            List<ResourceID> temp;
            if (!this.registeredChanges.ContainsKey(fromRes))
            {
                changableChanged = true;
                temp = new List<ResourceID>();
                this.registeredChanges[fromRes] = temp;
            }
            else
            {
                temp = this.registeredChanges[fromRes];
            }

            if (!temp.Contains(toRes))
            {
                temp.Add(toRes);
                changableChanged = true;
            }

            if (changableChanged)
            {
                SaveSettings();
            }
        }

        public IEnumerable<ResourceID> GetDestinations(ResourceID fromRes)
        {
            List<ResourceID> destinations;
            // Returns the stored list itself rather than a copy, or an empty array when the source
            // type has no recorded destinations.
            if (this.registeredChanges.TryGetValue(fromRes, out destinations))
            {
                return destinations;
            }

            return new ResourceID[] { };
        }

        public void LoadSettings()
        {
            IUserSettingsService us = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
            RegistrySerializer deserializedObject;
            // If no setting is stored, the current map stays unchanged.
            if (us.UserSettings.TryGetSetting("EntityPropertyGridService.TypeChangeDictionary", out deserializedObject))
            {
                this.registeredChanges = deserializedObject.Data;
            }
        }

        private void SaveSettings()
        {
            IUserSettingsService us = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
            RegistrySerializer objectToSave = new RegistrySerializer(this.registeredChanges);
            us.UserSettings.SetUserSetting("EntityPropertyGridService.TypeChangeDictionary", objectToSave);
        }
        
        private EntityTypeChangeManager()
        {
            this.registeredChanges = new Dictionary<ResourceID, List<ResourceID>>();
        }

        private Dictionary<ResourceID, List<ResourceID>> registeredChanges;
    }
}
