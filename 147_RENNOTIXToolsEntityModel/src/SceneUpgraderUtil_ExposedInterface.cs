/*
 * Renames an entity node's Interface attribute when its lower-cased value is found in the table,
 * which is kept exactly as passed. Matching therefore depends on the table's keys or comparer
 * accepting lowered text. Returns whether a rename happened.
 */
using System.Collections.Generic;
using System.Xml;

namespace RENNOTIX.Tools.EntityModel
{
    public class SceneUpgraderUtil_ExposedInterface
    {
        public SceneUpgraderUtil_ExposedInterface(Dictionary<string, string> exposedInterfaceConversion)
        {
            m_Conversion = exposedInterfaceConversion;
        }

        public bool TryUpgrade(XmlNode entityNode)
        {
            string sInterface = entityNode.Attributes["Interface"].InnerText.ToLower();

            string sNewInterface;
            if (m_Conversion.TryGetValue(sInterface, out sNewInterface))
            {
                entityNode.Attributes["Interface"].InnerText = sNewInterface;
                return true;
            }

            return false;
        }

        private Dictionary<string, string> m_Conversion;
    }
}
