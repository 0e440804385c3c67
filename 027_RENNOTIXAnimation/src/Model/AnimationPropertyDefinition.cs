/*
 * Describes one editable property of an animation event, built from an engine structure member. It
 * holds display text, category, CLR type and default value, plus either a list of allowed option
 * names (for enums) or a list of accepted resource extensions. ConvertValue maps a value as read
 * from JSON onto that description, and IsPropertyValid wraps it so that conversion failures become
 * false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Animation.Model
{
    public class AnimationPropertyDefinition
    {
        /// <summary>
        /// The three constructors differ only in which of Options and ResourceTypes they set; at
        /// most one of the two is non-null.
        /// </summary>
        public AnimationPropertyDefinition(string name, string displayName, string category, string description, Type type, object defaultValue)
        {
            Name = name;
            DisplayName = displayName;
            Category = category;
            Description = description;
            Type = type;
            DefaultValue = defaultValue;
            Options = null;
            ResourceTypes = null;
        }

        public AnimationPropertyDefinition(string name, string displayName, string category, string description, Type type, object defaultValue, IReadOnlyList<string> options)
        {
            Name = name;
            DisplayName = displayName;
            Category = category;
            Description = description;
            Type = type;
            DefaultValue = defaultValue;
            Options = options;
            ResourceTypes = null;
        }

        /// <summary>
        /// Chosen by overload resolution over the IReadOnlyList overload when the caller passes a
        /// List&lt;string&gt;.
        /// </summary>
        public AnimationPropertyDefinition(string name, string displayName, string category, string description, Type type, object defaultValue, List<string> resourceTypes)
        {
            Name = name;
            DisplayName = displayName;
            Category = category;
            Description = description;
            Type = type;
            DefaultValue = defaultValue;
            Options = null;
            ResourceTypes = resourceTypes;
        }

        // Public API
        public string Name
        {
            get;
            private set;
        }

        public string DisplayName
        {
            get;
            private set;
        }

        public string Category
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public Type Type
        {
            get;
            private set;
        }

        public object DefaultValue
        {
            get;
            private set;
        }

        public IReadOnlyList<string> Options
        {
            get;
            private set;
        }

        public IReadOnlyList<string> ResourceTypes
        {
            get;
            private set;
        }

        /// <summary>
        /// The values offered for choice: the Options, if any.
        /// </summary>
        public IReadOnlyList<string> StandardValues
        {
            get { return Options; }
        }

        public bool HasStandardValues
        {
            // True only for definitions made with the options constructor.
            get { return Options != null; }
        }

        /// <summary>
        /// Converts a stored value (as read from JSON: long, double, string, bool) to Type. Null
        /// means the value is not accepted: null itself, or a name not among the Options.
        /// Throws when the value cannot be converted to Type.
        /// </summary>
        public object ConvertValue(object value)
        {
            if (value == null)
                return null;

            if (Options != null)
            {
                // Options are compared as exact, case-sensitive strings in invariant form; for
                // example, the long 2 is checked as "2".
                string name = Convert.ToString(value, CultureInfo.InvariantCulture);
                return Options.Contains(name) ? name : null;
            }

            // A value already of Type, such as a double for a double property, is returned
            // unchanged.
            if (Type.IsInstanceOfType(value))
                return value;
            if (Type == typeof(ResourceID))
                return new ResourceID(value.ToString());
            // Enum.Parse here is case-sensitive and also accepts numeric strings; an unknown name
            // throws ArgumentException.
            if (Type.IsEnum)
                return Enum.Parse(Type, value.ToString());
            // For example, the long 5 with Type int gives 5. A long above int.MaxValue throws
            // OverflowException, and "abc" for double throws FormatException.
            return Convert.ChangeType(value, Type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True when the property's value converts to an accepted value of this definition.
        /// </summary>
        public bool IsPropertyValid(AnimationProperty property)
        {
            try
            {
                return ConvertValue(property.Value) != null;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }
    }
}
