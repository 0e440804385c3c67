/*
 * Upgrades scene documents from version 91 to 92. The actor sequence entity type becomes
 * ZSequenceController, and pin names on PinConnection elements are renamed to match. A first pass
 * rewrites entity types. A second pass over every PinConnection applies a from-pin lookup and then
 * a to-pin lookup to each connection.
 */
using System;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;

// Convert hitman resource data from old to new engine version
namespace RENNOTIX.Tools.EntityModel
{
    internal sealed class SceneVersion92Upgrader : SceneUpgrader
    {
        SceneUpgraderUtil_EntityType m_entityTypeUpgrader;

        SceneUpgraderUtil_PinConnection m_fromPinUpgrader;
        SceneUpgraderUtil_PinConnection m_toPinUpgrader;

        public SceneVersion92Upgrader(SceneUpgrader successor)
            : base(successor)
        {
            // Entity type upgrade
            Dictionary<string, string> entityTypeLookup = new Dictionary<string, string>();
            // Lowercase old class name mapped to the new mixed-case one within the same module.
            entityTypeLookup["[modules:/hitman5.moduleinfo?zactorssequence.class].entitytype"] = "[modules:/hitman5.moduleinfo?ZSequenceController.class].entitytype";
            m_entityTypeUpgrader = new SceneUpgraderUtil_EntityType(entityTypeLookup);

            // Pin connection upgrade
            Dictionary<string, string> fromPinLookup = new Dictionary<string, string>();
            // Old pin names in lowercase: started, interrupted and played map to OnStart, OnAbort
            // and OnStop.
            fromPinLookup["hasstarted"] = "OnStart";
            fromPinLookup["interrupted"] = "OnAbort";
            fromPinLookup["hasplayed"] = "OnStop";
            // Both sides use the same helper; the boolean is true with the from-pin lookup and
            // false with the to-pin lookup.
            m_fromPinUpgrader = new SceneUpgraderUtil_PinConnection(fromPinLookup, true);

            Dictionary<string, string> toPinLookup = new Dictionary<string, string>();
            // Start and stop pins: startplayback maps to Start and stopplayback maps to Stop.
            toPinLookup["startplayback"] = "Start";
            toPinLookup["stopplayback"] = "Stop";
            m_toPinUpgrader = new SceneUpgraderUtil_PinConnection(toPinLookup, false);
        }

        public readonly static uint thisVersion = 92;
        public readonly static uint prevVersion = SceneVersion92Upgrader.thisVersion - 1;

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            // upgrade to 92
            if (version == prevVersion)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);

                // change entity types
                XmlNodeList entityNodes = doc.SelectNodes("(//g2:CompositeEntity | //g2:Entity)", nsmgr);
                foreach (XmlNode entityNode in entityNodes)
                {
                    // find and replace entity node type
                    m_entityTypeUpgrader.TryUpgrade(entityNode);
                }

                // PinConnection upgrade
                XmlNodeList connectionNodes = doc.SelectNodes("(//g2:PinConnection)", nsmgr);
                foreach (XmlNode connectionNode in connectionNodes)
                {
                    // Each connection is offered to both upgraders; the two lookups share no keys.
                    m_fromPinUpgrader.TryUpgrade(connectionNode);
                    m_toPinUpgrader.TryUpgrade(connectionNode);
                }

                // Returns 92 even if nothing in the document matched.
                return thisVersion;
            }

            return version;
        }
    }
}
