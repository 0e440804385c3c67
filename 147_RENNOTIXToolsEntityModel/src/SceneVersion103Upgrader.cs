using System.Linq;
using System.Xml;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Tools.EntityModel
{
    /// Content/Entities/Entity child ordering fixup tool.
    internal sealed class SceneVersion103Upgrader : SceneUpgrader
    {
        public SceneVersion103Upgrader(SceneUpgrader successor)
            : base(successor)
        {
        }

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            if (version == prevVersion)
            {
                XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
                nsm.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);

                // A doc with no Content element is not upgraded and stays at 102.
                XmlNode content = doc.DocumentElement.SelectSingleNode("g2:Content", nsm);
                if (content == null)
                    return version;

                // Copy of the untouched document, put back if the step stops at 102.
                XmlNode original = doc.DocumentElement.CloneNode(true);

                XmlNodeList entityNodes = doc.SelectNodes("//g2:Entity", nsm);
                if (entityNodes != null)
                {
                    var entities = entityNodes.OfType<XmlElement>().ToArray(); // To avoid modifying the sequence we're iterating over we explicitly iterate over an array
                    foreach (var entity in entities)
                    {
                        var entityId = entity.GetAttribute("ID");
                        // Only a top-level entity may lack an ID; it becomes SCENE. Any other one
                        // makes the step put back the original document and return at 102.
                        if (entityId == "")
                        {
                            if (entity.ParentNode != content) // Not actually a top level entity
                            {
                                doc.ReplaceChild(original, doc.DocumentElement);
                                return version;
                            }

                            entity.SetAttribute("ID", "SCENE");
                        }

                        var entityParent = entity.ParentNode;
                        G2Debug.Assert(entityParent != null);

                        // Top-level entities keep an empty Parent.
                        var entityParentId = string.Empty;
                        if (entityParent.Name != "Content")
                        {
                            G2Debug.Assert(entityParent.Attributes != null);
                            var identifyingAttr = entityParent.Attributes["ID"];
                            // Throws if the parent has no ID attribute.
                            if (identifyingAttr.Value == null)
                                entityParentId = string.Empty;
                            else
                            {
                                entityParentId = identifyingAttr.Value;
                                if (entityParentId == "")
                                {
                                    // A parent with an empty ID is still processed later in this
                                    // loop, where it gets SCENE, so its children record SCENE here
                                    // too.
                                    if (entityParent.ParentNode != content) // Assume Entity is not top level entity and fail
                                    {
                                        doc.ReplaceChild(original, doc.DocumentElement);
                                        return version;
                                    }
                                    entityParentId = "SCENE";
                                }
                            }
                        }

                        // First reparent the node
                        entityParent.RemoveChild(entity);
                        entity.SetAttribute("Parent", entityParentId);
                        content.AppendChild(entity);
                    }
                }

                return thisVersion;
            }
            return version;
        }

        public static readonly uint thisVersion = 103;
        public static readonly uint prevVersion = 102;
    }
}
