using System.Linq;
using System.IO;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityModel
{
    /// <summary>
    /// Describes one single pin connection that is overridden by
    /// an entity.
    /// </summary>
    public struct PinConnectionData
    {
        private EntityID m_fromEntity;
        private string m_fromPinName;
        private EntityID m_toEntity;
        private string m_toPinName;

        /// <summary>
        /// Constructs new PinConnectionData
        /// </summary>
        /// <param name="fromEntity">Path to the "from" entity.</param>
        /// <param name="fromPinName">The name of the "from" pin.</param>
        /// <param name="toEntity">The name of the "to" entity.</param>
        /// <param name="toPinName">The name of the "to" pin.</param>
        public PinConnectionData(EntityID fromEntity, string fromPinName, EntityID toEntity, string toPinName)
        {
            m_fromEntity = fromEntity;
            m_fromPinName = fromPinName;
            m_toEntity = toEntity;
            m_toPinName = toPinName;
        }

        /// <summary>
        /// Gets the path to the "from" entity.
        /// </summary>
        public EntityID FromEntity
        {
            get { return m_fromEntity; }
        }
        /// <summary>
        /// Gets the name of the "to" entity.
        /// </summary>
        public EntityID ToEntity
        {
            get { return m_toEntity; }
        }
        /// <summary>
        /// Gets the name of the "from" pin.
        /// </summary>
        public string FromPinName
        {
            get { return m_fromPinName; }
        }
        /// <summary>
        /// Gets the name of the "to" pin.
        /// </summary>
        public string ToPinName
        {
            get { return m_toPinName; }
        }
    }
}
