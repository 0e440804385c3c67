/*
 * A single platform in the settings tree. It holds the platform's name, its value table, its child
 * platforms and a link back up to its parent, which is null at the root. The name lookup and the
 * platform listing both walk the tree depth-first, visiting each node before its children.
 */
using System;
using System.Collections.Generic;

namespace TextureMonger
{
    public class PackSettingsHierarchyNode
    {

        public List<PackSettingsHierarchyNode> ChildNodes
        {
            get
            {
                return childNodes;
            }
        }


        private List<PackSettingsHierarchyNode> childNodes = new List<PackSettingsHierarchyNode>();
        private PackSettingsHierarchyNode parent;
        private string name = "";
        /// <summary>
        /// Maps setting names to values. A null value means the setting is taken from the next
        /// level up.
        /// </summary>
        private SortedList<string, string> values = new SortedList<string, string>();

        public PackSettingsHierarchyNode()
        {}

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        public SortedList<string, string> Values
        {
            get
            {
                return values;
            }
        }
        public PackSettingsHierarchyNode Parent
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
        /// Compares names without regard to case. When more than one node has the same name, the
        /// first one found in the depth-first walk is returned.
        /// </summary>
        public PackSettingsHierarchyNode FindNamed(string name)
        {
            if (this.name.ToLower() == name.ToLower())
                return this;

            foreach (PackSettingsHierarchyNode node in childNodes)
            {
                PackSettingsHierarchyNode child = node.FindNamed(name);
                if (child != null)
                    return child;
            }
            return null;
        }

        public void GetPlatformsRecursive(List<string> platforms)
        {
            platforms.Add(name);
            foreach (PackSettingsHierarchyNode child in childNodes)
            {
                child.GetPlatformsRecursive(platforms);
            }
        }

    }
}
