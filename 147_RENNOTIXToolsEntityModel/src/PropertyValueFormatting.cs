using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityModel
{
    /// <summary>
    /// Contains helper methods for converting property values into a more human
    /// friendly representation.
    /// </summary>
    public static class PropertyValueFormatting
    {
        /// <summary>
        /// Converts a property value into a human friendly representation.
        /// </summary>
        /// <param name="value">The property value to convert.</param>
        /// <returns>A human friendly representation of the <code>value</code>.</returns>
        public static string ToFriendlyString(object value)
        {
            return ToFriendlyString(value, null, false);
        }

        /// <summary>
        /// Converts a property value into a human friendly representation.
        /// </summary>
        /// <param name="value">The property value to convert.</param>
        /// <param name="context">
        /// An optional context where the string is intended to be used.
        /// This context is used to convert entity IDs to a friendlier
        /// representation.
        /// 
        /// If you don't specify this parameter some data types
        /// are likely to not be entirely accurate or user friendly.
        /// </param>
        /// <returns>A human friendly representation of the <code>value</code></returns>
        public static string ToFriendlyString(object value, EntitySceneData context)
        {
            return ToFriendlyString(value, context, false);
        }

        /// <summary>
        /// Converts a property value into a human friendly representation.
        /// </summary>
        /// <param name="value">The property value to convert.</param>
        /// <param name="context">
        /// An optional context where the string is intended to be used.
        /// This context is used to convert entity IDs to a friendlier
        /// representation.
        /// 
        /// If you don't specify this parameter some data types
        /// are likely to not be entirely accurate or user friendly.
        /// </param>
        /// <param name="verbose">
        /// Whether or not the return string should display a friendlier but
        /// potentially longer string.
        /// </param>
        /// <returns>A human friendly representation of the <code>value</code></returns>
        public static string ToFriendlyString(object value, EntitySceneData context, bool verbose)
        {
            // Recursive: dictionaries and lists are formatted element by element with the same
            // context and verbosity, so nested values come out as nested brackets, for example
            // "(X: 1, Y: (2, 3))".
            if (value == null)
                return "null";

            if (value is EntityReference)
            {
                EntityReference eRef = (EntityReference)value;
                // A null exposedEntity is not equal to String.Empty, so it still takes this branch
                // and leaves a trailing "/".
                if (eRef.exposedEntity != String.Empty)
                {
                    return string.Format("{0}/{1}", GetEntityName(eRef.entityID, context, verbose), eRef.exposedEntity);
                }

                return GetEntityName(eRef.entityID, context, verbose);
            }

            if (value is EntityID)
            {
                return GetEntityName((EntityID)value, context, verbose);
            }


            // Must be checked before IList, and the key-value overload below is picked because
            // each element is a KeyValuePair.
            if (value is IDictionary<string, object>)
            {
                IDictionary<string, object> dictionary = (IDictionary<string, object>)value;

                return string.Format("({0})",
                    StringUtil.Join(", ", dictionary.Select(field => ToFriendlyString(field, context, verbose))));
            }

            if (value is IList)
            {
                IList list = (IList)value;
                return string.Format("({0})", StringUtil.Join(", ",
                    list.Cast<object>().Select(item => ToFriendlyString(item, context, verbose))));
            }

            return value.ToString();
        }

        private static string ToFriendlyString(KeyValuePair<string, object> pair, EntitySceneData context, bool verbose)
        {
            return string.Format("{0}: {1}", StringUtil.NameToDisplayName(pair.Key), ToFriendlyString(pair.Value, context, verbose));
        }

        /// <summary>
        /// Without a context, or when the ID is not found in the scene, falls back to the raw ID
        /// text. Verbose mode gives the full path, otherwise only the name.
        /// </summary>
        private static string GetEntityName(EntityID entityID, EntitySceneData context, bool verbose)
        {
            if (context == null)
                return entityID.ToString();

            EntityData entity = context.FindEntity(entityID);

            if (entity == null)
                return entityID.ToString();

            if (!verbose)
                return entity.Name;

            return entity.Path;
        }
    }
}
