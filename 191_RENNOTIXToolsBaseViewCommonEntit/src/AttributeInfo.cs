using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Text;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.View.CommonPropertyEditors;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
    /// <summary>
    /// Holds information about one attribute of the <see cref="AttributesPropertyEditor"/>.
    /// </summary>
    sealed class AttributeInfo
    {
        #region Member Fields
        /// <summary>
        /// The string converter in use for this attribute.
        /// </summary>
        readonly TypeConverter converter;
        /// <summary>
        /// True if the attribute is multi value with an explicit default value specified.
        /// </summary>
        readonly bool multiValue;
        /// <summary>
        /// Name with multi value modifiers stripped.
        /// </summary>
        readonly string strippedName;
        /// <summary>
        /// Display name to be used. If <c>null</c> the string name is used as the display name.
        /// </summary>
        readonly string displayName;
        /// <summary>
        /// The default value to be used if the attribute is not defined (all information is undefined).
        /// </summary>
        readonly object defaultValue;
        /// <summary>
        /// Cached type.
        /// </summary>
        readonly Type type;
        #endregion // Member Fields

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">The name of the attribute. This may be multi valued if prefixed with '+-'.</param>
        /// <param name="displayName">Display name of the attribute or <c>null</c> if the string name should be used.</param>
        /// <param name="defaultValue">Default value in case the attribute is not defined.</param>
        public AttributeInfo(string name, string displayName, object defaultValue)
        {
            this.displayName = displayName;
            // A leading '+' or '-' marks a multi value attribute. Its value is then a tri-state
            // flag: true, false, or null for inherited. For example, "+tag" with default "enemy"
            // gives strippedName "tag".
            if (IsMultiValueName(name))
            {
                strippedName = GetStrippedName(name);
                multiValue = true;
                type = typeof (bool?);
            }
            else
            {
                strippedName = name;
                // A plain attribute takes its type from the default value, so defaultValue must
                // not be null here.
                type = defaultValue.GetType();
            }
            converter = TypeConverters.GetTypeConverter(type);
            this.defaultValue = defaultValue;
        }

        /// <summary>
        /// Gets the value of the attribute.
        /// </summary>
        /// <param name="attributeOverridesAlternatives">
        /// Under a multi valued attribute the attribute overrides are resolved till a non null value is found. Once this value is found on multi select, the
        /// next enumeration is skipped.
        /// This is done in order to merge attributes of type aspect compounds and entities e.g. an aspect might define a tag name and another might override it.
        /// The UI should than display the aspect overrides.
        /// </param>
        /// <returns>The value of the attribute, or the inheritance marker if the attribute is not set.</returns>
        public object GetValue(params MultiMap<string, string>[] attributeOverridesAlternatives)
        {
            if (IsMultiValue)
            {
                foreach (MultiMap<string, string> attributeOverrides in attributeOverridesAlternatives)
                {
                    // The alternatives are searched in order and the first one holding either flag
                    // wins. '+' is checked before '-', so if both are present true is returned.
                    if (attributeOverrides.Contains("+" + strippedName, (string)defaultValue))
                    {
                        return true;
                    }

                    if (attributeOverrides.Contains("-" + strippedName, (string)defaultValue))
                    {
                        return false;
                    }
                }

                // Value not specified. This would be that entity gets its default value.
                return InheritanceMarker;
            }

            foreach (MultiMap<string, string> attributeOverrides in attributeOverridesAlternatives)
            {
                // A plain attribute must have at most one value; the assert marks several values
                // as invalid data.
                List<string> attributeValue = attributeOverrides[strippedName];

                G2Debug.Assert(attributeValue.Count <= 1);

                if (attributeValue.Count == 1)
                {
                    // The stored text is parsed with the converter chosen for the attribute's
                    // type.
                    return converter.ConvertFromString(attributeValue.Single());
                }
            }

            // Value not specified. This would be that entity gets its default value.
            return InheritanceMarker;
        }

        /// <summary>
        /// Sets the value of the attribute. It must be different from <see cref="AttributesPropertyWrapper.ValuePartiallySet"/>!
        /// </summary>
        /// <param name="attributeOverrides">The entity's attribute overrides.</param>
        /// <param name="value">The new value. Must not be  <see cref="AttributesPropertyWrapper.ValuePartiallySet"/>.</param>
        public void SetValue(MultiMap<string, string> attributeOverrides, object value)
        {
            // Setting the inheritance marker deletes this attribute's entries so the value falls back
            // to inheritance. For string types that marker is a sentinel rather than null.
            if (value == InheritanceMarker)
            {
                if (IsMultiValue)
                {
                    attributeOverrides.Remove("+" + strippedName, (string)defaultValue);
                    attributeOverrides.Remove("-" + strippedName, (string)defaultValue);
                }
                else
                {
                    attributeOverrides.Remove(strippedName);
                }
                return;
            }

            KeyValuePair<string, string> entry;

            if (IsMultiValue)
            {
                // The flag is stored as "+name" or "-name" with the default value as its entry.
                // The opposite flag is left for MergeAttributeOverrides to handle.
                entry = new KeyValuePair<string, string>(((bool)value ? "+" : "-") + strippedName, (string)defaultValue);
            }
            else
            {
                entry = new KeyValuePair<string, string>(strippedName, converter.ConvertToString(value));
            }

            EntityType.MergeAttributeOverrides(attributeOverrides, new List<KeyValuePair<string, string>> { entry });
        }

        /// <summary>
        /// Gets whether the attribute is defined in the provided attribute overrides.
        /// </summary>
        /// <param name="attributeOverrides">The entity's attribute overrides.</param>
        /// <returns>True if the attribute is defined and not inherited.</returns>
        public bool IsSet(MultiMap<string, string> attributeOverrides)
        {
            if (IsMultiValue)
            {
                // Either flag counts as set; a multi value attribute is set whether it is true or
                // false.
                return attributeOverrides.ContainsKey("+" + strippedName) || attributeOverrides.ContainsKey("-" + strippedName);
            }
            return attributeOverrides.ContainsKey(strippedName);
        }

        /// <summary>
        /// Checks if the given attribute name is a multivalue attribute.
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        /// <returns>True if the attribute name is a multivalue attribute.</returns>
        public static bool IsMultiValueName(string name)
        {
            return name.StartsWith("+") || name.StartsWith("-");
        }

        /// <summary>
        /// Gets the stripped name of the given attribute.
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        /// <returns>The stripped name.</returns>
        public static string GetStrippedName(string name)
        {
            if (IsMultiValueName(name))
            {
                // Only one leading character is stripped, so "+-tag" becomes "-tag".
                return name.Substring(1);
            }
            return name;
        }

        /// <summary>
        /// Display name to be used. If <c>null</c> the string name is used as the display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (displayName != null)
                {
                    return displayName;
                }
                if (IsMultiValue)
                {
                    // The default value is shown too, because several flags can share one stripped
                    // name. For example, strippedName "tag" with default "enemy" displays as
                    // tag("enemy").
                    return string.Format("{0}(\"{1}\")", strippedName, defaultValue);
                }
                return strippedName;
            }
        }

        /// <summary>
        /// Gets the type of the attribute value.
        /// </summary>
        public Type Type
        {
            get { return type; }
        }

        /// <summary>
        /// Gets the default value for the attribute.
        /// </summary>
        public object DefaultValue
        {
            get { return defaultValue; }
        }

        /// <summary>
        /// Gets the stripped name of the attribute.
        /// </summary>
        public string StrippedName
        {
            get { return strippedName; }
        }

        /// <summary>
        /// Gets the multimap string key for the resolved value.
        /// </summary>
        public string Key
        {
            get
            {
                if (!multiValue)
                {
                    return strippedName;
                }
                // The default value is appended to make the key unique per flag. For example,
                // "tag" with default "enemy" gives "tag.enemy".
                return strippedName + "." + defaultValue; 
            }
        }

        /// <summary>
        /// Gets a flag indiciating the multi value state of the attribute.
        /// </summary>
        public bool IsMultiValue
        {
            get { return multiValue; }
        }

        /// <summary>
        /// Returns the debug string of the attribute.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            if (IsMultiValue)
            {
                // The debug text always shows '+' for multi value attributes, even when the source
                // name began with '-'.
                builder.Append("+");
            }
            builder.Append(strippedName);
            builder.AppendFormat("({0})", defaultValue);
            return builder.ToString();
        }

        /// <summary>
        /// Creates the 'marker' value to use for inherited values. It is expected that this code is adjusted if other attribute types are added!
        /// </summary>
        private object InheritanceMarker
        {
            get
            {
                // Strings use a sentinel because null is a possible string value; every other type
                // marks inheritance with null, which a nullable bool flag also holds.
                if (type == typeof (string))
                {
                    return StringAttributeTypeConverter.INHERITED_MARKER;
                }
                return null;
            }
        }
    }
}
