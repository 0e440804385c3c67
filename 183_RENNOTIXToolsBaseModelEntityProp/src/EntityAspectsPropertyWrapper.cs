/*
 * Presents an entity's aspect type list as a special property in the "(Entity Info)" category and
 * edits it by replacing each entity's type resource. Get reads the list from the entity's type
 * resource, while both the public Set and the per-entity InternalSetPropertyValue lead into
 * ReplaceAspectTypes, which does the work inside one composite command. One static PropertyInfo,
 * built by CreatePropertyInfo, is shared by all instances and also supplies
 * SpecialWrapperPropertyName.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    public sealed class EntityAspectsPropertyWrapper : EntityPropertyWrapper
    {

        /// <summary>
        /// Passes the shared static descriptor, which is initialised before any instance can be
        /// constructed.
        /// </summary>
        public EntityAspectsPropertyWrapper(EntityPropertyWrapperManager manager)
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
            return AspectUtil.GetTypeList(entity.TypeResource, false);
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
            // The editor factory is looked up by the special property name, not by the declared
            // type.
            get { return Singleton<DefaultFactoryManager>.Instance.GetFactoryBySpecialPropertyName(Name); }
        }

        /// <summary>
        /// Set the property value for all selected entities.
        /// </summary>
        /// <param name="value">New property value.</param>
        public override void Set(object value)
        {
            // Only IList<ResourceID> is accepted; any other non-null value fails the cast below
            // with InvalidCastException.
            G2Debug.Assert(value is IList<ResourceID>);
            ReplaceAspectTypes(TargetEntities, (IList<ResourceID>)value);
        }

        /// <summary>
        /// Changes the aspect types of the given list of entities.
        /// </summary>
        public void ReplaceAspectTypes(IEnumerable<Entity> entities, IList<ResourceID> newAspects)
        {
            // Clearing the selection, replacing the types and restoring the selection all belong
            // to one composite command, committed only at the end.
            using (var composite = new CompositeCommandScope(this.CompositeCommandName))
            {
                var scene = FirstTargetEntity.Scene;

                // The selection is emptied first and later set to the entities returned by
                // ReplaceEntityType, so it ends up on the replacements rather than on the
                // originals.
                CoreEntityCommands.SelectEntities(new List<Entity>());

                var result = new List<Entity>();

                foreach (var entity in entities)
                {
                    // The new type list keeps only the entity's first type and appends the new
                    // aspects in order; for example, first type T with newAspects [A, B] gives [T,
                    // A, B].
                    var resource = AspectUtil.CreateAspectResourceID(new[] { AspectUtil.GetFirstType(entity.TypeResource) }.Concat(newAspects));
                    result.Add(CoreEntityCommands.ReplaceEntityType(entity, resource));
                }

                CoreEntityCommands.SelectEntities(result);

                composite.Commit();
            }
        }

        #region PropertyWrapper overrides

        protected override string CompositeCommandName
        {
            get { return "Replace entity aspect types"; }
        }

        /// <summary>
        /// Set the property value.
        /// </summary>
        protected override void InternalSetPropertyValue(Entity entity, object value)
        {
            G2Debug.Assert(value is IList<ResourceID>);
            // Wraps the single entity so that the per-entity path goes through the same
            // replacement logic, opening its own composite command for each call.
            ReplaceAspectTypes(EnumerableUtil.SingleValue(entity), (IList<ResourceID>)value);
        }

        #endregion

        /// <summary>
        /// Builds the "(Aspects)" descriptor with a help text and a fixed declared type id.
        /// </summary>
        private static PropertyInfo CreatePropertyInfo()
        {
            Dictionary<string, string> info = new Dictionary<string, string>();
            info.Add("HELPTEXT", "The aspect types of the entity. Drag and drop entity types onto the property's value field to add the type to the entity.");
            var declaredType = new ResourceID("[modules:/base.moduleinfo?tarray<zresourceid >.class]([modules:/base.moduleinfo?zresourceid.class].pc_typeinfo).pc_typeinfo");

            return new PropertyInfo("(Aspects)", declaredType, info);
        }

        private static readonly PropertyInfo propertyInfo = CreatePropertyInfo();
    }
}
