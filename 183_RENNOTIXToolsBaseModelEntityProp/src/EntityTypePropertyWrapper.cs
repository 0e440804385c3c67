/*
 * Exposes an entity's type as a pseudo-property named "(Type)" in the "(Entity Info)" category,
 * read from the entity's type resource. Changing the value writes no field; instead, each target
 * entity is replaced by a new entity whose main type is swapped and whose other aspects are kept.
 * This happens inside a named command, and the replacements are then selected. The type can be
 * changed by setting the value, by dropping a single entity type resource on the property, or
 * through a "Change Type" menu item listing destinations recorded in EntityTypeChangeManager.
 * Drag-drop and the menu record each change there first.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.Tools.Selection;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    public enum DynamicTypeGroup
    {
        Array = 0,
    }


    /// ---
    /// Class for mapping special entityproperties that are not in the entity fields collection somewhere else in the model
    /// to a propertywrapper by overriding Get and Set 
    /// ---
    
    public sealed class EntityTypePropertyWrapper : EntityPropertyWrapper, IPropertyDragDropHandler, IPropertyContextMenuExtender
    {
        /// <summary>
        /// The shared static PropertyInfo describes the property. The change-type menu controls are
        /// built once per wrapper and reused each time a context menu opens.
        /// </summary>
        public EntityTypePropertyWrapper(EntityPropertyWrapperManager manager) : base(manager, propertyInfo)
        {
            this.InitChangeType();
        }

        public override string Category
        {
            get { return "(Entity Info)"; }
        }

        public override object Get(Entity entity)
        {
            return entity.TypeResource;
        }

        /// <summary>
        /// Replaces every target entity in one composite command. This path records nothing in
        /// EntityTypeChangeManager.
        /// </summary>
        public override void Set(object value)
        {
            G2Debug.Assert(value != null && value is ResourceID);
            using (CompositeCommandScope scope = new CompositeCommandScope(CompositeCommandName))
            {
                IEnumerable<Entity> newEntities = EntityTypePropertyWrapper.ReplaceEntitiesWithOtherType(TargetEntities, (ResourceID)value);
                CoreEntityCommands.SelectEntities(newEntities);
                scope.Commit();
            }
        }

        public void OnDragOver(IPropertyWrapper target, DragEventArgs e)
        {
            // Copy is offered only for a writable target and a payload that GetDragTypeResource
            // accepts; otherwise the effect is left as it is.
            if (!target.ReadOnly && GetDragTypeResource(e) != null)
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        public void OnDragDrop(IPropertyWrapper target, DragEventArgs e)
        {
            ResourceID typeResource = GetDragTypeResource(e);
            IEntityPropertyWrapper entityTarget = (IEntityPropertyWrapper)target;
            // When the innermost source of the resource has the entitytemplate extension, the type
            // change and the automatic renaming of the targets are grouped into one outer command.
            if (typeResource.InnermostSourceResourceID.Extension == "entitytemplate")
            {
                CommandManager.BeginCommand("Replace entity/entities with other type and auto rename");
                ChangeEntityTypes(entityTarget, typeResource);
                CoreEntityCommands.AutoRenameEntitiesByType(entityTarget.TargetEntities);
                CommandManager.EndCommand();
            }
            else
            {
                ChangeEntityTypes(entityTarget, typeResource);
            }
        }

        private static void ChangeEntityTypes(IEntityPropertyWrapper target, ResourceID typeResource)
        {
            if (typeResource != null)
            {
                // Each change is recorded from the entity's current type before the replacement,
                // since the replacement entities carry the new type.
                foreach (Entity e in target.TargetEntities)
                {
                    EntityTypeChangeManager.Instance.RegisterChange(e.TypeResource, typeResource);
                }

                CommandManager.BeginCommand("Replace entity/entities with other type");
                {
                    IEnumerable<Entity> newEntities = ReplaceEntitiesWithOtherType(target, typeResource);
                    CoreEntityCommands.SelectEntities(new List<Entity>(newEntities));
                    CommandManager.EndCommand();
                }
            }
        }
        
        private static IEnumerable<Entity> ReplaceEntitiesWithOtherType(IEntityPropertyWrapper target, ResourceID newTypeResource)
        {
            List<Entity> results = new List<Entity>();
            // Iterates a snapshot taken with ToList, so the loop does not walk the target
            // collection while its entities are being replaced. Example: a type list of main type
            // M plus aspect X becomes N plus X, combined into one aspect resource ID.
            foreach (Entity entity in target.TargetEntities.ToList())
            {
                List<ResourceID> typeList = AspectUtil.GetTypeList(entity.TypeResource, false);
                typeList[0] = newTypeResource;
                Entity newEntity = CoreEntityCommands.ReplaceEntityType(entity, AspectUtil.CreateAspectResourceID(typeList));
                results.Add(newEntity);
            }
            return results;
        }

        private static ResourceID GetDragTypeResource(DragEventArgs dragEventArgs)
        {
            List<ResourceID> temp = dragEventArgs.Data.GetData(typeof(List<ResourceID>)) as List<ResourceID>;
            // Accepts exactly one dragged resource that is non-null, non-empty and non-derived,
            // and returns its derived entitytype resource. Two dragged items, or one derived item,
            // give null.
            if (temp != null && temp.Count == 1)
            {
                ResourceID mainAspect = temp[0];
                if (mainAspect != null && mainAspect.ToString().Length > 0 && !mainAspect.IsDerived)
                {
                    return mainAspect.CreateDerivedResourceID("entitytype");
                }
            }

            return null;
        }

        private static PropertyInfo CreatePropertyInfo()
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            attributes.Add("HELPTEXT", "The type of the entity. Drag and drop entity types onto the property's value field to change the type of the entity.");
            return new PropertyInfo("(Type)", new ResourceID("[modules:/base.moduleinfo?zresourceid.class].pc_typeinfo"), attributes);
        }


        private static readonly PropertyInfo propertyInfo = CreatePropertyInfo();

        /// Change Type Feature
        private ToolStripMenuItem changeTypeMenuItem;
        private ToolStripControlHost changeTypeControlHost;
        private ChangeTypeControl changeTypeControl;
        private ContextMenuStrip contextMenu;
        private IEntityPropertyWrapper contextTarget;

        private void InitChangeType()
        {
            this.changeTypeMenuItem = new ToolStripMenuItem("Change Type");
            this.changeTypeControl = new ChangeTypeControl();
            this.changeTypeControl.TypeSelected += new GenericDelegates.VoidFunc<ResourceID>(changeTypeControl_TypeSelected);
            this.changeTypeControlHost = new ToolStripControlHost(this.changeTypeControl);
            this.changeTypeMenuItem.DropDownItems.Add(this.changeTypeControlHost);
        }

        /// <summary>
        /// Each time a menu opens, the control is filled with the destinations recorded for the
        /// first target's type, the shared item is added, and the menu and target are remembered.
        /// The Closed handler undoes all of this, so neither the item nor the handler stays on that
        /// menu.
        /// </summary>
        public void ExtendContextMenu(IPropertyWrapper target, ContextMenuStrip menu)
        {
            this.changeTypeControl.SetTypes(EntityTypeChangeManager.Instance.GetDestinations(target.FirstTargetEntity.TypeResource));
            menu.Items.Add(this.changeTypeMenuItem);
            this.contextMenu = menu;
            this.contextMenu.Closed += new ToolStripDropDownClosedEventHandler(contextMenu_Closed);
            this.contextTarget = (IEntityPropertyWrapper)target;            
        }

        void contextMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            this.contextMenu.Items.Remove(this.changeTypeMenuItem);
            this.contextMenu.Closed -= new ToolStripDropDownClosedEventHandler(contextMenu_Closed);
            this.contextMenu = null;
            this.contextTarget = null;
        }


        private void changeTypeControl_TypeSelected(ResourceID typeResource)
        {
            // Applies the change to the target remembered when the menu opened. Closing the menu
            // afterwards raises Closed, which clears that target and removes the item.
            ChangeEntityTypes(this.contextTarget, typeResource);
            
            this.contextMenu.Close();
        }

        public static string SpecialWrapperPropertyName
        {
            get { return propertyInfo.Name; }
        }

        public override IPropertyEditorFactory PreferredFactory
        {
            // Looks up the editor factory registered for this wrapper's special property name.
            get { return DefaultFactoryManager.Instance.GetFactoryBySpecialPropertyName(this.Name); }
        }
        
        protected override string CompositeCommandName
        {
            get { return "Replace entity/entities with other type"; }
        }

        protected override void InternalSetPropertyValue(Entity entity, object value)
        {
            G2Debug.Assert(value != null && value is ResourceID);
            using (CompositeCommandScope scope = new CompositeCommandScope(CompositeCommandName))
            {
                // Handles a single entity by wrapping it in a one-element sequence and reusing the
                // list-based replacement inside its own composite command.
                IEnumerable<Entity> newEntities = ReplaceEntitiesWithOtherType(EnumerableUtil.SingleValue(entity), (ResourceID)value);
                CoreEntityCommands.SelectEntities(newEntities);
                scope.Commit();
            }
        }
        private static IEnumerable<Entity> ReplaceEntitiesWithOtherType(IEnumerable<Entity> entities, ResourceID newTypeResource)
        {
            List<Entity> results = new List<Entity>();
            foreach (Entity entity in entities.ToList())
            {
                List<ResourceID> typeList = AspectUtil.GetTypeList(entity.TypeResource, false);
                typeList[0] = newTypeResource;
                Entity newEntity = CoreEntityCommands.ReplaceEntityType(entity, AspectUtil.CreateAspectResourceID(typeList));
                results.Add(newEntity);
            }
            return results;
        }
    }
}
