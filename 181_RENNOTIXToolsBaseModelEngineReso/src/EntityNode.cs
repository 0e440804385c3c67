/*
 * XML-serializable description of an entity node, with its path and streaming flag as attributes
 * plus related entity IDs.
 */
using System.Xml.Serialization;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile {
    public sealed class EntityNode : ResourceGraphNode {
        public EntityID ID { get; set; }
        [XmlAttribute]
        public string Path { get; set; }
        [XmlIgnore]
        public string Name { get { return Path.Substring(Path.LastIndexOf(@"\") + 1); } }
        [XmlAttribute]
        public bool Streamable { get; set; }
        public EntityID StreamingRootEntity { get; set; }
        public EntityID TemplateRootEntity { get; set; }
    }
}
