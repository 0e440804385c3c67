/*
 * Upgrades scene documents from version 89 to 90 by renaming guide jump, ledge, ladder and window
 * entity types and migrating properties on ledge entities. The constructor builds the
 * lookup-driven helpers once. OnUpgrade then walks every CompositeEntity and Entity, and for each
 * one runs the type upgrader first and then each property upgrader in the order they were added.
 * Documents at any other version are returned untouched, with their version.
 */
using System;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;

// Convert hitman resource data from old to new engine version
namespace RENNOTIX.Tools.EntityModel
{
    internal sealed class SceneVersion90Upgrader : SceneUpgrader
    {
        /// <summary>
        /// Built once per upgrader instance and reused for every document that instance upgrades.
        /// </summary>
        SceneUpgraderUtil_EntityType             m_entityTypeUpgrader;
        List<SceneUpgraderUtil_Property>         m_propertyUpgraders;

        const string s_GuideLedgeEntityType   = "[modules:/hitman5.moduleinfo?ZGuideLedge.class].entitytype";
        const string s_GuideLadderEntityType  = "[modules:/hitman5.moduleinfo?ZGuideLadder.class].entitytype";
        const string s_GuideWindowEntityType  = "[modules:/hitman5.moduleinfo?ZGuideWindow.class].entitytype";
        
        public SceneVersion90Upgrader(SceneUpgrader successor)
            : base(successor)
        {

            // Entity type upgrade
            Dictionary<string, string> entityTypeLookup = new Dictionary<string, string>();
            // Keys are written in lowercase, while the targets use the new mixed-case class names.
            // Both the jump and the ledge types collapse onto ZGuideLedge.
            entityTypeLookup["[modules:/hitman5.moduleinfo?zhm5guidejump.class].entitytype"]       = s_GuideLedgeEntityType;
            entityTypeLookup["[modules:/hitman5.moduleinfo?zhm5guideledge.class].entitytype"]      = s_GuideLedgeEntityType;
            entityTypeLookup["[modules:/hitman5.moduleinfo?zhm5guideladder.class].entitytype"]     = s_GuideLadderEntityType;
            entityTypeLookup["[modules:/hitman5.moduleinfo?zhm5guidewindow.class].entitytype"]     = s_GuideWindowEntityType;
            m_entityTypeUpgrader = new SceneUpgraderUtil_EntityType(entityTypeLookup);

            // Property upgrades
            m_propertyUpgraders = new List<SceneUpgraderUtil_Property>();

            // Property upgraders are constructed with the new ledge type, not the old one. The
            // arguments are the entity type, the old property name and the new property name.
            m_propertyUpgraders.Add(      new SceneUpgraderUtil_PropertyName(s_GuideLedgeEntityType, "m_bHangable", "m_bCanHang") );
            m_propertyUpgraders.Add(      new SceneUpgraderUtil_PropertyBoolFlipValue(s_GuideLedgeEntityType, "m_bDisableAnchor", "m_bAnchorEnabled") );
            
            // In each enum mapping, the first entry covers the enum type name and the rest cover
            // the individual members. Sneak maps to the Crouch member.
            SceneUpgraderUtil_PropertyEnum prop1 = new SceneUpgraderUtil_PropertyEnum(s_GuideLedgeEntityType, "m_eForceDropDownBehavior", "m_eDismountDownBehavior");
            prop1.AddEnumValueMapping("zhm5guidejump.EForceDismountBehavior",              "ELedgeDismountBehavior");
            prop1.AddEnumValueMapping("eDontCare",                                         "eLDB_DontCare");
            prop1.AddEnumValueMapping("eForceStand",                                       "eLDB_Stand");
            prop1.AddEnumValueMapping("eForceSneak",                                       "eLDB_Crouch");
            m_propertyUpgraders.Add(prop1);

            SceneUpgraderUtil_PropertyEnum prop2 = new SceneUpgraderUtil_PropertyEnum(s_GuideLedgeEntityType, "m_eForceGettingUpBehavior", "m_eDismountUpBehavior");
            prop2.AddEnumValueMapping("zhm5guidejump.EForceDismountBehavior",            "ELedgeDismountBehavior");
            prop2.AddEnumValueMapping("eDontCare",                                       "eLDB_DontCare");
            prop2.AddEnumValueMapping("eForceStand",                                     "eLDB_Stand");
            prop2.AddEnumValueMapping("eForceSneak",                                     "eLDB_Crouch");
            m_propertyUpgraders.Add(prop2);

            SceneUpgraderUtil_PropertyEnum prop3 = new SceneUpgraderUtil_PropertyEnum(s_GuideLedgeEntityType, "m_eForceDropDownDirection", "m_eDismountDownDirection");
            prop3.AddEnumValueMapping("zhm5guidejump.EForceDropDownDirection",           "ELedgeDismountDirection");
            prop3.AddEnumValueMapping("eFaceDontCare",                                   "eLDD_DontCare");
            prop3.AddEnumValueMapping("eFaceLedge",                                      "eLDD_FaceLedge");
            prop3.AddEnumValueMapping("eFaceLeft",                                       "eLDD_FaceLeft");
            prop3.AddEnumValueMapping("eFaceRight",                                      "eLDD_FaceRight");
            prop3.AddEnumValueMapping("eFaceLedge",                                      "eLDD_FaceLedge");
            prop3.AddEnumValueMapping("eTurn180",                                        "eLDD_Turn180");
            m_propertyUpgraders.Add(prop3);
        }

        /// <summary>
        /// Evaluates to 89 for prevVersion; thisVersion must stay declared before prevVersion for
        /// that derivation.
        /// </summary>
        public readonly static uint thisVersion =   90;
        public readonly static uint prevVersion = SceneVersion90Upgrader.thisVersion - 1;

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            // upgrade to 90
            if(version == prevVersion)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);

                // change entity types
                XmlNodeList entityNodes = doc.SelectNodes("(//g2:CompositeEntity | //g2:Entity)", nsmgr);
                // The type upgrade runs before the property upgraders. An entity renamed to
                // ZGuideLedge here therefore already carries the type the property upgraders were
                // constructed with.
                foreach(XmlNode entityNode in entityNodes)
                {
                    // find and replace entity node type
                    m_entityTypeUpgrader.TryUpgrade(entityNode);

                    // Do a card load of property changes
                    foreach(SceneUpgraderUtil_Property propertyUpgrader in m_propertyUpgraders)
                    {
                        // Every property upgrader is offered every entity; whether it applies is
                        // decided inside that upgrader.
                        propertyUpgrader.Upgrade(nsmgr, entityNode);
                    }
                  
                } // foreach


                // The version advances even when no entity changed.
                return thisVersion;
            }

            return version;
        }
    }
}
