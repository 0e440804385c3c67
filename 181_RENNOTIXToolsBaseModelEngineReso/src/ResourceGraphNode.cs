using System.Collections.Generic;
using System.Xml.Serialization;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile {
    /// <summary>
    /// A node of a resource-graph file: what it references, one Reference element each.
    /// </summary>
    public abstract class ResourceGraphNode {
        private List<ResourceReference> references = new List<ResourceReference>();
        [XmlElement("Reference")]
        public List<ResourceReference> References { get { return references; } set { references = value; } }
    }
}
