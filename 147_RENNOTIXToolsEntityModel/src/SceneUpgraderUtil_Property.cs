/*
 * Upgrades one named property on entities of one type. Upgrade filters entity nodes by Type,
 * ignoring case, finds the direct Property child whose Name matches exactly, and hands it to
 * OnUpgrade. PropertyName renames that element. The type, bool-flip and enum subclasses each call
 * that rename first, then set a new Type attribute, negate the boolean text, or rewrite enum names
 * inside the text.
 */
using System.Collections.Generic;
using System.Xml;

namespace RENNOTIX.Tools.EntityModel
{
    internal abstract class SceneUpgraderUtil_Property
    {
        protected string m_sEntityType;
        protected string m_sPropertyName;

        public SceneUpgraderUtil_Property(string sEntityType, string sPropertyName)
        {
            // all upgrader conversions happen on lower-case entity and property names
            m_sEntityType = sEntityType.ToLower();
            m_sPropertyName = sPropertyName;
        }

        public void Upgrade(XmlNamespaceManager nsm, XmlNode entityNode)
        {
            // The stored type is already lowered, so only the node's value needs lowering. A node
            // without a Type attribute throws.
            if (entityNode.Attributes["Type"].InnerText.ToLower() != m_sEntityType)
                return;

            // property names (ref: Entities/Entity) are not case-sensitive and stored as-is, so
            // we search for the exact match, rather than the lower-case property name
            XmlElement propertyNode = entityNode.SelectSingleNode("g2:Property[ @Name = '" + m_sPropertyName + "' ]", nsm) as XmlElement;
            if (propertyNode != null)
            {
                OnUpgrade(propertyNode);
            }
        }

        protected abstract void OnUpgrade(XmlElement propertyNode);
    }

    internal class SceneUpgraderUtil_PropertyName : SceneUpgraderUtil_Property
    {
        public string m_sNewPropertyName;

        public SceneUpgraderUtil_PropertyName(string sEntityType, string sPropertyName, string sNewPropertyName)
            : base(sEntityType, sPropertyName)
        {
            m_sNewPropertyName = sNewPropertyName;
        }

        protected override void OnUpgrade(XmlElement propertyNode)
        {
            // set the new name as is
            propertyNode.SetAttribute("Name", m_sNewPropertyName);
        }
    }

    internal class SceneUpgraderUtil_PropertyType : SceneUpgraderUtil_PropertyName
    {
        public string m_sNewPropertyType;

        public SceneUpgraderUtil_PropertyType(string sEntityType, string sPropertyName, string sNewPropertyName, string sNewPropertyType)
            : base(sEntityType, sPropertyName, sNewPropertyName)
        {
            m_sNewPropertyType = sNewPropertyType;
        }

        protected override void OnUpgrade(XmlElement propertyNode)
        {
            base.OnUpgrade(propertyNode);

            // This runs after the base rename, so Name and Type change together on the same
            // element.
            propertyNode.SetAttribute("Type", m_sNewPropertyType);
        }
    }

    internal class SceneUpgraderUtil_PropertyBoolFlipValue : SceneUpgraderUtil_PropertyName
    {
        public SceneUpgraderUtil_PropertyBoolFlipValue(string sEntityType, string sPropertyName, string sNewPropertyName)
            : base(sEntityType, sPropertyName, sNewPropertyName)
        {
        }

        protected override void OnUpgrade(XmlElement propertyNode)
        {
            base.OnUpgrade(propertyNode);

            // Convert.ToBoolean accepts "True" or "False" in any case and throws FormatException
            // on other text. The result is written back as "True" or "False".
            bool bOldValue = System.Convert.ToBoolean(propertyNode.InnerText);
            bool bNewValue = !bOldValue;
            propertyNode.InnerText = bNewValue.ToString();
        }
    }

    internal class SceneUpgraderUtil_PropertyEnum : SceneUpgraderUtil_PropertyName
    {
        /// <summary>
        /// Pairs a lowered old enum name with its replacement.
        /// </summary>
        private sealed class EnumValueMapping
        {
            public EnumValueMapping(string sOldName, string sNewName)
            {
                m_sOldName = sOldName;
                m_sNewName = sNewName;
            }

            public string OldName()
            {
                return m_sOldName;
            }

            public string NewName()
            {
                return m_sNewName;
            }

            private string m_sOldName;
            private string m_sNewName;
        }

        public SceneUpgraderUtil_PropertyEnum(string sEntityType, string sPropertyName, string sNewPropertyName)
            : base(sEntityType, sPropertyName, sNewPropertyName)
        {
            m_enumValueMappings = new List<EnumValueMapping>();
        }

        protected override void OnUpgrade(XmlElement propertyNode)
        {
            base.OnUpgrade(propertyNode);

            foreach (EnumValueMapping enumValueMapping in m_enumValueMappings)
            {
                // Mappings run in the order they were added, each on the text left by earlier
                // ones. The search ignores case, but Replace swaps every occurrence of the found
                // spelling. Example: text "Mode_Fast" with "fast" mapped to "Quick" gives index 5,
                // sTemp "Fast" and result "Mode_Quick".
                int iIndex = propertyNode.InnerText.ToLower().IndexOf(enumValueMapping.OldName());
                int iLength = enumValueMapping.OldName().Length;
                if (iIndex >= 0)
                {
                    string sTemp = propertyNode.InnerText.Substring(iIndex, iLength);
                    propertyNode.InnerText = propertyNode.InnerText.Replace(sTemp, enumValueMapping.NewName());
                }
            }
        }

        public void AddEnumValueMapping(string sOldName, string sNewName)
        {
            // The old name is lowered here because OnUpgrade searches lowered text. The new name
            // keeps its case.
            m_enumValueMappings.Add(new EnumValueMapping(sOldName.ToLower(), sNewName));
        }

        private List<EnumValueMapping> m_enumValueMappings;
    }
}
