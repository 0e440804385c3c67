/*
 * Gives per-project settings an XML form. A ProjectSetting is written as a "projectsettings"
 * element with a name attribute, holding its Settings and then its SceneMap. ProjectMap keeps
 * ProjectSettings in a list sorted by name and writes them all inside a "projects" element.
 * Reading follows the same layout: child 0 is parsed as Settings and each later child as a
 * SceneMap. An entry without a name is skipped when writing and rejected when reading.
 */
using System;
using System.Xml;
using System.Collections.Generic;
namespace RENNOTIX.Tools.Editor.Services.UserSettingsServices.UserSettingsHelpers
{
    // ProjectSetting. IXmlSerialize based class for serializing settings for specific projects
    // nodes.
    public sealed class ProjectSetting : IXmlSerializable
    {
        #region Member_Variables
        private Settings settings = new Settings();
        private SceneMap scenes = new SceneMap();
        private String name;
        #endregion

        #region Properties
        public String Name { get { return name; } }
        public Settings Settings { get { return settings; } }
        public SceneMap Scenes { get { return scenes; } }
        #endregion

        /// <summary>
        /// A null or empty name leaves the name null, so Serialize writes nothing for it;
        /// ProjectMap.Deserialize starts from "" and lets Deserialize fill the name.
        /// </summary>
        public ProjectSetting(String name)
        {
            if (!(String.IsNullOrEmpty(name)))
                this.name = name;
        }
        public void Serialize(XmlWriter writer)
        {
            if (name != null && name != "")
            {
                // Create node.
                writer.WriteStartElement("projectsettings");
                writer.WriteAttributeString("name", name);

                //Serialize settings and scenes.
                settings.Serialize(writer);
                // Settings must come before scenes, because Deserialize takes child 0 as the
                // settings element.
                scenes.Serialize(writer);

                // End node.
                writer.WriteEndElement();
            }
        }

        public bool Deserialize(XmlNode node)
        {
            if (node.Name == "projectsettings")
            {
                string name = XmlHelper.GetAttribute(node, "name");

                // Return on no name assigned
                if (name == null || name == "")
                    return false;

                // set project name
                this.name = name;

                // The first node should always be settings. If it exists deserialze the settings node
                // then any other nodes into a SceneMap.
                if (node.HasChildNodes)
                {
                    Settings deserialized_settings = new Settings();
                    // When the first child is not a valid "settings" element the current settings
                    // are kept unchanged.
                    if (deserialized_settings.Deserialize(node.ChildNodes[0]))
                        settings = deserialized_settings;

                    // Each later child is parsed into a fresh SceneMap and a valid one replaces
                    // scenes, so only the last one counts; children [settings, scenes A, scenes B]
                    // leave scenes as B.
                    for (int i = 1; i < node.ChildNodes.Count; i++)
                    {
                        SceneMap deserialized_scenes = new SceneMap();
                        if (deserialized_scenes.Deserialize(node.ChildNodes[i]))
                            scenes = deserialized_scenes;
                    }
                }
                // True for any named "projectsettings" element, even when none of its children
                // parsed.
                return true;
            }
            return false;
        }
    }

    // ProjectMap, simple manager class for storing project settings.
    public sealed class ProjectMap : IXmlSerializable
    {
        #region Member_Variables
        private SortedList<String, ProjectSetting> projects = new SortedList<string, ProjectSetting>();
        #endregion

        #region Properties
        // Indexer for retrieving Custom settings data
        public ProjectSetting this[String name]
        {
            get
            {
                // An unknown name gives null rather than an exception.
                if (projects.ContainsKey(name))
                    return projects[name];
                else
                    return null;
            }
        }
        public void Add(String name)
        {
            if (name != null && name != "")
                projects[name] = new ProjectSetting(name);
        }
        public bool Remove(String name)
        {
            return projects.Remove(name);
        }
        public bool Contains(string name)
        {
            return projects.ContainsKey(name);
        }
        public ProjectSetting GetProjectSettings(string name)
        {
            return this[name];
        }
        public System.Collections.Generic.SortedList<String, ProjectSetting> Projects { get { return projects; } }
        #endregion

        #region Member_Methods
        public void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("projects");

            // Projects are written in sorted name order.
            foreach (ProjectSetting node in projects.Values)
                node.Serialize(writer);

            writer.WriteEndElement();
        }

        public bool Deserialize(XmlNode node)
        {
            if (node.Name == "projects")
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Deserialize node and if valid, add to SortedList
                    ProjectSetting newNode = new ProjectSetting("");
                    if (newNode.Deserialize(child))
                        projects.Add(newNode.Name, newNode);
                }

                // Entries already in the map are kept; parsed projects are added alongside them.
                return true;
            }
            return false;
        }
        #endregion


    }
}
