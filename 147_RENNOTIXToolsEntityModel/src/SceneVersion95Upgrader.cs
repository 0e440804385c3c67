/*
 * Upgrades scene documents from version 94 to 95 by moving the mass impulse listener entity type
 * and the dynamic attachment interface type from the hitman5 module to game.physics. A partial
 * lookup built in the constructor is applied to every CompositeEntity and Entity.
 */
using System;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;

// Convert hitman resource data from old to new engine version
namespace RENNOTIX.Tools.EntityModel
{
    internal sealed class SceneVersion95Upgrader : SceneUpgrader
    {
        SceneUpgraderUtil_EntityTypePartial    m_entityTypeUpgraderPartial;

        public SceneVersion95Upgrader(SceneUpgrader successor)
            : base(successor)
        {
            // Entity type upgrade
            Dictionary<string, string> entityTypeLookupPartial = new Dictionary<string, string>();
            // Keys and values are complete lowercase type strings, even though they go through the
            // partial upgrader. The HM5 prefix is dropped from both class names.
            entityTypeLookupPartial["[modules:/hitman5.moduleinfo?zhm5massimpulselistenerentity.class].entitytype"] = "[modules:/game.physics.moduleinfo?zmassimpulselistenerentity.class].entitytype";
            entityTypeLookupPartial["[modules:/hitman5.moduleinfo?ihm5dynamicattachment.class].entitytype"] = "[modules:/game.physics.moduleinfo?idynamicattachment.class].entitytype";
            m_entityTypeUpgraderPartial = new SceneUpgraderUtil_EntityTypePartial(entityTypeLookupPartial);
        }

        /// <summary>
        /// Evaluates to 94 for prevVersion; thisVersion must stay declared first.
        /// </summary>
        public readonly static uint thisVersion =   95;
        public readonly static uint prevVersion = SceneVersion95Upgrader.thisVersion - 1;

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            // upgrade to 95
            if (version == prevVersion)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);

                // change entity types
                XmlNodeList entityNodes = doc.SelectNodes("(//g2:CompositeEntity | //g2:Entity)", nsmgr);
                foreach (XmlNode entityNode in entityNodes)
                {
                    m_entityTypeUpgraderPartial.TryUpgrade(entityNode);
                } // foreach

                // The version advances whether or not any type changed.
                return thisVersion;
            }

            return version;
        }
    }
}
