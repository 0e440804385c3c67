/*
 * Extension methods that read standard component-model attributes and named
 * G2PropertyConstraintAttribute values from an IPropertyWrapper. Every constraint lookup goes
 * through TryGetParsedConstraintText, which scans the wrapper's attributes in order and takes the
 * first match by exact, case-sensitive name.
 */
using System.ComponentModel;
using System.Linq;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    /// <summary>
    /// Contains static helper methods for dealing with an IPropertyWrapper.
    /// </summary>
    public static class PropertyWrapperUtil
    {
        public static object GetDefaultValue(this IPropertyWrapper wrapper)
        {
            // SingleOrDefault yields null when no attribute is present but throws if the wrapper
            // returns more than one.
            DefaultValueAttribute attribute = wrapper.GetAttributes<DefaultValueAttribute>().SingleOrDefault();
            return attribute == null ? null : attribute.Value;
        }

        public static string GetDisplayName(this IPropertyWrapper wrapper)
        {
            DisplayNameAttribute attribute = wrapper.GetAttributes<DisplayNameAttribute>().SingleOrDefault();
            return attribute == null ? null : attribute.DisplayName;
        }

        /// <summary>
        /// Gets the value of the named <see cref="G2PropertyConstraintAttribute"/> annotating the property.
        /// </summary>
        public static string GetParsedConstraintText(this IPropertyWrapper wrapper, string name)
        {
            string value;
            if (!wrapper.TryGetParsedConstraintText(name, out value))
            {
                // Reports the missing constraint through G2Debug.Fail and then returns null, so
                // callers must still handle null.
                G2Debug.Fail("Could not find required property constraint \"{0}\".", name);
                return null;
            }

            return value;
        }

        public static bool HasParsedConstraintText(this IPropertyWrapper wrapper, string name)
        {
            string value;
            return wrapper.TryGetParsedConstraintText(name, out value);
        }

        public static bool TryGetParsedConstraintText(this IPropertyWrapper wrapper, string name, out string value)
        {
            // When several constraints share a name, only the first one returned by GetAttributes
            // is used, and value is null on a miss.
            foreach (G2PropertyConstraintAttribute attribute in wrapper.GetAttributes<G2PropertyConstraintAttribute>())
            {
                if (attribute.Name == name)
                {
                    value = attribute.Value;
                    return true;
                }
            }

            value = null;
            return false;
        }
    }
}
