/*
 * Rewrites the Type attribute of entity XML nodes in place. SceneUpgraderUtil_EntityType swaps the
 * whole lower-cased type through a lookup table. SceneUpgraderUtil_EntityTypePartial replaces the
 * first table key found inside the type. ChangeEntityType lets a caller's delegate compute the new
 * type.
 */
using System.Collections.Generic;
using System.Xml;

namespace RENNOTIX.Tools.EntityModel
{
    public class SceneUpgraderUtil_EntityType
    {
        public SceneUpgraderUtil_EntityType(Dictionary<string, string> entityTypeConversion)
        {
            m_Conversion = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> kvP in entityTypeConversion)
            {
                // Keys are lowered so the lowered Type matches them whatever its case. Keys that
                // differ only by case collapse to the last one seen, and values keep their case.
                m_Conversion[kvP.Key.ToLower()] = kvP.Value;
            }
        }

        public bool TryUpgrade(XmlNode entityNode)
        {
            // A node without a Type attribute throws here rather than returning false.
            string sEntityType = entityNode.Attributes["Type"].InnerText.ToLower();

            string sNewEntityType;
            if (m_Conversion.TryGetValue(sEntityType, out sNewEntityType))
            {
                entityNode.Attributes["Type"].InnerText = sNewEntityType;
                return true;
            }

            return false;
        }

        private Dictionary<string, string> m_Conversion;
    }

    public static class SceneUpgraderUtil_EntityTypeExtension
    {
        public static void ChangeEntityType(this XmlNode entityNode, System.Func<System.Xml.XmlNode, string, string> typeChangeDelegate)
        {
            if (entityNode.Attributes == null)
                return;
            var typeAtrribute = entityNode.Attributes["Type"];
            if (typeAtrribute == null)
                return;

            var entityType = typeAtrribute.InnerText.ToLower();
            // The delegate gets the lowered type, and returning null leaves the attribute as it
            // was.
            var newEntityType = typeChangeDelegate(entityNode, entityType);
            if (newEntityType != null)
                typeAtrribute.InnerText = newEntityType;
        }
    }

    public class SceneUpgraderUtil_EntityTypePartial
    {
        public SceneUpgraderUtil_EntityTypePartial(Dictionary<string, string> entityTypeConversion)
        {
            m_Conversion = entityTypeConversion;
        }

        public bool TryUpgrade(XmlNode entityNode)
        {
            string sEntityType = entityNode.Attributes["Type"].InnerText.ToLower();

            foreach (KeyValuePair<string, string> kvP in m_Conversion)
            {
                // The search ignores case, but sTemp keeps the original spelling, so Replace swaps
                // every occurrence of that exact spelling. Example: Type "OldBrickX" with key
                // "brick" and value "Block" gives index 3, sTemp "Brick" and result "OldBlockX".
                // Only the first matching key in dictionary order is applied.
                int iIndex = sEntityType.IndexOf(kvP.Key.ToLower());
                int iLength = kvP.Key.Length;
                if (iIndex >= 0)
                {
                    string sTemp = entityNode.Attributes["Type"].InnerText.Substring(iIndex, iLength);
                    entityNode.Attributes["Type"].InnerText = entityNode.Attributes["Type"].InnerText.Replace(sTemp, kvP.Value);
                    return true;
                }
            }
            return false;
        }

        private Dictionary<string, string> m_Conversion;
    }
}
