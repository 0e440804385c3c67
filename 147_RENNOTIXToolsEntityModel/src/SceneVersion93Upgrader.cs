/*
 * Upgrades scene documents from version 92 to 93 by renaming hitman-specific interface names on
 * every ExposedInterface element to generic ones, using a lookup built once in the constructor;
 * other versions pass through unchanged.
 */
using System;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;

// Convert hitman resource data from old to new engine version
namespace RENNOTIX.Tools.EntityModel
{
    internal sealed class SceneVersion93Upgrader : SceneUpgrader
    {
        SceneUpgraderUtil_ExposedInterface  m_exposedInterfaceUpgrader;

        public SceneVersion93Upgrader(SceneUpgrader successor)
            : base(successor)
        {
            // Exposed interface upgrade
            Dictionary<string, string> exposedInterfaceLookup = new Dictionary<string, string>();
            // Keys are lowercase and targets mixed case; ihm5item is a prefix of ihm5itemweapon,
            // and each maps to its own target.
            exposedInterfaceLookup["ihm5itemweapon"] = "IItemWeapon";
            exposedInterfaceLookup["ihm5item"]       = "IItem";
            m_exposedInterfaceUpgrader = new SceneUpgraderUtil_ExposedInterface(exposedInterfaceLookup);
        }

        public readonly static uint thisVersion = 93;
        public readonly static uint prevVersion = SceneVersion93Upgrader.thisVersion - 1;

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            // upgrade to 93
            if (version == prevVersion)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);

                // change exposed interfaces
                XmlNodeList exposedNodes = doc.SelectNodes("(//g2:ExposedInterface)", nsmgr);
                foreach (XmlNode exposedNode in exposedNodes)
                {
                    // find and replace exposed interface
                    m_exposedInterfaceUpgrader.TryUpgrade(exposedNode);
                }
                // The version advances whether or not any interface was renamed.
                return thisVersion;
            }

            return version;
        }
    }
}
