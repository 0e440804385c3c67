/*
 * Presents a struct-typed entity property as a parent row whose children are wrappers for each
 * struct member. Member reads and writes go through the parent. The entity's stored struct value
 * is expanded into a name-to-value dictionary and one entry is read or replaced. On a write, the
 * whole struct is rebuilt and stored back.
 */
using System.Collections.Generic;

using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    /// ---
    /// Class for mapping entityproperties that are structs to property wrappers
    /// ---
    internal sealed class EntityStructPropertyWrapper : EntityPropertyWrapper
    {
        public EntityStructPropertyWrapper(EntityPropertyWrapperManager manager,
            RENNOTIX.Tools.TypeSystem.PropertyInfo propertyInfo,
            EntityPropertyWrapper parent
        ) : base(manager, propertyInfo, parent)
        {
            // The property's data type ID must resolve to a StructureType, or the cast fails. One
            // child wrapper is created per member name, and the manager chooses the kind of
            // wrapper.
            structType = (StructureType)TypeInfoManager.GetDynamicType(propertyInfo.DataTypeID);

            foreach (string subPropertyName in structType.MemberNames)
            {
                RENNOTIX.Tools.TypeSystem.PropertyInfo subProperty = structType.GetMemberPropertyInfo(subPropertyName);
                this.children.Add(manager.CreateWrapperForProperty(subProperty, this));
            }
        }

        public override IEnumerable< EntityPropertyWrapper > Children
        {
            get { return this.children; }
        }

        public override bool SingleValue
        {
            get { return this.TargetEntities.Count == 1; }
        }

        public override bool EditControlNeeded
        {
            get { return false; }
        }

        protected override object GetMember(Entity entity, EntityPropertyWrapper member)
        {
            Dictionary<string, object> structMembers = this.GetStructMemberValues(entity);
            if (structMembers == null)
            {
                return null;
            }

            return structMembers[member.PropertyInfo.Name];
        }

        protected override void SetMember(Entity entity, EntityPropertyWrapper member, object value)
        {
            // Read-modify-write: the full struct is read first and only this member's entry
            // changes, so the other members keep their current values when the struct is rebuilt
            // and written with SetSingle.
            Dictionary<string, object> structMembers = this.GetStructMemberValues(entity);
            structMembers[member.PropertyInfo.Name] = value;
            this.SetSingle( entity, structType.FromDictionary(structMembers, TypeInfoManager.GetDynamicType) );
        }

        private Dictionary<string, object> GetStructMemberValues(Entity entity)
        {
            // Returns null when the entity holds no value, and GetMember passes that on as a null
            // member value.
            Tools.Exchange.SerializedValue serializedValue = (Tools.Exchange.SerializedValue) this.Get(entity);
            if (serializedValue == null)
            {
                return null;
            }

            return this.structType.ToDictionary( serializedValue, TypeInfoManager.GetDynamicType ); 
        }

        private readonly StructureType structType;
        private readonly List<EntityPropertyWrapper> children = new List<EntityPropertyWrapper>();
    }
}
