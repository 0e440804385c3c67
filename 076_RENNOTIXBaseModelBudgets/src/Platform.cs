using System.Xml.Serialization;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Budgets
{
    /// <summary>
    /// Budget configuration for the specified platform.
    /// </summary>
    public sealed class Platform
    {
        private TargetPlatformID platform;
        private List<PoolAllocations> pools;

        /// <summary>
        /// Name of the platform these settings are applicable to.
        /// </summary>
        [XmlAttribute]
        public TargetPlatformID Name { get { return this.platform; } set { this.platform = value; } }

        /// <summary>
        /// Collection of pool configurations.
        /// </summary>
        [XmlElement("Pool")]
        public List<PoolAllocations> Pools { get { return this.pools; } set { this.pools = value; } }
    }
}
