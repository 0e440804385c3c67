/*
 * Extension helpers that read an XML node's attribute as a string, bool, int, float or enum,
 * returning the caller's default when the attribute is missing or fails to parse. Each one reads
 * node.Attributes, which is null for non-element nodes, so they expect an element.
 * GetAttributeOrElementString also falls back to a child element of the same name.
 */
using System;
using System.Xml;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public static class XmlExtensions
    {
        #region Methods

        public static string GetAttributeString(this XmlNode node, string attributeName, string defaultValue = null)
        {
            var value = node.Attributes[attributeName];
            if (value != null)
                return value.Value;
            return defaultValue;
        }

        /// <summary>
        /// Tries a boolean literal first, case-insensitively, then an integer: "True" gives true,
        /// "0" gives false, "2" gives true, and "yes" falls back to the default.
        /// </summary>
        public static bool GetAttributeBoolean(this XmlNode node, string attributeName, bool defaultValue)
        {
            var value = node.Attributes[attributeName];
            if (value != null)
            {
                if (Boolean.TryParse(value.Value, out bool valueBool))
                {
                    return valueBool;
                }
                if (Int32.TryParse(value.Value, out int valueInt))
                {
                    return valueInt != 0;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Parses with the current culture's number format, unlike GetAttributeFloat.
        /// </summary>
        public static Int32 GetAttributeInt(this XmlNode node, string attributeName, Int32 defaultValue)
        {
            var value = node.Attributes[attributeName];
            if (value != null)
            {
                if (Int32.TryParse(value.Value, out int valueInt))
                {
                    return valueInt;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// The invariant culture keeps "." as the decimal point whatever the machine locale;
        /// AllowThousands lets "1,000.5" parse as 1000.5.
        /// </summary>
        public static float GetAttributeFloat(this XmlNode node, string attributeName, float defaultValue)
        {
            var value = node.Attributes[attributeName];
            if (value != null)
            {
                if (Single.TryParse(value.Value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out float valueFloat))
                {
                    return valueFloat;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Enum.TryParse here is case-sensitive and also accepts numeric strings, so "3" yields the
        /// value 3 even if no member has it.
        /// </summary>
        public static TEnum GetAttributeEnum<TEnum>(this XmlNode node, string attributeName, TEnum defaultValue) where TEnum : struct
        {
            var value = node.Attributes[attributeName];
            if (value != null)
            {
                if (Enum.TryParse(value.Value, out TEnum valueEnum))
                {
                    return valueEnum;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// An attribute wins over a child element of the same name. The name is used as an XPath,
        /// so the first matching child is taken, and its InnerText joins all of its descendant
        /// text.
        /// </summary>
        public static string GetAttributeOrElementString(this XmlNode node, string attributeOrElementName, string defaultValue = null)
        {
            XmlAttribute attribute = node.Attributes[attributeOrElementName];
            if (attribute != null)
                return attribute.Value;

            XmlNode element = node.SelectSingleNode(attributeOrElementName);
            if (element != null)
                return element.InnerText;

            return defaultValue;
        }

        #endregion Methods
    }

}
