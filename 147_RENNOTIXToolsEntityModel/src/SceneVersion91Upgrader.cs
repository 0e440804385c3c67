/*
 * Upgrades scene documents from version 90 to 91 by pointing custom sound entity types at their
 * new template paths. An exact lookup handles the 2D and 3D sound templates. A partial lookup
 * keyed on the old template path prefix covers the other types. Both run, in that order, on every
 * CompositeEntity and Entity.
 */
using System;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;

// Convert hitman resource data from old to new engine version
namespace RENNOTIX.Tools.EntityModel
{
    internal sealed class SceneVersion91Upgrader : SceneUpgrader
    {
        SceneUpgraderUtil_EntityTypePartial  m_entityTypeUpgraderPartial;
        SceneUpgraderUtil_EntityType         m_entityTypeUpgrader;

        /// <summary>
        /// Old keys are lowercase paths, while new values use mixed case. The 2D and 3D entries
        /// move to SoundEntities.template rather than CustomSoundTemplates.template.
        /// </summary>
        string s_KeyCustomSoundTemplate2DSound   = "[assembly:/templates/sound/customsoundtemplates_hm6_default.template?/2dsound.entitytemplate].entitytype";
        string s_ValueCustomSoundTemplate2DSound = "[assembly:/Templates/Sound/SoundEntities.template?/2DSound.entitytemplate].entitytype";
        string s_KeyCustomSoundTemplate3DSound   = "[assembly:/templates/sound/customsoundtemplates_hm6_default.template?/3dsound.entitytemplate].entitytype";
        string s_ValueCustomSoundTemplate3DSound = "[assembly:/Templates/Sound/SoundEntities.template?/3DSound.entitytemplate].entitytype";

        /// <summary>
        /// Prefix shared by both exact keys, up to and including the question mark that starts the
        /// entity template part.
        /// </summary>
        string s_KeyCustomSoundTemplatesPartial    = "[assembly:/templates/sound/customsoundtemplates_hm6_default.template?";
        string s_ValueCustomSoundTemplatesPartial  = "[assembly:/Templates/Sound/CustomSoundTemplates.template?";

        public SceneVersion91Upgrader(SceneUpgrader successor)
            : base(successor)
        {
            // Entity type upgrade
            Dictionary<string, string> entityTypeLookup = new Dictionary<string, string>();
            entityTypeLookup[s_KeyCustomSoundTemplate2DSound] = s_ValueCustomSoundTemplate2DSound;
            entityTypeLookup[s_KeyCustomSoundTemplate3DSound] = s_ValueCustomSoundTemplate3DSound;
            m_entityTypeUpgrader = new SceneUpgraderUtil_EntityType(entityTypeLookup);

            Dictionary<string, string> entityTypeLookupPartial = new Dictionary<string, string>();
            entityTypeLookupPartial[s_KeyCustomSoundTemplatesPartial] = s_ValueCustomSoundTemplatesPartial;
            m_entityTypeUpgraderPartial = new SceneUpgraderUtil_EntityTypePartial(entityTypeLookupPartial);
        }

        /// <summary>
        /// Evaluates to 90 for prevVersion, relying on thisVersion being declared first.
        /// </summary>
        public readonly static uint thisVersion = 91;
        public readonly static uint prevVersion = SceneVersion91Upgrader.thisVersion - 1;

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            // upgrade to 91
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
                    // Runs after the exact upgrade. The 2D and 3D values written above no longer
                    // contain the old prefix, so they are not redirected a second time into
                    // CustomSoundTemplates.template.
                    m_entityTypeUpgraderPartial.TryUpgrade(entityNode);
                } // foreach

                return thisVersion;
            }

            return version;
        }
    }
}
