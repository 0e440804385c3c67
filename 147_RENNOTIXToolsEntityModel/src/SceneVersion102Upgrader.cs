/*
 * Moves scenes from version 101 to 102 by renaming every CompositeEntity element to Entity. Each
 * renamed element stays in the same namespace and keeps its attributes, its children and its place
 * under its parent.
 */
using System.Linq;
using System.Xml;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Tools.EntityModel
{
    /// This upgrader shouldn't be run on AIClusters
    internal sealed class SceneVersion102Upgrader : SceneUpgrader
    {
        public static readonly uint thisVersion = 102;
        public static readonly uint prevVersion = 101;

        public SceneVersion102Upgrader(SceneUpgrader successor)
            : base(successor)
        {
        }

        public static void RenameNode(XmlDocument document, XmlElement oldElement, string newNodeName)
        {
            // Reusing the old NamespaceURI keeps the element in the scene namespace, so later
            // g2:Entity queries still find it.
            XmlElement newElement = document.CreateElement(newNodeName, oldElement.NamespaceURI);

            // Attribute 0 is detached on each pass, which moves the attributes in order as the
            // collection shrinks. Detaching first lets SetAttributeNode attach each one to the new
            // element.
            while (oldElement.HasAttributes)
            {
                XmlAttribute removedAttribute = oldElement.RemoveAttributeNode(oldElement.Attributes[0]);
                newElement.SetAttributeNode(removedAttribute);
            }

            // Move all child nodes to the new element.
            while (oldElement.HasChildNodes)
            {
                // AppendChild takes FirstChild away from its old parent, so the loop ends once all
                // children have moved, in order.
                newElement.AppendChild(oldElement.FirstChild);
            }

            // Replace the old node with the new node.
            if (oldElement.ParentNode != null)
                oldElement.ParentNode.ReplaceChild(newElement, oldElement);
        }

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            if (version == prevVersion)
            {
                XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
                nsm.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);
                XmlNodeList compositeNodes = doc.SelectNodes("//g2:CompositeEntity", nsm);

                if (compositeNodes != null)
                {
                    var elementsOfType = compositeNodes.OfType<XmlElement>().ToArray(); // To avoid modifying the sequence we're iterating over we explicitly iterate over an array
                    foreach (var node in elementsOfType)
                        RenameNode(doc, node, "Entity");
                }

                // Returns 102 even when there is no CompositeEntity.
                return thisVersion;
            }
            return version;
        }
    }
}
