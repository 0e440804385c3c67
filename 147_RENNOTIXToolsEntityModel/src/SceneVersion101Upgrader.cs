/*
 * Moves scenes from version 100 to 101 by rewriting entity ids from dashed GUID form to the same
 * hex digits without dashes. The ids sit in attributes, element text and semicolon-separated
 * reference lists. UpgradeNodes runs a per-node delegate over each XPath selection in turn.
 * Afterwards the whole document text is searched for dashed GUIDs, and if any remain an error is
 * traced and 100 is returned.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.EntityModel
{
    // Upgrades the scene so the EntityIDs are in the new format (without brackets or dashes)
    internal sealed class SceneVersion101Upgrader : SceneUpgrader
    {
        private delegate void UpgradeNodeDelegate(XmlNode node);

        private const string OPTIONAL_ENTITY_NAME_PATTERN = ".*";
        private const string OPTIONAL_ENTITY_REFERENCE_PATTERN = @"(/.*)?";
        private const string GUID_8DIGIT_PATTERN = @"([A-Fa-f0-9]{8})";
        private const string GUID_4DIGIT_PATTERN = @"([A-Fa-f0-9]{4})";
        private const string GUID_12DIGIT_PATTERN = @"([A-Fa-f0-9]{12})";
        private const string GUID_PATTERN = GUID_8DIGIT_PATTERN + "-" + GUID_4DIGIT_PATTERN + "-" + GUID_4DIGIT_PATTERN + "-" + GUID_4DIGIT_PATTERN + "-" + GUID_12DIGIT_PATTERN;      

        private const string ENTITY_ID_SEARCH_PATTERN = OPTIONAL_ENTITY_NAME_PATTERN + GUID_PATTERN + OPTIONAL_ENTITY_REFERENCE_PATTERN;
        /// <summary>
        /// Groups 1 to 5 are the GUID's five hex runs and group 6 is the optional "/..." tail. The
        /// leading .* has no group, so text before the GUID is dropped. Example:
        /// "aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee/Sub" becomes
        /// "aaaaaaaabbbbccccddddeeeeeeeeeeee/Sub".
        /// </summary>
        private const string ENTITY_ID_REPLACEMENT_PATTERN = "$1$2$3$4$5$6";

        /// <summary>
        /// Anchored at both ends, so Replace changes a value only when the whole string fits.
        /// Anything else, such as a GUID followed by "}", comes back as it was.
        /// </summary>
        private static Regex entityIdRegex = new Regex("^" + ENTITY_ID_SEARCH_PATTERN + "$", RegexOptions.Compiled);
        /// <summary>
        /// The same GUID shape with its groups removed and no anchors, used to find leftover dashed
        /// GUIDs anywhere in the document.
        /// </summary>
        private static Regex entityIdSearchRegex = new Regex(GUID_PATTERN.Replace("(", "").Replace(")", ""), RegexOptions.Compiled);

        public static readonly uint thisVersion = 101;
        public static readonly uint prevVersion = 100;

        public SceneVersion101Upgrader(SceneUpgrader successor)
            : base(successor)
        {
        }

        protected override uint OnUpgrade(XmlDocument doc, uint version)
        {
            if (version == prevVersion)
            {
                XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
                nsm.AddNamespace("g2", doc.DocumentElement.Attributes["xmlns"].Value);

                // Upgrade Entity and CompositeEntity-Nodes
                UpgradeNodes(doc, nsm, "(//g2:CompositeEntity | //g2:Entity)", node =>
                {
                    UpgradeEntityIdAttribute(node, "ID");
                });

                // Upgrade PropertyAlias-Nodes
                UpgradeNodes(doc, nsm, "//g2:PropertyAlias", node =>
                {
                    UpgradeEntityIdAttribute(node, "EntityID");
                });

                // Upgrade ExposedEntity-Nodes
                UpgradeNodes(doc, nsm, "//g2:ExposedEntity", UpgradeEntityIdNode);

                // Upgrade ExposedInterface-Nodes
                UpgradeNodes(doc, nsm, "//g2:ExposedInterface", UpgradeEntityIdNode);

                // Upgrade EntityReference-Properties
                UpgradeNodes(doc, nsm, "//g2:Property[@Type='RENNOTIX.Tools.EntityModel.EntityReference']", UpgradeEntityIdNode);

                // Upgrade EntityReference-ListProperties
                UpgradeNodes(doc, nsm, "//g2:Property[@Type='System.Collections.Generic.List`1[RENNOTIX.Tools.EntityModel.EntityReference]']", UpgradeEntityRefListProperty);

                // Upgrade PinConnection-Nodes
                UpgradeNodes(doc, nsm, "//g2:PinConnection", UpgradePinConnectionXmlNode);

                // Upgrade ExtraData-Entries
                UpgradeNodes(doc, nsm, "//g2:ExtraDataElement[@Type='RENNOTIX.Tools.G2Utility.EntityID']", UpgradeEntityIdNode);

                // Check for any entity-id-ish strings lying around unconverted.
                if (entityIdSearchRegex.IsMatch(doc.InnerXml))
                {
                    // The scan covers the whole serialized XML, so any GUID-shaped text counts.
                    // Returning version here leaves Version at 100 while the edits made above stay
                    // in the document.
                    var matches = entityIdSearchRegex.Matches(doc.InnerXml);
                    var matchesText = string.Join("\n", from System.Text.RegularExpressions.Match match in matches select match.ToString());

                    TraceSink.TraceError("Scene Upgrade", "Failed to fully upgrade a file to version {0}. The upgraded file still has the following old-format entity ids (GUIDs) in it:\n{1}", thisVersion, matchesText);
                    return version;
                }

                return thisVersion;
            }
            return version;
        }

        private static void UpgradeNodes(XmlDocument doc, XmlNamespaceManager nsm, string nodesXPath, UpgradeNodeDelegate upgradeDelegate)
        {
            // All nodes are selected before any delegate runs, and each delegate edits its node in
            // place.
            XmlNodeList nodes = doc.SelectNodes(nodesXPath, nsm);
            foreach (XmlNode node in nodes)
            {
                upgradeDelegate(node);
            }
        }

        /// <summary>
        /// Both ends of a connection hold entity ids, and a missing or empty attribute is skipped.
        /// </summary>
        private static void UpgradePinConnectionXmlNode(XmlNode pinConnectionNode)
        {
            UpgradeEntityIdAttribute(pinConnectionNode, "FromEntity");
            UpgradeEntityIdAttribute(pinConnectionNode, "ToEntity");
        }

        private static void UpgradeEntityRefListProperty(XmlNode propertyNode)
        {
            string entityRefListString = propertyNode.InnerText;
            propertyNode.InnerText = UpgradeEntityRefListString(entityRefListString);
        }

        private static void UpgradeEntityIdNode(XmlNode node)
        {
            // Empty text is left alone, and text that does not fit the pattern passes through
            // Replace unchanged.
            if (!string.IsNullOrEmpty(node.InnerText))
            {
                node.InnerText = UpgradeEntityId(node.InnerText);
            }
        }

        private static void UpgradeEntityIdAttribute(XmlNode node, string attributeName)
        {
            // Missing attributes are skipped instead of throwing.
            if (node.Attributes[attributeName] != null && !string.IsNullOrEmpty(node.Attributes[attributeName].InnerText))
            {
                node.Attributes[attributeName].InnerText = UpgradeEntityId(node.Attributes[attributeName].InnerText);
            }
        }

        private static string UpgradeEntityId(string oldEntityId)
        {
            return entityIdRegex.Replace(oldEntityId, ENTITY_ID_REPLACEMENT_PATTERN);
        }

        private static string UpgradeEntityRefListString(string entityRefListString)
        {
            // Example: "{aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee};{...}" is split on ';', each item
            // loses its braces, its GUID is compacted, and braces are put back. Items that had no
            // braces come back wrapped in braces too, and an empty string yields "{}".
            string[] oldEntityIds = entityRefListString.Split(';');
            System.Collections.Generic.List<string> newEntityIds = new System.Collections.Generic.List<string>();
            foreach (string oldEntityId in oldEntityIds)
            {
                //Strip Curly Braces if they are there 
                string cleanOldEntityId = (oldEntityId.StartsWith("{") && oldEntityId.EndsWith("}")) ? oldEntityId.Substring(1, oldEntityId.Length - 2) : oldEntityId;

                // {{ and }} are Format escapes that put literal braces around the id.
                string newEntityId = string.Format("{{{0}}}", UpgradeEntityId(cleanOldEntityId));
                newEntityIds.Add(newEntityId);
            }
            string newEntityRefListString = string.Join(";", newEntityIds);
            return newEntityRefListString;
        }
    }
}
