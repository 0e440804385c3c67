/*
 * Settings for one scene, identified by a ResourceID and written as a "scenesettings" element
 * holding a single Settings child. The id is written with ToString and read back by passing the
 * attribute text to the ResourceID constructor.
 */
using System;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
namespace RENNOTIX.Tools.Editor.Services.UserSettingsServices.UserSettingsHelpers
{
    // SceneSettings. IXMLSerialize based class for serializing settings.
    public sealed class SceneSettings : IXmlSerializable
    {
        #region Member_Variables
        private Settings settings = new Settings();
        ResourceID id;
        #endregion

        #region Properties
        // Access to the settings
        public Settings Settings { get { return settings; } }

        // Gets the resource id of this scene settings.
        public ResourceID Id { get { return id; } }
        #endregion

        #region Constructors
        public SceneSettings(ResourceID id)
        {
            this.id = id;
        }

        /// <summary>
        /// Leaves id at its default; SceneMap.Deserialize uses this before reading the id from XML.
        /// </summary>
        public SceneSettings() { }
        #endregion

        #region Member_Methods
        public void Serialize(XmlWriter writer)
        {
            // Scenes with an empty id write nothing, which keeps the Empty entry seeded by
            // SceneMap out of the file.
            if (!ResourceIDExtension.IsNullOrEmpty(id))
            {
                // Create node.
                writer.WriteStartElement("scenesettings");
                writer.WriteAttributeString("id", id.ToString());
                settings.Serialize(writer);

                // End node.
                writer.WriteEndElement();
            }
        }

        public bool Deserialize(XmlNode node)
        {
            if (node.Name == "scenesettings")
            {
                String id = XmlHelper.GetAttribute(node, "id");

                // Do nothing on empty name.
                if (String.IsNullOrEmpty(id))
                    return false;

                // Set Id.
                this.id = new ResourceID(id);

                // Deserialize child settings object.

                if (node.HasChildNodes)
                {
                    // Only the first child is read and its result is not checked, so an invalid
                    // first child still replaces the old settings with an empty set.
                    settings = new Settings();
                    settings.Deserialize(node.ChildNodes[0]);
                }
                // True once an id was found, whatever the children held.
                return true;
            }
            return false;
        }
        #endregion
    }
}
