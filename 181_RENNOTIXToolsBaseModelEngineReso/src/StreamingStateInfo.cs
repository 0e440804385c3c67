/*
 * Holds one streaming state as plain data for XML serialization: a name, the entity standing for
 * the state, and its member entities.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile
{
    public sealed class StreamingStateInfo
    {
        public EntityID StreamingStateEntity
        {
            get
            {
                return streamingStateEntity;
            }
            set
            {
                streamingStateEntity = value;
            }
        }
        /// <summary>
        /// Written as an attribute of the state element rather than as a child element.
        /// </summary>
        [XmlAttribute]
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
        /// <summary>
        /// Each entry becomes its own repeated Member element, with no wrapping list element.
        /// </summary>
        [XmlElement("Member")]
        public List<EntityID> Members
        {
            get
            {
                return members;
            }
            set
            {
                members = value;
            }
        }

        private string name;
        private EntityID streamingStateEntity;
        /// <summary>
        /// Starts empty, so Members is non-null until the setter assigns something else.
        /// </summary>
        private List<EntityID> members = new List<EntityID>();
    }
}
