/*
 * Exposes an entity's properties as a list of named fields that can be read, written, added and
 * removed, through one shared instance. Field names come from the entity's property names, each
 * paired with a display name. Reads and writes go straight to the entity's property value methods.
 * SetValue and RemoveField first check through a debug assertion that the property exists, while
 * AddField writes without checking. Removing a field does not delete the property; it resets it to
 * its default value.
 */
using System.Collections.Generic;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Base.Model.EntityDataAccess
{
    public sealed class EntityDataPropertiesAccessor
        : Singleton<EntityDataPropertiesAccessor>, IEntityDataListAccessor
    {
        public string Name
        {
            get
            {
                return "(Properties)";
            }
        }

        public IEnumerable<FieldName> GetFields(EntityData entityData)
        {
            foreach (var propertyName in entityData.PropertyNames)
            {
                // Each field carries the raw property name, which GetValue and SetValue expect,
                // plus a display form from StringUtil.NameToDisplayName.
                yield return new FieldName(
                    propertyName, StringUtil.NameToDisplayName(propertyName));
            }
        }

        public object GetValue(EntityData entityData, string fieldName)
        {
            return entityData.GetPropertyValue(fieldName);
        }

        public void SetValue(EntityData entityData, string fieldName, object value)
        {
            VerifyExists(entityData, fieldName);

            entityData.SetPropertyValue(fieldName, value);
        }

        public void AddField(EntityData entityData, string fieldName, object value)
        {
            entityData.SetPropertyValue(fieldName, value);
        }

        public void RemoveField(EntityData entityData, string fieldName)
        {
            VerifyExists(entityData, fieldName);

            entityData.SetDefaultPropertyValue(fieldName);
        }

        #region private

        /// <summary>
        /// Private constructor, so instances come through the Singleton base rather than from
        /// direct construction.
        /// </summary>
        private EntityDataPropertiesAccessor()
        {
        }

        /// <summary>
        /// TryGetPropertyValue is used only for its success flag and the value read is discarded; a
        /// missing name fails the assertion with the name in the message.
        /// </summary>
        private static void VerifyExists(EntityData entityData, string fieldName)
        {
            object value;
            bool result = entityData.TryGetPropertyValue(fieldName, out value);
            G2Debug.Assert(result, string.Format("Unknown field name {0}", fieldName));
        }

        #endregion
    }
}
