/*
 * Sets one named property to a value given as text on every entity picked by an entity list.
 * Replace reads the "Property name" and "Property value" entries from the operation.
 * ReplacePropertyValues then finds each item's entity, resolves the property through
 * FindEntityProperty, converts the text with the TypeConverter for the property's data type and
 * writes it. In the document current in the DOM service, writes go through CoreEntityCommands
 * inside a named composite command scope; elsewhere they go straight through SetPropertyValue.
 * Problems are recorded in each item's Errors text instead of stopping the run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.EntityReplaceEngine
{
    /// <summary>
    ///     Replace target for property values.
    /// </summary>
    internal sealed class EntityPropertyValueReplaceTarget : Singleton<EntityPropertyValueReplaceTarget>, IEntityReplaceTarget
    {

        public string DisplayName
        {
            get
            {
                return "Property value";
            }
        }

        public IEnumerable<EntityReplaceParameter> Parameters
        {
            get
            {
                return new[]
                {
                    propertyNameParameter,
                    propertyValueParameter,
                };
            }
        }

        public bool ValidateParameters(
            IDictionary<string, string> paramValues,
            out IDictionary<string, string> errors)
        {
            errors = null;
            return true;
        }

        /// <summary>
        /// Dragging onto either parameter is never accepted.
        /// </summary>
        public bool CanDragDataToParameter(
            EntityReplaceParameter parameter,
            IDataObject data,
            out string newParamValue)
        {
            newParamValue = "";
            return false;
        }

        public bool Replace(
            EntityReplaceOperation operation,
            IEntityDocument document,
            IEnumerable<EntityListItem> items)
        {
            // Both values are looked up by the parameters' display names, so the dictionary keys
            // must be exactly "Property name" and "Property value".
            var propertyName = operation.ParameterValues[propertyNameParameter.DisplayName];
            var propertyValue = operation.ParameterValues[propertyValueParameter.DisplayName];

            var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            if (document == domService.CurrentDocument)
            {
                bool ok;
                using (var scope = new CompositeCommandScope("Replacing property values"))
                {
                    ok = ReplacePropertyValues(document, items, true, propertyName, propertyValue);
                    scope.Commit();
                }
                return ok;
            }
            else
            {
                return ReplacePropertyValues(document, items, false, propertyName, propertyValue);
            }
        }

        private static bool ReplacePropertyValues(IEntityDocument document, IEnumerable<EntityListItem> items, bool inCurrentScene, string propertyName, string propertyValue)
        {
            // Caches converted values by data type ID, so entities sharing a property type reuse
            // one conversion. With value "5" and three entities whose property has the same type,
            // the converter runs once and the cached object is written to all three. Failed
            // conversions are not cached, so each later item of that type tries again and gets its
            // own error.
            var typedValues = new Dictionary<ResourceID, object>();
            var changed = false;
            foreach (var item in items)
            {
                var entity = document.SceneEntity.FindEntity(item.EntityID);
                if (entity == null)
                {
                    item.Errors = "Entity not found in the document";
                    continue;
                }
                PropertyInfo propertyInfo;
                // Only a property that is found and writeable is set; an unknown or read-only
                // property falls to the error branch below.
                if (FindEntityProperty(entity, propertyName, out propertyInfo)
                    && propertyInfo.IsWriteable)
                {
                    object typedValue;
                    if (!typedValues.TryGetValue(propertyInfo.DataTypeID, out typedValue))
                    {
                        // The converter comes from the type registered for the data type ID;
                        // without one, the item gets an error and is not written.
                        var converter = TypeConverters.GetTypeConverter(TypeInfoManager.GetType(propertyInfo.DataTypeID));
                        if (converter != null)
                        {
                            try
                            {
                                // Any exception from the converter is caught and treated like a
                                // null result, so bad text becomes an item error instead of ending
                                // the loop.
                                typedValue = converter.ConvertFromString(null, Culture.NeutralCulture, propertyValue);
                            }
                            catch
                            {
                                typedValue = null;
                            }
                            if (typedValue == null)
                            {
                                item.Errors = string.Format("Can not convert {0} to type {1}", propertyValue, propertyInfo.DataTypeID);
                            }
                            else
                            {
                                typedValues.Add(propertyInfo.DataTypeID, typedValue);
                            }
                        }
                        else
                        {
                            item.Errors = "Can not get the TypeConverter for " + propertyInfo.DataTypeID;
                        }
                    }
                    // The value, cached or freshly converted, is written and counted as a change
                    // even if the entity already held it, since no comparison is made.
                    if (typedValue != null)
                    {
                        changed = true;
                        if (inCurrentScene)
                        {
                            CoreEntityCommands.SetProperty(entity, propertyInfo.Name, typedValue);
                        }
                        else
                        {
                            entity.SetPropertyValue(propertyInfo.Name, typedValue);
                        }
                    }
                }
                else
                {
                    item.Errors = "Writable property " + propertyName + " not found";
                }
            }
            return changed;
        }

        /// <summary>
        /// Resolves a property in three steps and stops at the first hit: an exact lookup through
        /// TryGetPropertyInfo, then a case-insensitive compare with each property's Name, then one
        /// with its display name. So "position" finds a property named "Position" in the second
        /// step.
        /// </summary>
        private static bool FindEntityProperty(
            Entity entity,
            string propertyName,
            out PropertyInfo propInfo)
        {
            // test the property name
            if (entity.TryGetPropertyInfo(propertyName, out propInfo))
            {
                return true;
            }

            // try case-insensitive via the name and the display name
            foreach (var info in entity.PropertyInfos)
            {
                if (propertyName.Equals(info.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    propInfo = info;
                    return true;
                }
                // The display name falls back to one generated from the property name when it is
                // empty or identical to the name, so user text can match that generated form.
                var displayName = info.DisplayName == info.Name || string.IsNullOrEmpty(info.DisplayName)
                    ? StringUtil.NameToDisplayName(info.Name)
                    : info.DisplayName;
                if (propertyName.Equals(displayName, StringComparison.InvariantCultureIgnoreCase))
                {
                    propInfo = info;
                    return true;
                }
            }
            propInfo = null;
            return false;
        }

        private EntityPropertyValueReplaceTarget()
        {
            propertyNameParameter = new EntityReplaceParameter
            {
                DisplayName = "Property name",
                Validator = ValidatePropertyName,
            };
            // No Validator is set, so any text is accepted here; whether it fits the property's
            // type is only found out at conversion time in ReplacePropertyValues.
            propertyValueParameter = new EntityReplaceParameter
            {
                DisplayName = "Property value"
            };
        }

        private readonly EntityReplaceParameter propertyNameParameter;
        private readonly EntityReplaceParameter propertyValueParameter;

        /// <summary>
        /// Accepts a letter followed by letters, digits or underscores. Because of the length check
        /// a name must have at least one character, so "a" and "a1" are both accepted.
        /// </summary>
        private static bool ValidatePropertyName(
            string value,
            out string errorMessage)
        {
            // Set before the checks so that each rejecting return carries the message.
            errorMessage = "Invalid property name";
            if (value.Length > 0)
            {
                // char.IsLetter also takes Unicode letters, so "é1" passes, while "_x" and "1x"
                // fail here. Later characters fail on anything other than a letter, a digit or
                // '_', as in "x-y".
                if (!char.IsLetter(value[0]))
                {
                    return false;
                }
                for (var i = 1; i < value.Length; ++i)
                {
                    if (!char.IsLetterOrDigit(value[i])
                        && value[i] != '_')
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }
    }
}
