/*
 * Builds the platform tree from a configuration node. It copies the tree's shape so that each
 * settings description gets its own copy, and it moves per-platform values in and out of XML. The
 * tree is built once by ReadHierarchy, and copies are made with CreateFromSelf. Read and
 * CopyValues fill in values only on nodes that already exist, matched by platform name without
 * regard to case. Write produces a flat list of platform elements, without nesting, for the nodes
 * that hold values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Xml;
namespace TextureMonger
{
    public class PackSettingsHierarchy
    {
        private PackSettingsHierarchyNode rootNode;

        public PackSettingsHierarchyNode RootNode
        {
            get
            {
                return rootNode;
            }
        }

        public PackSettingsHierarchy()
        {
        }


        /// <summary>
        /// Must run before anything else that uses the tree. Until it does, the root is null,
        /// FindNamed returns null, and GetPlatforms returns an empty array.
        /// </summary>
        public void ReadHierarchy(XmlNode node)
        {
            ParseHierarchy(node, null);
        }

        public void Populate(TreeView treeView)
        {
            Populate(treeView.Nodes, rootNode);
        }

        public PackSettingsHierarchyNode FindNamed(string name)
        {
            if (rootNode != null)
                return RootNode.FindNamed(name);
            return null;
        }

        /// <summary>
        /// The copy has the same names and the same parent links, but empty value tables.
        /// </summary>
        public PackSettingsHierarchy CreateFromSelf()
        {
            PackSettingsHierarchy result = new PackSettingsHierarchy();
            result.rootNode = CreateFromSelf(rootNode);
            return result;
        }

        /// <summary>
        /// Copies values from the hierarchy passed in, node by node, matching nodes by name.
        /// Existing keys are overwritten, and keys the source does not have are kept.
        /// </summary>
        public void CopyValues(PackSettingsHierarchy hierarchy)
        {
            CopyValuesRecursive(rootNode, hierarchy);
        }

        public void Write(XmlWriter writer)
        {
            WriteRecursive(writer, rootNode);
        }

        /// <summary>
        /// Stores each child element of a platform element as a value. The element name is used as
        /// the key unchanged. A target that is not in the tree is ignored.
        /// </summary>
        public void Read(XmlNode node)
        {
            if (node.Name.ToLower() != "platform")
                return;

            PackSettingsHierarchyNode platform = FindNamed(node.Attributes["target"].Value);
            if (platform == null)
                return;

            foreach (XmlNode valueNode in node.ChildNodes)
            {
                platform.Values[valueNode.Name] = valueNode.InnerText;
            }
        }

        public string[] GetPlatforms()
        {
            List<string> platforms = new List<string>();
            if (rootNode != null)
                rootNode.GetPlatformsRecursive(platforms);

            return platforms.ToArray();
        }

        /// <summary>
        /// If a node's name is not found in the source, this returns before reaching the node's
        /// children, so the whole subtree below it keeps its current values.
        /// </summary>
        private void CopyValuesRecursive(PackSettingsHierarchyNode node, PackSettingsHierarchy hierarchy)
        {
            PackSettingsHierarchyNode copyNode = hierarchy.FindNamed(node.Name);
            if (copyNode == null)
                return;
            foreach (KeyValuePair<string, string> p in copyNode.Values)
            {
                node.Values[p.Key] = p.Value;
            }
            foreach (PackSettingsHierarchyNode n in node.ChildNodes)
            {
                CopyValuesRecursive(n, hierarchy);
            }
        }

        private PackSettingsHierarchyNode CreateFromSelf(PackSettingsHierarchyNode node)
        {
            if (node == null)
                return null;
            PackSettingsHierarchyNode result = new PackSettingsHierarchyNode();
            result.Name = node.Name;
            result.Parent = null; // lazily assigned later and recursively destroys this cloned node otherwise
            foreach (PackSettingsHierarchyNode child in node.ChildNodes)
            {
                PackSettingsHierarchyNode cloneChild = CreateFromSelf(child);
                cloneChild.Parent = result;
                result.ChildNodes.Add(cloneChild);
            }
            return result;
        }

        /// <summary>
        /// Adds one tree-view node for each platform, using the same nesting as the platform tree.
        /// </summary>
        private void Populate(TreeNodeCollection treeNodes, PackSettingsHierarchyNode node)
        {
            if (node != null)
            {
                TreeNode newTreeNode = treeNodes.Add(node.Name);
                foreach (PackSettingsHierarchyNode child in node.ChildNodes)
                    Populate(newTreeNode.Nodes, child);
            }
        }

        /// <summary>
        /// Each "element" child that has attributes becomes a node named after its platform
        /// attribute, and its own element children become child nodes. A top-level element becomes
        /// the root, replacing any root that was set before.
        /// </summary>
        private void ParseHierarchy(XmlNode hierarchyRoot, PackSettingsHierarchyNode parent)
        {
            foreach(XmlNode node in hierarchyRoot.ChildNodes)
            {
                if(node.Name.ToLower() == "element" && node.Attributes.Count > 0)
                {
                    string platform = node.Attributes["platform"].Value;
                    // Names are compared without regard to case, and only against the nodes built
                    // so far.
                    if(rootNode != null && rootNode.FindNamed(platform) != null)
                    {
                        throw new PackSettingsException("Multiple configurations with identical names are not allowed. Edit texturemongerconfig.xml to fix it.");
                    }
                    PackSettingsHierarchyNode newNode = new PackSettingsHierarchyNode();
                    newNode.Name = platform;
                    newNode.Parent = parent;

                    if (parent == null)
                        rootNode = newNode;
                    else
                        parent.ChildNodes.Add(newNode);
                    
                    if(node.ChildNodes != null)
                    {
                        ParseHierarchy(node, newNode);
                    }
                }
            }
        }

        /// <summary>
        /// The platform element is closed before the children are visited, so child platforms are
        /// written as siblings and not nested. A node with no non-empty values writes nothing, but
        /// its children are still visited.
        /// </summary>
        public void WriteRecursive(XmlWriter writer, PackSettingsHierarchyNode node)
        {
            // only add this node if it contains a not-null non-empty value
            bool include = false;
            foreach (KeyValuePair<string, string> p in node.Values)
            {
                if (p.Value != null && p.Value != "")
                {
                    include = true;
                    break;
                }
            }
            if (include)
            {
                writer.WriteStartElement("platform");
                writer.WriteAttributeString("target", node.Name);

                // The values are written in the sorted key order of the table.
                foreach (KeyValuePair<string, string> p in node.Values)
                {
                    if (p.Value != null && p.Value != "")
                    {
                        writer.WriteStartElement(p.Key);
                        writer.WriteString(p.Value);
                        writer.WriteFullEndElement();
                    }
                }

                writer.WriteFullEndElement();
            }

            foreach(PackSettingsHierarchyNode child in node.ChildNodes)
            {
                WriteRecursive(writer, child);
            }
        }
    }

}
