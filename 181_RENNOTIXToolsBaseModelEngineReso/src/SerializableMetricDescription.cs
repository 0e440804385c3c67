using System;
using System.Xml.Serialization;
using RENNOTIX.Base.Model.EngineResourceGraph;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile {
    /// <summary>
    /// A MetricDescription as written in a resource-graph file. A description based on another
    /// names its base by BasedOnName and takes the rest from it when read back.
    /// </summary>
    public sealed class SerializableMetricDescription {
        public SerializableMetricDescription() {
        }
        public SerializableMetricDescription(MetricDescription metricDescription) {
            Name = metricDescription.Name;
            DisplayName = metricDescription.DisplayName;
            if (metricDescription.BasedOn != null) {
                BasedOnName = metricDescription.BasedOn.Name;
            } else {
                TypeName = metricDescription.Type.FullName + ", " + metricDescription.Type.Assembly.GetName().Name;
                Description = metricDescription.Description;
                GroupName = metricDescription.GroupName;
                Hidden = metricDescription.Hidden;
            }
        }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string DisplayName { get; set; }
        [XmlAttribute]
        public string BasedOnName { get; set; }
        [XmlAttribute("Type")]
        public string TypeName { get; set; }
        [XmlAttribute]
        public string Description { get; set; }
        [XmlAttribute]
        public string GroupName { get; set; }
        [XmlAttribute]
        public bool Hidden { get; set; }

        /// <summary>
        /// getMetricDescription gives the description of a name, for the base.
        /// </summary>
        public MetricDescription ToMetricDescription(Func<string, MetricDescription> getMetricDescription) {
            if (BasedOnName != null) {
                return new MetricDescription(Name, DisplayName, getMetricDescription(BasedOnName));
            }
            return new MetricDescription(Name, DisplayName, Type.GetType(TypeName, true), Description, GroupName, Hidden, null);
        }
    }
}
