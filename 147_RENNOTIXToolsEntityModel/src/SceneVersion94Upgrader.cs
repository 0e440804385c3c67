/*
 * Upgrades scene documents from version 93 to 94 by moving seven sound controller entity types
 * from the hitman5 module to the game.hero module, dropping the HM5 prefix from each class name. A
 * single exact lookup is built in the constructor and applied to every CompositeEntity and Entity.
 * Documents at any other version are returned with their version unchanged.
 */
using System;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;

// Convert hitman resource data from old to new engine version
namespace RENNOTIX.Tools.EntityModel
{
    internal sealed class SceneVersion94Upgrader : SceneUpgrader
    {
        SceneUpgraderUtil_EntityType         m_entityTypeUpgrader;

        public SceneVersion94Upgrader(SceneUpgrader successor)
            : base(successor)
        {
            // Entity type upgrade
            Dictionary<string, string> entityTypeLookup = new Dictionary<string, string>();
            // Keys keep the HM5 class names in mixed case, exactly as written here. Besides the
            // module and the prefix, LookAtAim also becomes LookatAim in its target.
            entityTypeLookup["[modules:/hitman5.moduleinfo?ZHM5KillSoundController.class].entitytype"]        = "[modules:/game.hero.moduleinfo?ZKillSoundController.class].entitytype";
            entityTypeLookup["[modules:/hitman5.moduleinfo?ZHM5WeaponSoundController.class].entitytype"]      = "[modules:/game.hero.moduleinfo?ZWeaponSoundController.class].entitytype";
            entityTypeLookup["[modules:/hitman5.moduleinfo?ZHM5AgilitySoundController.class].entitytype"]     = "[modules:/game.hero.moduleinfo?ZAgilitySoundController.class].entitytype";
            entityTypeLookup["[modules:/hitman5.moduleinfo?ZHM5LookAtAimSoundController.class].entitytype"]   = "[modules:/game.hero.moduleinfo?ZLookatAimSoundController.class].entitytype";
            entityTypeLookup["[modules:/hitman5.moduleinfo?ZHM5ExplosionSoundController.class].entitytype"]  = "[modules:/game.hero.moduleinfo?ZExplosionSoundController.class].entitytype";
            entityTypeLookup["[modules:/hitman5.moduleinfo?ZHM5ThrowSoundController.class].entitytype"]       = "[modules:/game.hero.moduleinfo?ZThrowSoundController.class].entitytype";
            entityTypeLookup["[modules:/hitman5.moduleinfo?ZHM5DialogSoundController.class].entitytype"]      = "[modules:/game.hero.moduleinfo?ZDialogSoundController.class].entitytype";
            m_entityTypeUpgrader = new SceneUpgraderUtil_EntityType(entityTypeLookup);
        }

        /// <summary>
        /// Evaluates to 93 for prevVersion; thisVersion must stay declared first.
        /// </summary>
        public readonly static uint thisVersion =   94;
        public readonly static uint prevVersion = SceneVersion94Upgrader.thisVersion - 1;

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            // upgrade to 94
            if (version == prevVersion)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);

                // change entity types
                XmlNodeList entityNodes = doc.SelectNodes("(//g2:CompositeEntity | //g2:Entity)", nsmgr);
                // Every entity is offered to the lookup; entities whose type is not a key keep
                // their type.
                foreach (XmlNode entityNode in entityNodes)
                {
                    // find and replace entity node type
                    m_entityTypeUpgrader.TryUpgrade(entityNode);
                } // foreach


                // Returns 94 even when no controller entity was found.
                return thisVersion;
            }

            return version;
        }
    }
}
