/*
 * Holds settings for each scene keyed by ResourceID in a sorted list, written as a "scenes"
 * element with one "scenesettings" child per entry. The constructor seeds an entry for
 * ResourceID.Empty, so a new map is never empty in memory; because SceneSettings.Serialize skips
 * empty ids, that entry never reaches the XML. Reading merges parsed scenes into the existing
 * entries.
 */
using System.Collections.Generic;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
namespace RENNOTIX.Tools.Editor.Services.UserSettingsServices.UserSettingsHelpers
{
    public sealed class SceneMap : IXmlSerializable
    {
        #region Member_Variables
        private readonly SortedList<ResourceID, SceneSettings> scenes = new SortedList<ResourceID, SceneSettings>();
        #endregion
        #region Properties
        // Indexer for accessing a scene with a specific key.
        public SceneSettings this[ResourceID id]
        {
            get
            {
                if (scenes.ContainsKey(id))
                    return scenes[id];
                else
                    return null;
            }
        }
        // == Collection ==
        // Gets access to the underlying sorted list.
        public System.Collections.Generic.SortedList<ResourceID, SceneSettings> Collection { get { return scenes; } }
        #endregion
        // == Constructors ==
        public SceneMap() { scenes[ResourceID.Empty] = new SceneSettings(ResourceID.Empty); }
        public void Add(ResourceID id)
        {
            // Only add valid ids
            if (!ResourceIDExtension.IsNullOrEmpty(id))
                scenes[id] = new SceneSettings(id);
        }
        public bool Remove(ResourceID id)
        {
            return scenes.Remove(id);
        }
        public bool Contains(ResourceID id)
        {
            return scenes.ContainsKey(id);
        }
        public SceneSettings GetSceneSettings(ResourceID id)
        {
            return this[id];
        }

        public void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("scenes");

            foreach (SceneSettings node in scenes.Values)
                node.Serialize(writer);

            writer.WriteEndElement();
        }

        public bool Deserialize(XmlNode node)
        {
            if (node.Name == "scenes")
            {
                if (node.HasChildNodes)
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        // Deserialize node and if valid, add to SortedList
                        SceneSettings newNode = new SceneSettings();
                        if (newNode.Deserialize(child))
                            scenes[newNode.Id] = newNode;

                    }
                }
                // True even for a "scenes" element with no children.
                return true;
            }

            return false;
        }
    }
}
