/*
 * Shows the resource an entity is stored in as a read-only "(File)" property in the "(Entity
 * Info)" category. Get returns entity.StoredInResource. ReadOnly is fixed at true, and both the
 * public Set and the per-entity InternalSetPropertyValue throw InvalidOperationException, so this
 * wrapper has no write path.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.PropertyGrid;


namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    public sealed class EntityFilePropertyWrapper : EntityPropertyWrapper
    {

        public EntityFilePropertyWrapper(EntityPropertyWrapperManager manager)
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
            return entity.StoredInResource;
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
            // The editor factory is picked by special property name.
            get { return Singleton<DefaultFactoryManager>.Instance.GetFactoryBySpecialPropertyName(Name); }
        }

        public override bool ReadOnly
        {
            // Read-only regardless of which entities are selected.
            get { return true; }
        }

        public override void Set(object value)
        {
            // Throws for every value, including null, before any entity is touched.
            throw new InvalidOperationException("Entity File can not be set");
        }

        #region PropertyWrapper overrides

        /// <summary>
        /// Set the property value.
        /// </summary>
        protected override void InternalSetPropertyValue(Entity entity, object value)
        {
            // The per-entity path throws as well, so a caller that skips Set still cannot write.
            throw new InvalidOperationException("Entity File can not be set");
        }

        #endregion

        private static PropertyInfo CreatePropertyInfo()
        {
            Dictionary<string, string> info = new Dictionary<string, string>();
            info.Add("HELPTEXT", "The file where this entity is stored");
            // Builds the "(File)" descriptor with a fixed type id and a help text.
            return new PropertyInfo("(File)", new ResourceID("[modules:/base.moduleinfo?zresourceid.class].pc_typeinfo"), info);
        }

        /// <summary>
        /// Created once and shared, so SpecialWrapperPropertyName works without an instance.
        /// </summary>
        private static readonly PropertyInfo propertyInfo = CreatePropertyInfo();
    }
}
