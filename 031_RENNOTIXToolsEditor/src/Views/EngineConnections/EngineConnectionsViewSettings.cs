/*
 * Holds the settings of the engine connections view: whether unavailable engines are filtered out,
 * and which engine entries are expanded, in a form XmlSerializer can read and write.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using RENNOTIX.ToolsBase.Model.EngineInterface;

namespace RENNOTIX.Tools.Editor.Views.EngineConnections
{
    public sealed class EngineConnectionsViewSettings
    {
        [XmlAttribute]
        public bool FilterUnavailable { get; set; }

        public List<PassiveEngineInfo> ExpandedEntries
        {
            get { return expandedEntries; }
            set { expandedEntries = value; }
        }

        /// <summary>
        /// Starts as an empty list, so the getter returns null only if the setter was given null.
        /// </summary>
        private List<PassiveEngineInfo> expandedEntries = new List<PassiveEngineInfo>();
    }
}
