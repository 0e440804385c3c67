/*
 * Presents an entity's attribute overrides as a special "(Attributes)" property in the "(Entity
 * Info)" category. Get returns the overrides held in the entity data, and each per-entity set
 * passes the value to SetEntityAttributeOverrides under the "Setting entity attributes" command
 * name. The static descriptor is shared by all instances and by SpecialWrapperPropertyName.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    public sealed class EntityAttributesPropertyWrapper : EntityPropertyWrapper
    {
        public EntityAttributesPropertyWrapper(EntityPropertyWrapperManager manager)
            : base(manager, propertyInfo)
        {
        }

        #region ISpecialWrapper implementation

        public override string Category
        {
            get { return "(Entity Info)"; }
        }

        public override object Get(Entity entity)
        {
            return entity.EntityData.AttributeOverrides;
        }

        #endregion

        /// <summary>
        /// The name of the property that this class wraps.
        /// </summary>
        public static string SpecialWrapperPropertyName
        {
            get { return propertyInfo.Name; }
        }

        public override IPropertyEditorFactory PreferredFactory
        {
            // The editor is chosen by special property name, which matters because the descriptor
            // carries no type id.
            get { return Singleton<DefaultFactoryManager>.Instance.GetFactoryBySpecialPropertyName(Name); }
        }

        #region PropertyWrapper overrides

        protected override string CompositeCommandName
        {
            get { return "Setting entity attributes"; }
        }

        /// <summary>
        /// Set the property value.
        /// </summary>
        protected override void InternalSetPropertyValue(Entity entity, object value)
        {
            // The value must be a MultiMap<string, string>; any other type throws
            // InvalidCastException at the cast.
            CoreEntityCommands.SetEntityAttributeOverrides(CompositeCommandName, entity, (MultiMap<string, string>)value);
        }

        #endregion

        private static PropertyInfo CreatePropertyInfo()
        {
            Dictionary<string, string> info = new Dictionary<string, string>();
            info.Add("HELPTEXT", "The attributes of the entity.");
            // The declared type id is null.
            return new PropertyInfo("(Attributes)", null, info);
        }

        private static readonly PropertyInfo propertyInfo = CreatePropertyInfo();
    }
}
