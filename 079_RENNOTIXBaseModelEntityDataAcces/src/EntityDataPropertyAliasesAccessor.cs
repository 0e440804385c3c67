/*
 * Exposes an entity's property aliases as list fields, where each field name is an alias key and
 * its value is a List<PropertyReferenceData>. GetFields yields bare names with no display names.
 * SetValue replaces an alias by removing it and then re-adding each reference from the supplied
 * list. The value passed in must be that list type, or the cast in AddField throws. Missing
 * aliases are reported through debug assertions.
 */
using System.Collections.Generic;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Base.Model.EntityDataAccess
{
    public sealed class EntityDataPropertyAliasesAccessor
        : Singleton<EntityDataPropertyAliasesAccessor>, IEntityDataListAccessor
    {
        public string Name
        {
            get
            {
                return "(Property aliases)";
            }
        }

        public IEnumerable<FieldName> GetFields(EntityData entityData)
        {
            foreach (var propertyName in entityData.PropertyAliases.Keys)
            {
                yield return new FieldName(propertyName);
            }
        }

        public object GetValue(EntityData entityData, string fieldName)
        {
            // The assertion flags a name whose reference collection is null or empty.
            var references = entityData.PropertyAliases[fieldName];
            G2Debug.Assert(!references.IsNullOrEmpty(),
                "Unknown field name {0}", fieldName);

            return references;
        }

        public void SetValue(EntityData entityData, string fieldName, object value)
        {
            // The order matters: removal asserts that the alias already exists, so SetValue cannot
            // create a new alias without tripping the assertion. The add then rebuilds the alias
            // from the new list.
            RemoveField(entityData, fieldName);
            AddField(entityData, fieldName, value);
        }

        public void AddField(EntityData entityData, string fieldName, object value)
        {
            foreach (var reference in (List<PropertyReferenceData>)value)
            {
                // Add is called once per reference under the same name, so one alias name can map
                // to several references.
                entityData.PropertyAliases.Add(fieldName, reference);
            }
        }

        public void RemoveField(EntityData entityData, string fieldName)
        {
            // Remove returns false when no alias has this name, and the assertion flags that case.
            bool result = entityData.PropertyAliases.Remove(fieldName);
            G2Debug.Assert(result, string.Format("Unknown field name {0}", fieldName));
        }

        #region private

        private EntityDataPropertyAliasesAccessor()
        {
        }

        #endregion
    }
}
