using System;
using RENNOTIX.Tools.Exchange;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    /// <summary>
    /// Specifies the set of values that are valid for the target enum type.
    /// </summary>
    /// <remarks>
    /// See also <see cref="G2PropertyConstraintAttribute"/>.
    /// </remarks>
    public sealed class G2EnumValuesAttribute : Attribute
    {
        /// <summary>
        /// Arrays are stored as given, not copied, so callers must not mutate them afterwards;
        /// nothing here checks that the three arrays have matching lengths or are non-null.
        /// </summary>
        public G2EnumValuesAttribute(SerializedValue[] enumValues, string[] displayNames, string[] deprecatedNames)
        {
            this.enumValues = enumValues;
            this.displayNames = displayNames;
            this.deprecatedNames = deprecatedNames;
        }

        public SerializedValue[] EnumValues
        {
            get { return enumValues; }
        }

        public string[] DisplayNames
        {
            get { return displayNames; }
        }

        public string[] DeprecatedNames
        {
            get { return deprecatedNames; }
        }

        private readonly SerializedValue[] enumValues;
        private readonly string[] displayNames;
        private readonly string[] deprecatedNames;
    }
}
