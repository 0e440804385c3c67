/*
 * Upgrades scene XML documents one file version at a time, from 84 through 89, with one upgrader
 * class per step. Each class hands the successor it is given to the SceneUpgrader base and
 * overrides OnUpgrade. When the incoming version equals the step's source version, OnUpgrade edits
 * the document in place and returns the next version number. Otherwise it returns the version
 * unchanged and touches nothing. Every step that edits the document binds the root element's xmlns
 * value to the prefix g2, so XPath can reach the namespaced CompositeEntity, Entity and
 * PinConnection elements. The 87 and 88 steps only raise the number.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using System.Xml;


namespace RENNOTIX.Tools.EntityModel
{
    #region scene upgrade code for all file version

    /// <summary>
    /// Converts from file version 84 to version 85
    /// </summary>
    internal sealed class SceneVersion85Upgrader : SceneUpgrader
    {
        /// <summary>
        /// Only forwards the successor to the base class; this step keeps no state of its own.
        /// </summary>
        public SceneVersion85Upgrader(SceneUpgrader successor)
            : base(successor)
        {
        }

        /// <summary>
        /// Old and new guard point type strings are compared and written exactly, so letter case in
        /// the file must match.
        /// </summary>
        const string s_GuardPointEntityType = "[modules:/hitman5.moduleinfo?ZGuardPointEntity.class].entitytype";
        const string s_AgitatedGuardPointEntityType = "[modules:/hitman5.moduleinfo?ZAgitatedGuardPointEntity.class].entitytype";
        /// <summary>
        /// Full text the m_eType property must hold for the switch: the enum type name and the
        /// member, separated by one space.
        /// </summary>
        const string s_GuardPointType = "EGuardPointType GPT_Agitated";

        /// <summary>
        /// Mutates doc in place and reports the resulting version. Any version other than 84 is
        /// returned as given, so a file already past 84 is left untouched by this step.
        /// </summary>
        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            // version 84 -> 85
            // if entity type is ZGuardPointEntity, and m_eType property is GPT_Agitated, change it to ZAgitatedGuardPointEntity
            if (version == 84u)
            {
                // XPath cannot match elements in a default namespace without a prefix, so the
                // root's xmlns value is bound to g2. The root element must carry an xmlns
                // attribute; otherwise reading .Value throws NullReferenceException.
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);

                // Union of both element kinds anywhere in the tree, including entities nested
                // inside composites.
                XmlNodeList entityNodes = doc.SelectNodes("(//g2:CompositeEntity | //g2:Entity)", nsmgr);
                foreach (XmlNode entityNode in entityNodes)
                {
                    // Every selected element is expected to carry a Type attribute; the match is
                    // exact and case-sensitive.
                    if (entityNode.Attributes["Type"].InnerText == s_GuardPointEntityType)
                    {
                        // get m_eType property and check it's value, if its agitated change entity type
                        XmlElement propTypeName = entityNode.SelectSingleNode("g2:Property[ @Name = 'm_eType' ]", nsmgr) as XmlElement;
                        // An entity without a direct m_eType child keeps its old type.
                        if (propTypeName != null)
                        {
                            // Only this exact text triggers the switch; any other value leaves the
                            // entity as a plain guard point.
                            if (propTypeName.InnerText == s_GuardPointType)
                            {
                                // Only the Type attribute is rewritten; the m_eType property stays
                                // on the entity with its value.
                                entityNode.Attributes["Type"].InnerText = s_AgitatedGuardPointEntityType;
                            }
                        }
                    }
                }
                // Returned even when no entity matched, so the version advances on every
                // version-84 document.
                return 85u;
            }

            return version;
        }
    }
    #endregion

    #region scene upgrade code for all file version

    /// <summary>
    /// Converts from file version 85 to version 86
    /// </summary>
    internal sealed class SceneVersion86Upgrader : SceneUpgrader
    {
        public SceneVersion86Upgrader(SceneUpgrader successor)
            : base(successor)
        {
        }

        /// <summary>
        /// Same pattern as the 85 step: only version 85 is edited, and every other version passes
        /// through unchanged.
        /// </summary>
        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            // version 85 -> 86
            // if entity type is ZReasoningGridConfigEntity from the old module, change it to the reasoning grid module
            if (version == 85u)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);

                XmlNodeList entityNodes = doc.SelectNodes("(//g2:CompositeEntity | //g2:Entity)", nsmgr);
                foreach (XmlNode entityNode in entityNodes)
                {
                    // Exact, case-sensitive comparison; only the module part of the type path
                    // changes, and the class name stays the same.
                    if (entityNode.Attributes["Type"].InnerText == "[modules:/hitman5.moduleinfo?ZReasoningGridConfigEntity.class].entitytype")
                    {
                        entityNode.Attributes["Type"].InnerText = "[modules:/runtime.reasoninggrid.moduleinfo?ZReasoningGridConfigEntity.class].entitytype";
                    }
                }
                // Advances to 86 whether or not any entity was renamed.
                return 86u;
            }

            return version;
        }
    }
    #endregion

    #region V87 upgrader

    /// <summary>
    /// Converts from file version 86 to version 87
    /// Currently there are no changes and as such it is a dummy thing.
    /// </summary>
    internal sealed class SceneVersion87Upgrader : SceneUpgrader
    {
        /// <summary>
        /// prevVersion is derived from thisVersion, giving 86. Static field initializers run in
        /// textual order, so thisVersion must stay declared first; otherwise prevVersion would be
        /// computed while thisVersion still reads 0.
        /// </summary>
        public readonly static uint thisVersion = 87;
        public readonly static uint prevVersion = SceneVersion87Upgrader.thisVersion - 1;

        public SceneVersion87Upgrader(SceneUpgrader successor)
            : base(successor)
        {
        }

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            // version 86 -> 87
            if (version == prevVersion)
            {
                // No document changes; the step only raises the number so that the next step in
                // the chain accepts the file.
                return thisVersion;
            }

            // Any other version, including one already at 87 or higher, is returned as given.
            return version;
        }
    }

    #endregion

    #region V88 upgrader

    /// <summary>
    /// Converts from file version 87 to version 88
    /// Currently there are no changes and as such it is a dummy thing.
    /// </summary>
    internal sealed class SceneVersion88Upgrader : SceneUpgrader
    {
        /// <summary>
        /// Same derivation as the 87 step: prevVersion becomes 87, which relies on thisVersion
        /// being declared first.
        /// </summary>
        public readonly static uint thisVersion = 88;
        public readonly static uint prevVersion = SceneVersion88Upgrader.thisVersion - 1;

        public SceneVersion88Upgrader(SceneUpgrader successor)
            : base(successor)
        {
        }

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            // version 87 -> 88
            if (version == prevVersion)
            {
                // Again a number-only step with no edits to the document.
                return thisVersion;
            }

            return version;
        }
    }

    #endregion

    #region V89 upgrader

    internal class SceneVersion89Upgrader : SceneUpgrader
    {
        // current data version
        public readonly static uint thisVersion         = 89;
        /// <summary>
        /// Evaluates to 88, the only version this step edits.
        /// </summary>
        public readonly static uint prevVersion         = SceneVersion89Upgrader.thisVersion - 1;

        public SceneVersion89Upgrader(SceneUpgrader successor)
            : base(successor)
        {
        }

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            // version 88 -> 89
            if (version == prevVersion)
            {
                // hm5coverplane changes
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);
                // The entity pass below renames cover plane types and their properties. A second
                // pass afterwards renames pins on PinConnection elements.
                XmlNodeList entityNodes = doc.SelectNodes("(//g2:CompositeEntity | //g2:Entity)", nsmgr);
                foreach (XmlNode entityNode in entityNodes)
                {
                    // Change those of type hm5coverplane
                    if (entityNode.Attributes["Type"].InnerText.ToLower() == "[modules:/hitman5.moduleinfo?zhm5coverplane.class].entitytype")
                    {
                        // The type is compared in lowercase and also rewritten from the lowercased
                        // text, so the stored value becomes
                        // [modules:/hitman5.moduleinfo?ZCoverPlane.class].entitytype, with only
                        // the class name in mixed case.
                        entityNode.Attributes["Type"].InnerText = entityNode.Attributes["Type"].InnerText.ToLower().Replace("zhm5coverplane", "ZCoverPlane");
                        XmlElement propertyNode;

                        // Each property is looked up only as a direct child of this entity; a
                        // property that is absent is simply skipped.
                        propertyNode = entityNode.SelectSingleNode("g2:Property[ @Name = 'm_bDisableNPC' ]", nsmgr) as XmlElement;
                        if (propertyNode != null)
                        {
                            // SetAttribute overwrites the existing Name attribute, so the element
                            // keeps its place and its other attributes.
                            propertyNode.SetAttribute("Name", "m_bNPCUseCover");
                            // Disable flags become enable flags, so the value is negated along
                            // with the rename: stored True becomes False. Convert.ToBoolean
                            // accepts only true or false text, in any case, and throws
                            // FormatException otherwise; bool.ToString writes True or False.
                            Boolean val = Convert.ToBoolean(propertyNode.InnerText);
                            val = !val;
                            propertyNode.InnerText = val.ToString();
                        }

                        // The remaining disable flags below follow the same rename-and-negate
                        // pattern.
                        propertyNode = entityNode.SelectSingleNode("g2:Property[ @Name = 'm_bDisablePush' ]", nsmgr) as XmlElement;
                        if (propertyNode != null)
                        {
                            propertyNode.SetAttribute("Name", "m_bHeroPushNPCOverRail");
                            Boolean val = Convert.ToBoolean(propertyNode.InnerText);
                            val = !val;
                            propertyNode.InnerText = val.ToString();
                        }
                        propertyNode = entityNode.SelectSingleNode("g2:Property[ @Name = 'm_bShootOverDisabled' ]", nsmgr) as XmlElement;
                        if (propertyNode != null)
                        {
                            propertyNode.SetAttribute("Name", "m_bNPCShootOverCover");
                            Boolean val = Convert.ToBoolean(propertyNode.InnerText);
                            val = !val;
                            propertyNode.InnerText = val.ToString();
                        }

                        propertyNode = entityNode.SelectSingleNode("g2:Property[ @Name = 'm_bDisableCornerRight' ]", nsmgr) as XmlElement;
                        if (propertyNode != null)
                        {
                            propertyNode.SetAttribute("Name", "m_bCornerRightEnabled");
                            Boolean val = Convert.ToBoolean(propertyNode.InnerText);
                            val = !val;
                            propertyNode.InnerText = val.ToString();
                        }

                        propertyNode = entityNode.SelectSingleNode("g2:Property[ @Name = 'm_bDisableCornerLeft' ]", nsmgr) as XmlElement;
                        if (propertyNode != null)
                        {
                            propertyNode.SetAttribute("Name", "m_bCornerLeftEnabled");
                            Boolean val = Convert.ToBoolean(propertyNode.InnerText);
                            val = !val;
                            propertyNode.InnerText = val.ToString();
                        }

                        // The cover size is renamed, and its value is matched case-insensitively
                        // by substring, then rewritten with the new enum type prefix. Text that
                        // matches none of the three members keeps its old value under the new
                        // name.
                        propertyNode = entityNode.SelectSingleNode("g2:Property[ @Name = 'm_CoverSize' ]", nsmgr) as XmlElement;
                        if (propertyNode != null)
                        {
                            propertyNode.SetAttribute("Name", "m_eCoverSize");
                        
                            if(propertyNode.InnerText.ToLower().Contains("elowcover"))
                            {
                                propertyNode.InnerText = "ZCoverPlane.ECoverSize eLowCover";
                            }
                            else if(propertyNode.InnerText.ToLower().Contains("emediumcover"))
                            {
                                propertyNode.InnerText = "ZCoverPlane.ECoverSize eMediumCover";
                            }
                            else if(propertyNode.InnerText.ToLower().Contains("ehighcover"))
                            {
                                propertyNode.InnerText = "ZCoverPlane.ECoverSize eHighCover";
                            }
                        }

                        propertyNode = entityNode.SelectSingleNode("g2:Property[ @Name = 'm_ExtraPlaneProperty' ]", nsmgr) as XmlElement;
                        if (propertyNode != null)
                        {
                            propertyNode.SetAttribute("Name", "m_eCoverType");

                            // The cover type uses the same substring mapping. The checks run in
                            // order and the first hit wins; an unmatched value is kept as it is.
                            if(propertyNode.InnerText.ToLower().Contains("ecoveronly"))
                            {
                                propertyNode.InnerText = "ZCoverPlane.ECoverType eCoverOnly";
                            }
                            else if(propertyNode.InnerText.ToLower().Contains("ecoverandrail"))
                            {
                                propertyNode.InnerText = "ZCoverPlane.ECoverType eCoverAndRail";
                            }
                            else if(propertyNode.InnerText.ToLower().Contains("erailonly"))
                            {
                                propertyNode.InnerText = "ZCoverPlane.ECoverType eRailOnly";
                            }
                        }

                            // These two properties are only renamed, and their values carry over
                            // unchanged.
                            propertyNode = entityNode.SelectSingleNode("g2:Property[ @Name = 'm_bGiveFocusOnDumpBody' ]", nsmgr) as XmlElement;
                            if (propertyNode != null)
                            {
                                propertyNode.SetAttribute("Name", "m_bHeroGiveFocusOnDumpBody");
                            }

                            propertyNode = entityNode.SelectSingleNode("g2:Property[ @Name = 'm_bDumpedBodyHidden' ]", nsmgr) as XmlElement;
                            if (propertyNode != null)
                            {
                                propertyNode.SetAttribute("Name", "m_bHeroDumpedBodyHidden");
                            }
                    }
                }

                // PinConnection data changes- to change the pinnames associated with hitman-disguise
                entityNodes = doc.SelectNodes("(//g2:PinConnection)", nsmgr);
                // Only FromPin is rewritten; ToPin is left as it is. Every PinConnection is
                // expected to carry a FromPin attribute.
                foreach (XmlNode entityNode in entityNodes)
                {
                    // Do the PinConnection node renaming
                    if (entityNode.Attributes["FromPin"].InnerText == "OnHitmanEnterCover")
                    {
                        entityNode.Attributes["FromPin"].InnerText = "OnHeroEnterCover";
                    }

                    // After the first rename the value no longer equals this string, so at most
                    // one rename applies per connection.
                    if (entityNode.Attributes["FromPin"].InnerText == "OnHitmanLeaveCover")
                    {
                        entityNode.Attributes["FromPin"].InnerText = "OnHeroLeaveCover";
                    }
                }

                // Returns 89 even when no cover plane or pin was found.
                return thisVersion;
            }

            return version;
        }
    }

    #endregion
}
