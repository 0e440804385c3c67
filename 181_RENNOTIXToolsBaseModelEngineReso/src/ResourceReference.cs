using System.Xml.Serialization;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile {
    /// <summary>
    /// A reference of a file node to the resource with the given ID.
    /// </summary>
    public sealed class ResourceReference {
        public ResourceReference() {
        }
        /// <summary>
        /// A mandatory reference is needed from install time on.
        /// </summary>
        public ResourceReference(ResourceID id, bool isMandatory, StreamingPolicy streamingPolicy) {
            ID = id;
            IsInstallTime = isMandatory;
            StreamingPolicy = streamingPolicy;
        }
        [XmlIgnore]
        public ResourceID ID { get; set; }
        [XmlAttribute("ID")]
        public string SerializableID { get { return ID != null ? ID.ToString() : null; } set { ID = value != null ? value.AsResourceID() : null; } }
        [XmlAttribute]
        public bool IsInstallTime { get; set; }
        [XmlAttribute]
        public StreamingPolicy StreamingPolicy { get; set; }
    }
}
