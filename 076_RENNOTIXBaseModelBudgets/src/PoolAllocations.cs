using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RENNOTIX.Base.Model.Budgets
{
    public sealed class PoolAllocations
    {
        private PoolID id;

        /// <summary>
        /// Name of the pool (e.g. system, gpu).
        /// </summary>
        [XmlAttribute("Name")]
        public string SerializableID { get { return id.Name; } set { id = Singleton<PoolFactory>.Instance[value].ID; } }
        
        /// <summary>
        /// Deserialized ID
        /// </summary>
        public PoolID ID { get { return id; } }

        /// <summary>
        /// These are the resource types that count against this pool. ResourceTypePoolInfo matches
        /// them ignoring case.
        /// </summary>
        [XmlElement("Type")]
        public List<TypeAllocation> TypeAllocations { get; set; }

        /// <summary>
        /// Collection of owner configurations.
        /// </summary>
        [XmlElement("Owner")]
        public List<OwnerAllocation> OwnerAllocations { get; set; }
    }
}
