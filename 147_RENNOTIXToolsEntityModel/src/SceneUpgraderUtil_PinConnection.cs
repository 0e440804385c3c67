/*
 * Renames the pin in a connection node's FromPin or ToPin attribute, picked once by the
 * constructor flag. It looks up the lower-cased pin name in the table as passed and returns true
 * only when it renamed.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace RENNOTIX.Tools.EntityModel
{
    public class SceneUpgraderUtil_PinConnection
    {
        public SceneUpgraderUtil_PinConnection(Dictionary<string, string> pinConversions, bool bFromPins)
        {
            m_Conversion = pinConversions;
            m_bFromPins = bFromPins;
        }

        public bool TryUpgrade(XmlNode entityNode)
        {
            string sPinAttributeName = (m_bFromPins == true) ? "FromPin" : "ToPin";
            // Throws when the chosen attribute is missing from the node.
            string sPinName = entityNode.Attributes[sPinAttributeName].InnerText.ToLower();

            string sNewPinName;
            if (m_Conversion.TryGetValue(sPinName, out sNewPinName))
            {
                entityNode.Attributes[sPinAttributeName].InnerText = sNewPinName;
                return true;
            }

            return false;
        }

        private Dictionary<string, string> m_Conversion;
        private bool m_bFromPins;
    }
}
