/*
 * Holds one set of texture pack settings: a value table for each platform in a platform tree, plus
 * an optional parent settings description that it inherits from. Settings are loaded from a
 * packsettings file with Load, or from an XML node with Read, and are saved with Write. When a
 * value is looked up, the code first checks the platform's own node, then the platform's ancestors
 * in the tree, then the parent description. That parent chain ends in a description whose root has
 * no parent. Setting names are lowercased, and any text from the first colon on is dropped, before
 * they are stored or looked up.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Windows.Forms;
using System.IO;

using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;

namespace TextureMonger
{
    public class PackSettingsDescription
    {
        /// <summary>
        /// The description gets its own copy of the platform tree with no values in it, so changes
        /// made here never reach the hierarchy that was passed in or any other description.
        /// </summary>
        public PackSettingsDescription(PackSettingsHierarchy hierarchy)
        {
            this.hierarchy = hierarchy.CreateFromSelf();
        }

        /// <summary>
        /// Builds an empty description whose parent is loaded straight away. A name containing
        /// "assembly" is treated as a resource ID. Any other name is treated as a file name under
        /// the Textures folder.
        /// </summary>
        public static PackSettingsDescription CreateWithParent(PackSettingsHierarchy hierarchy, string parentFilename)
        {
            PackSettingsDescription description = new PackSettingsDescription(hierarchy);
            string resolvedPath;
            if(parentFilename.Contains("assembly"))
            {
                resolvedPath = ResourceDatabase.Instance.ConvertResourceIDToFilePath(new ResourceID(parentFilename));
            }
            else
                resolvedPath = Path.Combine(packsettingsPath, parentFilename);
            // The name is kept as given, not as the resolved path, so that Write can turn it back
            // into a resource ID.
            description.parentFilename = parentFilename;
            description.parent = new PackSettingsDescription(hierarchy);
            description.parent.Load(resolvedPath);
            return description;
        }

        /// <summary>
        /// Creates a copy with its own tree that holds the same values. The parent description is
        /// shared with the original, not copied.
        /// </summary>
        public PackSettingsDescription Clone()
        {
            PackSettingsDescription clone = new PackSettingsDescription(hierarchy);
            // The constructor copies only the tree shape, so the values have to be copied across
            // as a separate step.
            clone.hierarchy.CopyValues(hierarchy);
            clone.parent = parent;
            clone.parentFilename = parentFilename;
            clone.name = name;
            return clone;
        }

        /// <summary>
        /// Reads a packsettings file into this description. If the file names a parent, that parent
        /// is loaded first, and the file loads its own parent in turn, so the whole chain is built.
        /// Any failure, including one from a parent file, is wrapped in a PackSettingsException
        /// that names this file.
        /// </summary>
        private void Load(string filename)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                using (XmlReader reader = XmlReader.Create(filename))
                {
                    doc.Load(reader);
                }
                foreach (XmlNode parentNode in doc.ChildNodes)
                {
                    if(parentNode.Name.ToLower() == "packsettings")
                    {
                        // The name attribute is required here. If it is missing, the exception
                        // that follows is wrapped by the catch below.
                        name = parentNode.Attributes["name"].Value;

                        // An empty parent attribute counts the same as a missing one, so that file
                        // becomes the end of the chain.
                        if (parentNode.Attributes["parent"] != null && parentNode.Attributes["parent"].Value != "")
                        {
                            // try to open the parent file
                            ResourceID parentResourceID = new ResourceID(parentNode.Attributes["parent"].Value);
                            string parentFilepath = ResourceDatabase.Instance.ConvertResourceIDToFilePath(parentResourceID);

                            // create a new description for the parent

                            parent = new PackSettingsDescription(hierarchy.CreateFromSelf());
                            parent.Load(parentFilepath);
                        }
                        // Only platform elements are used. Values for a target that is not in this
                        // tree are skipped without an error.
                        foreach (XmlNode platformElem in parentNode.ChildNodes)
                        {
                            if(platformElem.Name.ToLower() == "platform" && platformElem.ChildNodes != null)
                            {
                                // look up the platform
                                foreach (XmlNode valueNode in platformElem.ChildNodes)
                                {
                                    PackSettingsHierarchyNode platform = hierarchy.FindNamed(platformElem.Attributes["target"].Value);
                                    if(platform != null)
                                    {
                                        Set(platformElem.Attributes["target"].Value, valueNode.Name, valueNode.InnerText);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch(Exception e)
            {
                // The message names the file and the cause, so a user can tell which file in a
                // chain of parents failed.
                throw new PackSettingsException(string.Format("Error while loading {0} :\n{1}", filename, e.Message), e);
            }
        }

        /// <summary>
        /// Starts the search at the named platform's node. For example, "Quality:high" is looked up
        /// as "quality".
        /// </summary>
        public string Get(string platform, string name)
        {
            return Get(platform, name.ToLower().Split(':')[0], hierarchy.FindNamed(platform));
        }

        /// <summary>
        /// Returns the value this platform would get if it had no value of its own. The search
        /// starts at the platform's parent in the tree. For the root platform, it goes to the
        /// parent description, or falls back to the root's own value when there is no parent
        /// description.
        /// </summary>
        public string GetInherited(string platform, string name)
        {

            PackSettingsHierarchyNode node = hierarchy.FindNamed(platform).Parent;
            if(node == null)
            {
                // we need to inherit from a different file
                if(parent != null)
                    return parent.Get(platform, name);
                else
                    node = hierarchy.FindNamed(platform); // if we're the root node then we need to query our own value
            }
            return Get(platform, name.ToLower().Split(':')[0], node);
        }

        /// <summary>
        /// Walks up to the last description in the parent chain and reads the value from it, so the
        /// result is the value from the base file.
        /// </summary>
        public string GetDefault(string platform, string name)
        {
            PackSettingsDescription description = this;
            while (description.parent != null)
            {
                description = description.parent;
            }
            return description.Get(platform, name);
        }

        /// <summary>
        /// A key that is missing and a key that holds null both count as inherited, because Get
        /// moves on to the next level in either case.
        /// </summary>
        public bool IsInherited(string platform, string name)
        {
            // to determine if it's inherited, we're just going to make sure we contain this name and it's not null
            SortedList<string, string> values = hierarchy.FindNamed(platform).Values;
            name = name.ToLower().Split(':')[0];
            return !values.ContainsKey(name) || values[name] == null;
        }

        /// <summary>
        /// Writes the value into this description's own tree only, and never into the parent.
        /// Storing null makes the setting inherited again.
        /// </summary>
        public void Set(string platform, string name, string value)
        {
            SortedList<string, string> values = hierarchy.FindNamed(platform).Values;
            values[name.ToLower().Split(':')[0]] = value;
        }

        /// <summary>
        /// Writes this description's own values under the parent reference. Inherited values are
        /// not written, because the tree writer skips empty entries.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("packsettings");
            // The parent is written as a resource ID: a stored name that is already a resource ID
            // is kept, otherwise one is built under assembly:/Textures/ from the stored file name.
            string parentID = (parentFilename != null && parentFilename.Contains("assembly")) ? parentFilename : "assembly:/Textures/" + parentFilename;
            writer.WriteAttributeString("parent", new ResourceID(parentID).ToString());
            if (hierarchy != null)
                hierarchy.Write(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Loads settings that are stored inside a larger document. First it resolves the parent
        /// file under the Textures folder: a resource ID is reduced to its file name, and any other
        /// value is used as a file name as it is. If that file is not on disk, or no parent is
        /// given, it falls back to default.texture-pack-settings. The chosen parent is loaded
        /// before the platform values are read into this tree.
        /// </summary>
        public void Read(XmlNode node)
        {
            try
            {
                bool parentIsNamed = false;
                if (node.Name.ToLower() != "packsettings")
                    return;

                string parentStr = null;
                // try using the parent node if it exists
                if (node.Attributes["parent"] != null && node.Attributes["parent"].Value != "")
                {
                    parentStr = node.Attributes["parent"].Value;
                    // check if it contains assembly:/ prefix, in which case we don't know the path of the parent
                    if (parentStr.Contains("assembly:/"))
                    {
                        ResourceID resID = new ResourceID(parentStr);
                        parentStr = resID.CharacteristicName;
                        parentFilename = parentStr;
                    }
                    else
                    {
                        parentFilename = node.Attributes["parent"].Value;
                    }
                    parentStr = Path.Combine(packsettingsPath, parentStr);
                    if (File.Exists(parentStr))
                    {
                        // we got it!
                        parentIsNamed = true;
                    }
                    else
                    {
                        // A missing parent file does not stop the read. The user is told, and the
                        // default file is used in its place.
                        MessageBox.Show(string.Format("Could not locate texture-pack-setting file '{0}' on disk. Using default.", parentStr), "Missing file!");
                    }
                }
                // This also replaces a parentFilename set above when that file was not found, so
                // Write later saves a reference to the default file.
                if (!parentIsNamed)
                    parentFilename = "default.texture-pack-settings";
                string parentPath = Path.Combine(packsettingsPath, parentFilename);
                parent = new PackSettingsDescription(hierarchy);
                parent.Load(parentPath);
                // Child nodes that are not platform elements are ignored by the tree's Read.
                foreach (XmlNode platformNode in node.ChildNodes)
                {
                    hierarchy.Read(platformNode);
                }

            }
            catch (PackSettingsException exc)
            {
                // Errors that are already pack-settings errors, such as a failed parent load, pass
                // through without a second wrapper.
                throw exc;
            }
            catch (Exception exc)
            {
                throw new PackSettingsException("Failed to read pack settings:\n" + exc.Message, exc);
            }
        }

        /// <summary>
        /// Returns the platform names in depth-first order, root first. It returns an empty array
        /// when there is no tree.
        /// </summary>
        public string[] GetPlatforms()
        {
            string[] platforms = new string[0];
            if (hierarchy != null)
                platforms = hierarchy.GetPlatforms();
            return platforms;
        }

        /// <summary>
        /// Resolves a value for one node. For example, with a tree pc→console: a null value at
        /// console leads to a check at pc. If pc has no value either, the parent description is
        /// searched from console again. The exception is thrown only when a value is found nowhere
        /// in the chain.
        /// </summary>
        private string Get(string platform, string name, PackSettingsHierarchyNode node)
        {
            string value = null;
            // A key that is present with a null value is handled the same way as a missing key.
            if (node.Values.ContainsKey(name))
            {
                value = node.Values[name.ToLower()];
            }
            if (value == null)
            {
                if (node.Parent == null)
                {
                    // The parent description starts its own search at the same platform, not at
                    // its root, so platform-specific values in the base file are still found.
                    if (parent != null)
                        value = parent.Get(platform, name);
                    else
                        throw new PackSettingsException(string.Format("No parent/default value for setting '{0}'.", name));
                }
                else
                {
                    value = Get(platform, name, node.Parent);
                }
            }
            return value;
        }

        /// <summary>
        /// This description's own copy of the platform tree, holding only the values set at this
        /// level.
        /// </summary>
        private PackSettingsHierarchy hierarchy;
        /// <summary>
        /// The description that values fall back to. It is null at the end of the chain.
        /// </summary>
        private PackSettingsDescription parent;
        /// <summary>
        /// The parent as it was given: either a resource ID or a plain file name relative to the
        /// Textures folder. Write turns it back into a resource ID.
        /// </summary>
        private string parentFilename;

        public string Name
        {
            get
            {
                return name;
            }
        }
        public PackSettingsDescription Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        /// <summary>
        /// Set only by Load. It stays empty for descriptions that were filled by Read.
        /// </summary>
        private string name = "";

        /// <summary>
        /// Resolved once, when the type is first used, and shared by every description as the
        /// folder where parent file names are looked up.
        /// </summary>
        private static readonly string packsettingsPath = ResourceDatabase.Instance.ConvertResourceIDToFilePath(new ResourceID("assembly:/Textures"));

    }
}
