/*
 * Exposes an entity's type resource as a single read-write field named "(Type)". The static key
 * pairs the accessor name with that field name, and GetFields yields only that key. GetValue
 * accepts the field name in any letter case, while SetValue asserts an exact match. The value
 * written must be a ResourceID, or the cast throws.
 */
using System;
using System.Collections.Generic;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Base.Model.EntityDataAccess
{
    public sealed class EntityDataTypeAccessor
        : Singleton<EntityDataTypeAccessor>, IEntityDataReadWriteAccessor
    {
        #region private

        private const string ACCESSOR_NAME = "(Type)";
        private const string FIELD_NAME = "(Type)";

        #endregion

        /// <summary>
        /// Public static key, built once, that identifies this accessor's only field.
        /// </summary>
        public static readonly FieldKey field =
            new FieldKey(ACCESSOR_NAME, new FieldName(FIELD_NAME));

        public string Name
        {
            get
            {
                return "(Type)";
            }
        }

        public IEnumerable<FieldName> GetFields(EntityData entityData)
        {
            yield return field.FieldName;
        }

        public object GetValue(EntityData entityData, string fieldName)
        {
            G2Debug.Assert(fieldName.Equals(FIELD_NAME,
                StringComparison.InvariantCultureIgnoreCase));

            return entityData.TypeResource;
        }

        public void SetValue(EntityData entityData, string fieldName, object value)
        {
            G2Debug.Assert(fieldName == FIELD_NAME);

            entityData.TypeResource = (ResourceID)value;
        }

        #region private

        private EntityDataTypeAccessor()
        {
        }

        #endregion
    }
}
