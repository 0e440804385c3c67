using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EntityPropertyGrid;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using RENNOTIX.ToolsBase.View.CommonPropertyEditors;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
    /// <summary>
    /// Inline property editor for the Aspects property.
    /// </summary>
    sealed class AspectsPropertyEditor : TextualPropertyEditorWithDragAndDrop
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public AspectsPropertyEditor()
            : base(Editing.Readonly, TextualPropertyEditor.Alignment.Left, null, null)
        {
            // The text is display only; aspects change through drag and drop or the external
            // dialog, so ConvertStringToValue is never reached. The base class sets the box's
            // ReadOnly from the editing mode on every update from the target.
            TextBox.ReadOnly = true;
        }

        /// <summary>
        /// See <see cref="IPropertyEditorControlWithDragAndDrop.OnDragOver"/>.
        /// </summary>
        public override void OnDragOver(IPropertyWrapper target, DragEventArgs e)
        {
            // Copy is offered only when the target is editable and the drop carries exactly one
            // usable resource; otherwise the effect is left as the caller set it.
            if (!target.ReadOnly && GetDragTypeResource(e) != null)
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// See <see cref="IPropertyEditorControlWithDragAndDrop.OnDragDrop"/>.
        /// </summary>
        public override void OnDragDrop(IPropertyWrapper target, DragEventArgs e)
        {
            ResourceID resource = GetDragTypeResource(e);

            AddEntityAspect((IEntityPropertyWrapper) target, resource);
        }

        /// <summary>
        /// See <see cref="TextualPropertyEditor.ConvertValueToString"/>.
        /// </summary>
        protected override string ConvertValueToString(object value, bool editing)
        {
            // The text always reflects the first selected entity, so on multi-select it does not
            // show differences between entities.
            return AspectUtil.GetAspectsDisplayString(Target.FirstTargetEntity.TypeResource);
        }

        /// <summary>
        /// See <see cref="TextualPropertyEditor.ConvertStringToValue"/>.
        /// </summary>
        protected override object ConvertStringToValue(string text)
        {
            G2Debug.Assert(false); // Never called since the textbox is read-only.
            return null;
        }

        /// <summary>
        /// Adds the given aspect to all selected entities.
        /// </summary>
        /// <param name="target">The entity property.</param>
        /// <param name="newAspect">The new aspect to add.</param>
        private static void AddEntityAspect(IEntityPropertyWrapper target, ResourceID newAspect)
        {
            Scene scene = target.FirstTargetEntity.Scene;

            // Everything up to EndCommand forms one undoable step, so the deselect, every type
            // replacement and the reselect are undone together.
            CommandManager.BeginCommand("Replace entity aspect types");

            // Deselect all to ensure no dependent aspects disturb while we're replacing.
            CoreEntityCommands.SelectEntities(new List<Entity>());

            List<Entity> newEntities = new List<Entity>();
            foreach (Entity entity in target.TargetEntities)
            {
                // The false argument is passed the same way in the factory, where the first entry
                // of the returned list is the entity level; the new aspect is appended after the
                // existing ones.
                List<ResourceID> typeList = AspectUtil.GetTypeList(entity.TypeResource, false);
                typeList.Add(newAspect);
                // ReplaceEntityType returns a re-created entity, and those returned entities, not
                // the originals, are the ones selected afterwards.
                newEntities.Add(CoreEntityCommands.ReplaceEntityType(entity, AspectUtil.CreateAspectResourceID(typeList)));
            }

            // Select all entities that have been re-created.
            CoreEntityCommands.SelectEntities(new List<Entity>(newEntities));

            // Must pair with BeginCommand; an exception thrown between the two leaves the command
            // open.
            CommandManager.EndCommand();
        }

        /// <summary>
        /// Gets the dragged resource ID.
        /// </summary>
        /// <param name="dragEventArgs">The associated drag event arguments.</param>
        /// <returns>The dragged <see cref="ResourceID"/> or <c>null</c> if it cannot be determined.</returns>
        private static ResourceID GetDragTypeResource(DragEventArgs dragEventArgs)
        {
            // Only a list of resource IDs is accepted; any other drag payload gives null here.
            List<ResourceID> resIDList = dragEventArgs.Data.GetData(typeof(List<ResourceID>)) as List<ResourceID>;

            // A drop of several resources at once is refused rather than picking one of them.
            if (resIDList != null && resIDList.Count == 1)
            {
                ResourceID resource = resIDList[0];
                // Derived resources are rejected, and the plain resource is turned into its
                // "entitytype" derived form, which is what the aspect list holds.
                if (resource != null && resource.ToString().Length > 0 && !resource.IsDerived)
                {
                    return resource.CreateDerivedResourceID("entitytype");
                }
            }

            return null;
        }
    }
}
