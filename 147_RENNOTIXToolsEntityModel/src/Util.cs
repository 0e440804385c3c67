/*
 * Builds PropertyInfo descriptions for the properties an entity exposes, by following each exposed
 * property to the inner entity properties it refers to and taking the type and attributes from
 * there. One overload takes a type-lookup delegate, and the other wraps a ResourceID-to-EntityType
 * dictionary in such a delegate. The class also checks property names against an identifier
 * pattern.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.EntityModel
{
    public static class Util
    {
        /// <summary>
        /// An exposed property is included only if at least one of its resolved references points
        /// to an entity whose type has that property. Otherwise it is left out of the returned
        /// list.
        /// </summary>
        public static List<PropertyInfo> GetExposedPropertyInfos(EntityData entityData, GenericDelegates.Func<EntityType, EntityData> getType)
        {
            List<PropertyInfo> propertyInfos = new List<PropertyInfo>();

            foreach (ExposedPropertyInfo exposedPropertyInfo in entityData.ExposedPropertyInfos)
            {
                bool typeSet = false;
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                ResourceID typeId = new ResourceID();

                foreach (PropertyReferenceData propertyRef in entityData.ResolveExposedPropertyReferences(exposedPropertyInfo.Name, getType))
                {
                    // The entity is looked up in the scene when entityData belongs to one.
                    // Otherwise the search runs recursively from entityData itself.
                    EntityData entity = (entityData.Scene != null) ? entityData.Scene.FindEntity(propertyRef.entityID) : entityData.FindEntityRecursive(propertyRef.entityID);
                    EntityType type = getType(entity);

                    if (type != null && type.HasPropertyInfo(propertyRef.propertyName))
                    {
                        PropertyInfo propertyInfo = type.GetPropertyInfo(propertyRef.propertyName);
                        // The first matching reference supplies the data type ID and all of the
                        // attributes. Later references can only add or overwrite DESIGNONLY. For
                        // example, if the first has RTEDITABLE and the second has DESIGNONLY, the
                        // result carries both until the check below removes RTEDITABLE.
                        if (!typeSet)
                        {
                            CollectionUtil.AddRange(attributes, propertyInfo.Attributes);
                            typeId = propertyInfo.DataTypeID;
                            typeSet = true;
                        }
                        else
                        {
                            if (propertyInfo.Attributes.ContainsKey("DESIGNONLY"))
                            {
                                attributes["DESIGNONLY"] = propertyInfo.Attributes["DESIGNONLY"];
                            }
                        }
                    }
                }

                if (typeSet)
                {
                    // The exposed property's own display name and help text replace any values
                    // copied from the inner property.
                    attributes["DISPLAYNAME"] = exposedPropertyInfo.DisplayName;
                    attributes["HELPTEXT"] = exposedPropertyInfo.HelpText;
                    // DESIGNONLY takes precedence over RTEDITABLE: when both are present,
                    // RTEDITABLE is dropped.
                    if (attributes.ContainsKey("DESIGNONLY") &&
                        attributes.ContainsKey("RTEDITABLE"))
                    {
                        attributes.Remove("RTEDITABLE");
                    }

                    propertyInfos.Add(new PropertyInfo(exposedPropertyInfo.Name, typeId, attributes));
                }
            }

            return propertyInfos;
        }

        public static List<PropertyInfo> GetExposedPropertyInfos(EntityData entityData, Dictionary<ResourceID, EntityType> typeMap)
        {
            GenericDelegates.Func<EntityType, EntityData> getTypeFunc = delegate(EntityData entity)
            {
                EntityType type;
                // An unknown type resource yields null, and the loop above then skips that
                // reference.
                if (!typeMap.TryGetValue(entity.TypeResource, out type)) return null;
                return type;
            };
            return GetExposedPropertyInfos(entityData, getTypeFunc);
        }

        /// <summary>
        /// Accepts ASCII identifiers that start with a letter or underscore, followed by letters,
        /// digits or underscores. For example, "_pos2" passes, while "2pos", "my-name" and the
        /// empty string fail. Regex.IsMatch throws ArgumentNullException when the name is null.
        /// </summary>
        private static readonly Regex ValidNamePattern = new Regex(@"^[_a-zA-Z][_a-zA-Z0-9]*$");
        public static bool ValidatePropertyName(string name)
        {
            return ValidNamePattern.IsMatch(name);
        }
    }
}
