/*
 * Edits the names of the selected entities through a special "(Name)" property in the "(Entity
 * Info)" category. Get returns entity.Name. Each per-entity set first resolves the requested name
 * through EntityNaming.GetUniqueEntityName, using the entity and its parent, and then issues a
 * rename command; "Renaming entities" is the composite command name. A single static descriptor
 * serves all instances and SpecialWrapperPropertyName.
 */
using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using ResourceID = RENNOTIX.Tools.G2Utility.ResourceID;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    /// <summary>
    /// This class wraps the properties and methods of an <see cref="Entity"/> instance
    /// to provide a property-based interface.
    /// </summary>
    public sealed class EntityNamePropertyWrapper : EntityPropertyWrapper
    {
        
        public EntityNamePropertyWrapper(EntityPropertyWrapperManager manager)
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
            return entity.Name;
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
            // The editor factory is chosen by special property name rather than by the string type
            // id.
            get { return Singleton<DefaultFactoryManager>.Instance.GetFactoryBySpecialPropertyName(Name); }
        }

        #region PropertyWrapper overrides

        protected override string CompositeCommandName
        {
            get { return "Renaming entities"; }
        }

        /// <summary>
        /// Set the property value.
        /// </summary>
        protected override void InternalSetPropertyValue(Entity entity, object value)
        {
            // The value is cast to string, so a non-string throws InvalidCastException. The
            // resolved name, not the raw input, is what RenameEntity receives, and it is computed
            // separately for each entity.
            var newName = EntityNaming.GetUniqueEntityName(entity, entity.Parent, (string)value);
            CoreEntityCommands.RenameEntity(entity, newName);
        }

        #endregion

        private static PropertyInfo CreatePropertyInfo()
        {
            Dictionary<string, string> info = new Dictionary<string, string>();
            info.Add("HELPTEXT", "Name of the entity");
            // Builds the "(Name)" descriptor with a fixed type id and a help text.
            return new PropertyInfo("(Name)", new ResourceID("[modules:/base.moduleinfo?ZString.class].pc_typeinfo"), info);
        }

        /// <summary>
        /// Static, so it is built once and shared by every instance.
        /// </summary>
        private static readonly PropertyInfo propertyInfo = CreatePropertyInfo();
    }
}
