/*
 * Shows a primitive-typed property through an enum editor when the entity names an enum as the
 * property's editor type. Reads take the number from the original wrapper and present it as a
 * serialized enum item. Writes convert the chosen item's value back to the original property's
 * type. TryCreate is the entry point and returns null whenever the override does not apply.
 */
using System;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Exchange;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    public class EntityTypeOverridePropertyWrapper : EntityPropertyWrapper
    {
        private readonly EntityPropertyWrapper originalPropertyWrapper;
        private readonly EnumType enumType;

        public EntityTypeOverridePropertyWrapper(EntityPropertyWrapperManager manager,
            RENNOTIX.Tools.TypeSystem.PropertyInfo propertyInfo,
            EntityPropertyWrapper parent,
            EntityPropertyWrapper originalWrapper, 
            EnumType enumType
        )
            : base(manager, propertyInfo, parent)
        {
            this.originalPropertyWrapper = originalWrapper;
            this.enumType = enumType;
        }

        /// <summary>
        /// Both checks must pass: the editor type ID must resolve to a type with a CLR type, and
        /// CanConvert must accept it. The new PropertyInfo keeps the original name and attributes
        /// but uses the editor type as its data type.
        /// </summary>
        public static EntityTypeOverridePropertyWrapper TryCreate(EntityPropertyWrapper originalWrapper, Entity entity)
        {
            RENNOTIX.Tools.TypeSystem.PropertyInfo originalPropertyInfo = originalWrapper.PropertyInfo;
            ResourceID editorType = entity.GetPropertyEditorType(originalPropertyInfo.Name);
            if (!IsOverrideTypeValid(editorType))
            {
                return null;
            }

            DynamicType overrideType = TypeInfoManager.GetDynamicType(editorType);
            if (CanConvert(TypeInfoManager.GetDynamicType(originalPropertyInfo.DataTypeID), overrideType))
            {
                RENNOTIX.Tools.TypeSystem.PropertyInfo newPropertyInfo = new RENNOTIX.Tools.TypeSystem.PropertyInfo(originalPropertyInfo.Name, editorType, originalPropertyInfo.Attributes);
                return new EntityTypeOverridePropertyWrapper(originalWrapper.Manager, newPropertyInfo, originalWrapper.Parent, originalWrapper, (EnumType) overrideType);
            }
            return null;
        }

        public static bool IsOverrideTypeValid(ResourceID overrideTypeID)
        {
            if (overrideTypeID == null || !overrideTypeID.IsValidResourceID())
            {
                return false;
            }
            DynamicType dynamicType = TypeInfoManager.GetDynamicType(overrideTypeID);
            return dynamicType != null && dynamicType.CLRType != null;
        }

        private static bool CanConvert(DynamicType originalType, DynamicType overrideType)
        {
            // Accepts only enum overrides of properties whose CLR type is primitive, such as int
            // or byte.
            return overrideType is EnumType && originalType.CLRType != null && originalType.CLRType.IsPrimitive;
        }


        public override object Get()
        {
            object value = this.originalPropertyWrapper.Get();
            if (value != null)
            {
                uint intValue = Convert.ToUInt32(value);
                if (this.enumType.ItemValues.Contains(intValue))
                {
                    return new SerializedValue(this.enumType.Name, this.enumType.NameForValue(intValue));
                }
            }

            return this.enumType.DefaultValue;
        }

        public override void Set(object value)
        {
            SerializedValue serializedValue = (SerializedValue) value;
            // Maps the item name back to its number and converts it, for instance to a byte for a
            // byte-typed property, before setting it through the original wrapper.
            object originalEnumValue = Convert.ChangeType(this.enumType.ValueForName(serializedValue.Content), this.originalPropertyWrapper.PropertyType);
            this.originalPropertyWrapper.Set(originalEnumValue);
        }

        protected internal override void UpdateTargetEntities()
        {
            base.UpdateTargetEntities();
            // The original wrapper is updated as well, because Get and Set delegate to it.
            this.originalPropertyWrapper.UpdateTargetEntities();
        }
    }
}
