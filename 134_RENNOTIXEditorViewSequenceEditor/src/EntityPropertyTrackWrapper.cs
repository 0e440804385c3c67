/*
 * Builds a sequence-editor track that drives one property of a target entity, the property named
 * by the track entity's m_sPropertyName. Almost every member goes through GetTargetPropertyInfo,
 * which returns null whenever that name or the target cannot be resolved; callers then reject or
 * fall back. The property's data type decides what the track accepts. Entity-reference properties
 * take dragged entities and EntityReferenceItem sources, and float32 properties take animation
 * resources that carry field-of-view data. A background context item switches whether the value is
 * restored or kept after the track ends.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Editor.View.SequenceEditor.Items;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    sealed class EntityPropertyTrackWrapper : EntityTrackWrapperBase
    {
        public EntityPropertyTrackWrapper(Entity instance, ISequenceNode parent)
            : base(instance, parent)
        {
        }

        public override String Name
        {
            get
            {
                var property = GetTargetPropertyInfo();
                if (property == null)
                {
                    return "m_sPropertyName not set";
                }
                // With category "Camera" and display name "FOV" the label is "Camera:FOV"; with an
                // empty category it is just "FOV".
                return (String.IsNullOrEmpty(property.Category) ? "" : property.Category + ":") + property.DisplayName;
            }
        }

        public override bool IsValueSourceCompatible(ValueSourceWrapperBinding valueSource)
        {
            var targetPropertyInfo = GetTargetPropertyInfo();
            if (targetPropertyInfo == null)
            {
                return false;
            }

            var isEntityRefProperty = TypeInfoManager.GetType(targetPropertyInfo.DataTypeID) == typeof(EntityReference);
            // Entity-reference targets accept EntityReferenceItem sources before the general type
            // check is reached.
            if (isEntityRefProperty && valueSource.TrackItemType == typeof(RENNOTIX.Editor.View.SequenceEditor.Items.EntityReferenceItem))
            {
                return true;
            }

            // For all other cases the value source decides from the target property's data type
            // ID.
            if (!valueSource.IsPropertyTypeSupported(targetPropertyInfo.DataTypeID))
            {
                return false;
            }

            return true;
        }

        public PropertyInfo GetTargetPropertyInfo()
        {
            // Several conditions yield null: the name is missing or not a string, it is empty, no
            // target entity resolves, or the target has no property by that name.
            var rawPropValue = EntityInstance.GetPropertyValue("m_sPropertyName");
            if (rawPropValue == null || !(rawPropValue is String))
            {
                return null;
            }

            var targetPropName = rawPropValue as String;
            if (targetPropName == null || (targetPropName.Length == 0))
            {
                return null;
            }

            var targetEntity = GetTargetEntity();
            if (targetEntity == null)
            {
                return null;
            }

            // get the property from the target
            PropertyInfo ret;
            if (!targetEntity.TryGetPropertyInfo(targetPropName, out ret))
            {
                return null;
            }
            return ret;
        }

        public override int EditHeight { get { return 130; } }

        const string RESTORE_VALUE_PROPERTYNAME = "m_bRestoreValueAfterEnd";
        public override String EndText
        {
            get
            {
                if (RestoreValueOnEnd)
                {
                    // When restoring is on, the base class's end label is shown; otherwise the
                    // label states that the value is kept.
                    return base.EndText;
                }
                else
                {
                    return "Keep value";
                }
            }
        }

        public bool RestoreValueOnEnd
        {
            get
            {
                return (bool)EntityInstance.GetPropertyValue(RESTORE_VALUE_PROPERTYNAME);
            }

            set
            {
                // The flag set by propertyChangeIsTriggeredBySelf is held only while SetProperty
                // runs, and the using block clears it afterwards.
                using (propertyChangeIsTriggeredBySelf.Set())
                {
                    CoreEntityCommands.SetProperty(EntityInstance, RESTORE_VALUE_PROPERTYNAME, value);
                }
            }
        }

        public override void AddContextCommandsToList(SequenceEditorControl editor, HitTestInfo hitTestInfo, List<ToolStripItem> commands)
        {
            base.AddContextCommandsToList(editor, hitTestInfo, commands);
            // The extra items appear only for clicks on empty track background.
            if (hitTestInfo.Area != HitTestArea.TrackBackground)
            {
                return;
            }

            var restoreValueOnEndCommand = new ToolStripMenuItem("Keep Value After End", null, (s, e) =>
            {
                // ensure the doc is open to edit
                var result = EntityConstraints.CheckChangeEntitiesConstraint(new Entity[] { EntityInstance });
                // The toggle runs only if the entity may change and the document can be made
                // modifiable; a refusal leaves the setting as it was.
                result = Workspace.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(result);
                if (!result.IsAllowed)
                {
                    return;
                }

                this.RestoreValueOnEnd = !this.RestoreValueOnEnd;
                // Repaints the editor so EndText reflects the new setting at once.
                editor.Invalidate();
            });
            // The label speaks of keeping the value, so the item is checked when restoring is off.
            restoreValueOnEndCommand.Checked = !this.RestoreValueOnEnd;
            commands.Add(new ToolStripSeparator());
            commands.Add(restoreValueOnEndCommand);
        }

        protected override ResourceID GetResourceItemEntityType(ResourceID resource)
        {
            // Every accepted resource maps to this one field-of-view source entity type, whatever
            // resource is passed.
            return new ResourceID("[modules:/runtime.morpheme.moduleinfo?ZMorphemeFoVSource.class].entitytype");
        }

        protected override void SetResourceProperty(Entity entity, ResourceID resource)
        {
            // The dropped resource is not stored directly; a derived "animation" resource ID with
            // "CutSequence" is stored on the new entity.
            var animRes = resource.CreateDerivedResourceID("animation", "CutSequence");
            CoreEntityCommands.SetProperty(entity, "m_animationResourceID", animRes);
        }

        protected override bool IsValidResourceDragItem(ResourceID r)
        {
            var helper = ResourceHelperManager.Instance.GetResourceInfo(r) as AnimationResourceHelper;
            if (helper == null)
            {
                return false;
            }
            if (!helper.ContainsTrackData(AnimationResourceHelper.ContentType.Fov))
            {
                return false;
            }
            // We check the property desc since this is cached for the entity.
            // When we query this we might not have the entity resolved yet, which means
            // we can't query the reference.
            var propDesc = GetTargetPropertyInfo();
            if (propDesc == null)
            {
                return false;
            }
            // The type ID is compared as a lowercased string, so the comparison ignores the ID's
            // casing; only float32 target properties take FOV animation.
            if (propDesc.DataTypeID.ToString().ToLowerInvariant() != "[modules:/base.moduleinfo?float32.class].pc_typeinfo")
            {
                return false;
            }
            return true;
        }

        protected override bool IsValidDragEntity(Entity e)
        {
            var targetPropInfo = GetTargetPropertyInfo();
            if (targetPropInfo == null)
            {
                return false;
            }
            var isEntityRefProperty = TypeInfoManager.GetType(targetPropInfo.DataTypeID) == typeof(EntityReference);
            // Dragged entities are considered only for entity-reference properties; any other type
            // rejects them outright.
            if (!isEntityRefProperty)
            {
                return false;
            }
            // Final say is the validator's check of the dragged entity against the named property
            // on the target entity.
            return Validator.ValidateEntityReference(GetTargetEntity(), targetPropInfo.Name, e, "");
        }

        protected override ITrackItem CreateItemForEntity(Entity entity, double time, double length)
        {
            // create an EntityReferenceItem.
            var bindings = SequenceEditorService.Instance.Bindings;
            // The cast expects the bindings to produce an EntityReferenceItem for this wrapper
            // type.
            var item = (RENNOTIX.Editor.View.SequenceEditor.Items.EntityReferenceItem)bindings.CreateItemFromWrapperType(typeof(RENNOTIX.Editor.View.SequenceEditor.Items.EntityReferenceItem), this, time, length);
            if (item != null)
            {
                // If creation returned null, the reference is not set and null is returned to the
                // caller.
                item.EntityReference = entity.Ref;
            }
            return item;
        }
    }
}
