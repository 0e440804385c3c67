/*
 * Reads the Browsable, DisplayName and Description attributes of a reflected property. When an
 * attribute is absent, each method falls back to a default: browsable, the property's own name, or
 * an empty string.
 */
using System.ComponentModel;
using System.Reflection;

namespace memorytrackerguipart
{
    /// <summary>
    /// The component-model attributes of a property, for building columns from IMemNode.
    /// </summary>
    internal static class PropertyInfoExtensions
    {
        public static bool IsBrowsable(this PropertyInfo property)
        {
            var attribute = property.GetCustomAttribute<BrowsableAttribute>();
            // With no BrowsableAttribute, the property counts as browsable, so only an explicit
            // Browsable(false) hides it.
            return attribute == null || attribute.Browsable;
        }

        public static string GetDisplayName(this PropertyInfo property)
        {
            var attribute = property.GetCustomAttribute<DisplayNameAttribute>();
            return attribute == null ? property.Name : attribute.DisplayName;
        }

        public static string GetDescription(this PropertyInfo property)
        {
            var attribute = property.GetCustomAttribute<DescriptionAttribute>();
            return attribute == null ? string.Empty : attribute.Description;
        }
    }
}
