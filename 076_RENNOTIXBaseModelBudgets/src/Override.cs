using System.Xml.Serialization;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Budgets
{
    /// <summary>
    /// Scoped overrides to the default budget configuration.
    /// </summary>
    public sealed class Override
    {
        private List<Platform> platforms;
        private ResourceID scope;

        /// <summary>
        /// Collection of platforms configurations within the override.
        /// </summary>
        [XmlElement("Platform")]
        public List<Platform> Platforms { get { return this.platforms; } set { this.platforms = value; } }

        /// <summary>
        /// The scope this override configuration is applicable to.
        /// </summary>
        [XmlAttribute("Root")]        
        public string ScopeString { get { return this.scope.ToString(); } set { this.scope = new ResourceID(value); } }

        /// <summary>
        /// <see cref="ScopeString"/>
        /// </summary>
        [XmlIgnore]
        public ResourceID Scope { get { return scope; } set { scope = value; } }
    }
}
