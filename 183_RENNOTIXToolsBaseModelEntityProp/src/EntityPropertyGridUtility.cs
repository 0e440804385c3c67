/*
 * Builds property-grid information for one or more selected entities that share a named property:
 * a merged initial value, a multi-line tooltip comment, and read-only and agreement checks. Most
 * checks compare every entity in the selection with the first through AllEntitiesAgree, either
 * directly or by wrapping a PropertyInfo comparison in AllPropertiesAgree. Initial values are
 * resolved per entity, first from the entity itself and then through the aliases of an exposed
 * property, which can recurse into other entities of the scene. The per-entity results are then
 * folded by GetMergedInitialPropertyValues, which falls back to the type's default value and flags
 * the result as unknown whenever the values differ.
 */
namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    using RENNOTIX.Tools.G2Utility;
    using System.Collections;
    using RENNOTIX.Tools.Editor.Model;
    using ToolsBase.Model.PropertyGrid;
    using System.Linq;
    using System.Collections.Generic;
    using RENNOTIX.Tools.Editor.Model.Constraints;
    using System;
    using PropertyInfo = RENNOTIX.Tools.TypeSystem.PropertyInfo;

    public static class EntityPropertyGridUtility
    {
        public const string NULL_VALUE_TEXT = "[None]";

        public const string MULTIPLE_VALUES_TEXT = "[Multiple values]";

        public const string MULTIPLE_COUNTS_TEXT = "[Multiple counts]";

        /// <summary>
        /// Lines are appended in a fixed order: type, design-time note, unknown-value marker, alias
        /// description, parent exposure name, then help text. Help text gets no trailing newline.
        /// The type and help text come from the first entity, so the sequence must contain at least
        /// one entity, or First throws.
        /// </summary>
        public static string FormatComment(IEnumerable<Entity> entities, string propertyName)
        {
            string comment = "";
            Entity firstEntity = entities.First();
            PropertyInfo info1 = firstEntity.GetPropertyInfo(propertyName);
            RENNOTIX.Tools.G2Utility.ResourceID id1 = info1.DataTypeID;
            comment += "Type: " + TypeInfoManager.GetTypeName(id1) + "\n";

            bool isDesignTime = PropertiesAgreeOnDesignTime(entities, propertyName);
            bool isRunTimeEditable = PropertiesAgreeOnRunTimeEditable(entities, propertyName);
            // The note appears only when every entity agrees that the property is init-time. It
            // reads "Design-time only" when all entities also agree and none is run-time editable,
            // and "At least one" when they disagree on run-time editability. When all of them are
            // run-time editable, no note is added.
            if (isDesignTime && info1.IsInitTime)
            {
                if (isRunTimeEditable && !info1.IsRunTimeEditableOrConstAfterStart)
                {
                    comment += "(Design-time only property)\n";
                }
                else if (!isRunTimeEditable)
                {
                    comment += "(At least one design-time only property)\n";
                }
            }

            var propertyValueInfo = GetInitialPropertyValue(entities, propertyName);
            if (propertyValueInfo.isUnknown)
            {
                comment += "[Unknown value]\n";
            }

            if (AreAllExposedProperties(entities, propertyName))
            {
                // Each entity's alias description is compared with the first entity's description.
                // Only when all of them match is that shared text shown.
                EntitiesAgreeDelegate entitiesAgree = delegate (Entity entity1, Entity entity2)
                {
                    var aliasDescription1 = GetPropertyAliasDescription(entity1, propertyName);
                    var aliasDescription2 = GetPropertyAliasDescription(entity2, propertyName);
                    return (aliasDescription1 == aliasDescription2);
                };
                var allSameAlias = AllEntitiesAgree(entities, entitiesAgree);
                if (allSameAlias)
                {
                    var aliasDescription = GetPropertyAliasDescription(firstEntity, propertyName);
                    comment += "Exposes " + aliasDescription + "\n";
                }
                else
                {
                    comment += "Exposes [varying properties]\n";
                }
            }

            // AreAllExposedOnParent has already made sure that every entity has a non-Scene parent
            // whose lookup returns a match, so the .Name accesses in the lambda and below cannot
            // hit a null result.
            if (AreAllExposedOnParent(entities, propertyName))
            {
                EntitiesAgreeDelegate entitiesAgree = delegate (Entity entity1, Entity entity2)
                {
                    var parentPropertyName1 = entity1.Parent.FindExposedPropertyFromPropertyAlias(entity1, propertyName).Name;
                    var parentPropertyName2 = entity2.Parent.FindExposedPropertyFromPropertyAlias(entity2, propertyName).Name;
                    return (parentPropertyName1 == parentPropertyName2);
                };
                var allSameParentProperty = AllEntitiesAgree(entities, entitiesAgree);
                if (allSameParentProperty)
                {
                    var propertyName2 = firstEntity.Parent.FindExposedPropertyFromPropertyAlias(firstEntity, propertyName).Name;
                    comment += "Exposed as " + propertyName2 + "\n";
                }
                else
                {
                    comment += "Exposed as [varying names]\n";
                }
            }

            var allSameComment = PropertiesAgreeOnHelpText(entities, propertyName);
            if (allSameComment)
            {
                comment += info1.HelpText;
            }
            else
            {
                comment += "[Varying help text]\n";
            }

            return comment;
        }

        /// <summary>
        /// Resolves each entity's value separately and then merges them. When the values differ,
        /// the fallback is the default of the first entity's data type. Throws on an empty
        /// sequence, both through First and through indexing the merged list.
        /// </summary>
        public static EntityPropertyValueInfo GetInitialPropertyValue(IEnumerable<Entity> entities, string propertyName)
        {
            var allValueInfos = GetInitialPropertyValues(entities, propertyName);
            Entity entity1 = entities.First();
            object defaultValue = TypeInfoManager.GetDynamicType(entity1.GetPropertyInfo(propertyName).DataTypeID).DefaultValue;
            return GetMergedInitialPropertyValues(allValueInfos, defaultValue);
        }

        private delegate bool PropertiesAgreeDelegate(PropertyInfo propertyInfo1, PropertyInfo propertyInfo2);

        /// <summary>
        /// Compares the first entity with each later one, not neighbouring pairs, and stops at the
        /// first disagreement. An empty or one-item sequence returns true. For example, with
        /// entities A, B, C it calls entitiesAgree(A,B) and then entitiesAgree(A,C).
        /// </summary>
        public static bool AllEntitiesAgree(IEnumerable<Entity> entities, EntitiesAgreeDelegate entitiesAgree)
        {
            var enumerator = entities.GetEnumerator();
            if (enumerator.MoveNext())
            {
                Entity entity1 = enumerator.Current;
                while(enumerator.MoveNext())
                {
                    Entity entity2 = enumerator.Current;
                    if (!entitiesAgree(entity1, entity2))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static bool PropertiesAgreeOnDesignTime(IEnumerable<Entity> entities, string propertyName)
        {
            PropertiesAgreeDelegate propertiesAgree = delegate (PropertyInfo info1, PropertyInfo info2)
            {
                return (info1.IsInitTime == info2.IsInitTime);
            };
            return AllPropertiesAgree(entities, propertyName, propertiesAgree);
        }

        public static bool PropertiesAgreeOnRunTimeEditable(IEnumerable<Entity> entities, string propertyName)
        {
            PropertiesAgreeDelegate propertiesAgree = delegate (PropertyInfo info1, PropertyInfo info2)
            {
                return (info1.IsRunTimeEditableOrConstAfterStart == info2.IsRunTimeEditableOrConstAfterStart);
            };
            return AllPropertiesAgree(entities, propertyName, propertiesAgree);
        }

        public static bool PropertiesAgreeOnHelpText(IEnumerable<Entity> entities, string propertyName)
        {
            PropertiesAgreeDelegate propertiesAgree = delegate (PropertyInfo info1, PropertyInfo info2)
            {
                return (info1.HelpText == info2.HelpText);
            };
            return AllPropertiesAgree(entities, propertyName, propertiesAgree);
        }

        /// <summary>
        /// The comparison uses the types resolved by TypeInfoManager rather than the raw IDs, so
        /// two IDs that resolve to the same type count as agreeing.
        /// </summary>
        public static bool PropertiesAgreeOnDataType(IEnumerable<Entity> entities, string propertyName)
        {
            PropertiesAgreeDelegate propertiesAgree = delegate (PropertyInfo info1, PropertyInfo info2)
            {
                return TypeInfoManager.GetType(info1.DataTypeID) == TypeInfoManager.GetType(info2.DataTypeID);
            };
            return AllPropertiesAgree(entities, propertyName, propertiesAgree);
        }

        /// <summary>
        /// Adapts a PropertyInfo comparison into an entity comparison by looking up the named
        /// property on both entities for each pair.
        /// </summary>
        private static bool AllPropertiesAgree(IEnumerable<Entity> entities, string propertyName, PropertiesAgreeDelegate propertiesAgree)
        {
            EntitiesAgreeDelegate entitiesAgree = delegate (Entity entity1, Entity entity2)
                {
                    PropertyInfo info1 = entity1.GetPropertyInfo(propertyName);
                    PropertyInfo info2 = entity2.GetPropertyInfo(propertyName);

                    return propertiesAgree(info1, info2);
                };
            return AllEntitiesAgree(entities, entitiesAgree);
        }

        /// <summary>
        /// Returns true when the property is not writeable or the grid constraint forbids writing
        /// it. Otherwise the answer depends on the entity's isOverwritten flag for the property's
        /// initial value.
        /// </summary>
        public static bool IsPropertyReadOnly(Entity entity, string propertyName)
        {
            PropertyInfo info = entity.GetPropertyInfo(propertyName);
            if (info.IsWriteable && (EntityConstraints.CheckPropertyGridWritableConstraint(new Entity[] { entity }, new string[] { propertyName }, null).IsAllowed))
            {
                bool isDefault;
                bool isOverwritten;
                entity.GetInitialPropertyValue(info.Name, out isDefault, out isOverwritten);

                return isOverwritten;
            }

            return true;
        }

        /// <summary>
        /// True if any entity is read-only in the grid, and false for an empty sequence.
        /// </summary>
        public static bool AreEntitiesReadOnly(IEnumerable<Entity> entities)
        {
            return entities.Any(delegate(Entity entity)
                {
                    return EntityConstraints.IsReadOnlyInPropertyGrid(entity);
                });
        }
        
        /// <summary>
        /// Select is lazy, so Any stops checking constraints at the first entity that is not
        /// allowed. An empty sequence yields false.
        /// </summary>
        public static bool ArePropertiesReadOnly(IEnumerable<Entity> entities, string propertyName)
        {
            var result = entities.Select(delegate(Entity entity)
                {
                    return EntityConstraints.CheckPropertyGridWritableConstraint(new Entity[] { entity }, new string[] { propertyName }, null);
                });
            return result.Any(delegate(ConstraintResult result1)
                {
                    return !result1.IsAllowed;
                });
        }

        public static bool AllEntitiesHaveProperty(IEnumerable<Entity> entities, string propertyName)
        {
            return entities.All(
                (entity) =>
                {
                    return HasProperty(entity, propertyName);
                });
        }

        /// <summary>
        /// Joins each alias as "entityName:propertyName" with ", " between them, then cuts off the
        /// last two characters. For example, two aliases give "A:x, B:y, " before trimming and
        /// "A:x, B:y" after it. With no aliases the result is "[none]".
        /// </summary>
        public static string GetPropertyAliasDescription(Entity entity, string propertyName)
        {
            var scene = entity.Scene;
            string description = "";
            foreach (var alias in entity.GetPropertyAliases(propertyName))
            {
                var componentEntity = scene.FindEntity(alias.EntityID);
                description += componentEntity.Name + ":" + alias.PropertyName;
                description += ", ";
            }

            if(description.Length > 0)
            {
                description = description.Substring(0, description.Length - 2);
            }
            else
            {
                description = "[none]";
            }
            return description;
        }

        public static bool AreAllExposedProperties(IEnumerable<Entity> entities, string propertyName)
        {
            return entities.All(
                (entity) =>
                {
                    return HasExposedProperty(entity, propertyName);
                });
        }

        public static bool AreAllExposedOnParent(IEnumerable<Entity> entities, string propertyName)
        {
            return entities.All(
                (entity) =>
                {
                    return PropertyIsExposedOnParent(entity, propertyName);
                });
        }

        private static bool HasProperty(Entity entity, string propertyName)
        {
            return entity.HasPropertyInfo(propertyName);
        }

        /// <summary>
        /// A null entity or the Scene itself is never treated as having an exposed property.
        /// </summary>
        private static bool HasExposedProperty(Entity entity, string propertyName)
        {
            if ((entity == null) || (entity is Scene))
            {
                return false;
            }

            if (entity.FindExposedProperty(propertyName) == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An entity whose parent is missing or is the Scene counts as not exposed on its parent.
        /// </summary>
        private static bool PropertyIsExposedOnParent(Entity entity, string propertyName)
        {
            if ((entity.Parent == null) || (entity.Parent is Scene))
            {
                return false;
            }

            if (entity.Parent.FindExposedPropertyFromPropertyAlias(entity, propertyName) == null)
            {
                return false;
            }

            return true;
        }

        private static List<EntityPropertyValueInfo> GetInitialPropertyValues(IEnumerable<Entity> entities, string propertyName)
        {
            return entities.Select((entity) =>
                {
                    return GetInitialPropertyValue(entity, propertyName);
                }).ToList();
        }

        /// <summary>
        /// Resolution order: the entity's own initial value; if that is null, the values reached
        /// through the exposed property's aliases; if still null, the result is marked unknown and
        /// given the property's default when the entity has that property. The second step calls
        /// back into this method for each aliased entity, so chains of exposed properties are
        /// followed recursively.
        /// </summary>
        public static EntityPropertyValueInfo GetInitialPropertyValue(Entity entity, string propertyName)
        {
            var owner = GetDirectPropertyValue(entity, propertyName);
            if (owner.value == null)
            {
                owner = GetNonDirectPropertyValue(entity, propertyName);
            }

            if (owner.value == null)
            {
                owner.isUnknown = true;

                PropertyInfo property;
                if (entity.TryGetPropertyInfo(propertyName, out property))
                {
                    owner.value = Util.GetDefaultValue(property);
                }
            }
            return owner;
        }

        /// <summary>
        /// The entity fills isDefault and isOverwritten directly through out parameters while it
        /// returns the value.
        /// </summary>
        private static EntityPropertyValueInfo GetDirectPropertyValue(Entity entity, string propertyName)
        {
            var valueInfo = new EntityPropertyValueInfo();
            valueInfo.value = entity.GetInitialPropertyValue(propertyName, out valueInfo.isDefault, out valueInfo.isOverwritten);
            return valueInfo;
        }

        /// <summary>
        /// Whatever path is taken, the result is reported as default (isDefault is set at the end).
        /// A value merged from aliases is also never reported as overwritten.
        /// </summary>
        private static EntityPropertyValueInfo GetNonDirectPropertyValue(Entity entity, string propertyName)
        {
            var valueInfo = new EntityPropertyValueInfo();
            if (entity?.FindExposedProperty(propertyName) != null)
            {
                var aliasedValues = new List<EntityPropertyValueInfo>();
                foreach(var alias in entity.GetPropertyAliases(propertyName))
                {
                    // Keeps an alias result unless it is both unknown and null. This means unknown
                    // results that carry a fallback default still take part in the merge.
                    var value = GetPropertyValueFromPropertyReference(entity, alias);
                    if(value.isUnknown == false || value.value != null)
                        aliasedValues.Add(value);
                }
                {
                    var defaultValue = TypeInfoManager.GetDynamicType(entity.GetPropertyInfo(propertyName).DataTypeID).DefaultValue;
                    // With no usable alias value, the property type's default is used and the
                    // result is marked unknown.
                    if (aliasedValues.Count > 0)
                    {
                        valueInfo = GetMergedInitialPropertyValues(aliasedValues, defaultValue);
                        valueInfo.isOverwritten = false;
                    }
                    else
                    {
                        valueInfo.value = defaultValue;
                        valueInfo.isUnknown = true;
                    }
                }
            }
            else
            {
                valueInfo.isUnknown = true;
            }

            valueInfo.isDefault = true;

            return valueInfo;
        }

        /// <summary>
        /// Looks up the referenced entity by ID in the composite's scene and resolves that entity's
        /// value through the same public resolution path.
        /// </summary>
        private static EntityPropertyValueInfo GetPropertyValueFromPropertyReference(Entity composite, PropertyReference propertyReference)
        {
            var scene = composite.Scene;
            var entity = scene.FindEntity(propertyReference.EntityID);
            return GetInitialPropertyValue(entity, propertyReference.PropertyName);
        }

        /// <summary>
        /// Starts from the first entry, so the list must not be empty. Once a later value differs
        /// from the current merged value, the merged value becomes defaultValue and stays unknown,
        /// because isUnknown is only ever ORed afterwards. For example, values 5, 5, 7 give 5 and
        /// then, at 7, defaultValue with isUnknown true. isDefault survives only if every entry is
        /// default, and isOverwritten is set if any entry is.
        /// </summary>
        private static EntityPropertyValueInfo GetMergedInitialPropertyValues(List<EntityPropertyValueInfo> valueInfos, object defaultValue)
        {
            var mergedInfo = valueInfos[0];
            for(int index = 1; index < valueInfos.Count; ++index)
            {
                var valueInfo = valueInfos[index];
                if (!object.Equals(valueInfo.value, mergedInfo.value))
                {
                    mergedInfo.value = defaultValue;
                    mergedInfo.isUnknown = true;
                }
                mergedInfo.isDefault &= valueInfo.isDefault;
                mergedInfo.isOverwritten |= valueInfo.isOverwritten;
                mergedInfo.isUnknown |= valueInfo.isUnknown;
            }

            return mergedInfo;
        }

        /// <summary>
        /// Returns true only when the first target's value is non-null and every later non-null
        /// value equals it under the given comparer. Later null values are skipped rather than
        /// treated as mismatches. On a mismatch, singleValue still holds the first value. No
        /// targets gives default(T) and false.
        /// </summary>
        public static bool TryGetSingleValue<T>(IPropertyWrapper target, IEqualityComparer<T> equalityComparer, out T singleValue)
        {
            if (EnumerableUtil.IsEmpty((IEnumerable)target.TargetEntities))
            {
                singleValue = default(T);
                return false;
            }

            singleValue = (T)(object)target.Get(target.TargetEntities.First());
            if (singleValue == null)
            {
                return false;
            }

            foreach (var entity in target.TargetEntities.Skip(1))
            {
                var anotherValue = (T)(object)target.Get(entity);
                if (anotherValue != null)
                {
                    if (!equalityComparer.Equals(singleValue, anotherValue))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
