using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile {
    /// <summary>
    /// A resource of a resource-graph file: its ID, whether it is a root or a module, how packing
    /// went (success, data size in bytes, pack time, type, error message), its references, and
    /// further metrics by metric name.
    /// </summary>
    public sealed class ResourceNode : ResourceGraphNode {
        private readonly Dictionary<string, object> metrics = new Dictionary<string, object>();

        [XmlIgnore]
        public ResourceID ID { get; set; }
        [XmlAttribute("ID")]
        public string SerializableID { get { return ID != null ? ID.ToString() : null; } set { ID = value != null ? value.AsResourceID() : null; } }
        [XmlAttribute]
        public bool IsRoot { get; set; }
        [XmlAttribute]
        public bool IsModule { get; set; }
        [XmlAttribute]
        public bool Success { get; set; }
        [XmlAttribute]
        public int DataSize { get; set; }
        [XmlIgnore]
        public TimeSpan PackTime { get; set; }
        [XmlAttribute("PackTime")]
        public string SerializablePackTime { get { return PackTime.ToString("c", CultureInfo.InvariantCulture); } set { PackTime = TimeSpan.ParseExact(value, "c", CultureInfo.InvariantCulture); } }
        [XmlAttribute]
        public string Type { get; set; }
        [XmlAttribute]
        public string ErrorMessage { get; set; }
        [XmlIgnore]
        public Dictionary<string, object> Metrics { get { return metrics; } }

        /// <summary>
        /// The metrics as Metric elements; each value is written by its type's converter and read
        /// back through it.
        /// </summary>
        [XmlElement("Metric")]
        public SerializableMetric[] SerializableMetrics {
            get { return metrics.Select(item => new SerializableMetric(item.Key, item.Value)).ToArray(); }
            set {
                metrics.Clear();
                if (value == null) return;
                foreach (SerializableMetric metric in value) metrics[metric.Name] = metric.GetValue();
            }
        }

        public sealed class SerializableMetric {
            public SerializableMetric() {
            }
            public SerializableMetric(string name, object value) {
                Name = name;
                Type type = value.GetType();
                TypeName = type.FullName + ", " + type.Assembly.GetName().Name;
                Value = TypeDescriptor.GetConverter(type).ConvertToInvariantString(value);
            }
            [XmlAttribute]
            public string Name { get; set; }
            [XmlAttribute("Type")]
            public string TypeName { get; set; }
            [XmlAttribute]
            public string Value { get; set; }
            public object GetValue() {
                return TypeDescriptor.GetConverter(System.Type.GetType(TypeName, true)).ConvertFromInvariantString(Value);
            }
        }
    }
}
