using System;
using System.Collections.Generic;

namespace RENNOTIX.Animation.Model
{
    /// <summary>
    /// Describes one editable member of an engine event structure. At most one of Options and
    /// ResourceTypes is set.
    /// </summary>
    public class AnimationPropertyDefinition
    {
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

        /// <summary>
        /// Options lists the allowed names, as used for enum members.
        /// </summary>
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
        /// ResourceTypes lists the source extensions a resource reference member accepts.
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
    }
}
