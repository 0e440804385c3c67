/*
 * Shows and edits the entity reference held in the item entity's m_pEntity property. The label
 * resolves the reference through the current scene, and a context command clears the reference.
 * Dropping an entity stores its reference once the track's target property accepts it.
 */
using System.Collections.Generic;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Editor.View.SequenceEditor.Items {
    using JetBrains.Annotations;
    using Tools.Editor.Model;
    using Tools.Exchange;
    using Tools.SequenceEditorControl;
    using Editor.Services;
    using ToolsBase.Model.PluginServices;
    using System.Linq;
    using System.Windows.Forms;


    [UsedImplicitly]
    internal sealed class EntityReferenceItem : ItemBase {
        private const string ENTITY_REFERENCE_PROPERTY = "m_pEntity";

        public EntityReferenceItem(ITrack track, Entity entity)
            : base(track, entity) {
            Options = TrackItemOptions.None;
        }

        /// <summary>
        /// Shows "[None]" for a missing or null reference and "[Missing Entity]" when the ID is not
        /// found in the current scene. Otherwise it shows the entity name, with ".exposed" appended
        /// when an exposed entity is set, for example "Door.Handle".
        /// </summary>
        public override string DisplayText
        {
            get
            {
                var entReference = EntityReference;
                if (entReference != null && !entReference.IsNull)
                {
                    IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
                    Entity referencedEntity = domService.CurrentScene.FindEntity(entReference.entityID);
                    if (referencedEntity != null)
                    {
                        var result = referencedEntity.Name;
                        if(!string.IsNullOrEmpty(entReference.exposedEntity))
                            result += "." + entReference.exposedEntity;
                        return result;
                    }
                    return "[Missing Entity]";
                }
                else
                {
                    return "[None]";
                }
            }
        }

        public override IEnumerable<ToolStripItem> GetContextCommands()
        {
            var commands = base.GetContextCommands().ToList();
            commands.Add(new ToolStripMenuItem("Set Reference to None", null,
                (sender, e) => { EntityReference = null; }));
            return commands;
        }

        public EntityReference EntityReference
        {
            get
            {
                return EntityInstance.GetPropertyValue(ENTITY_REFERENCE_PROPERTY) as EntityReference;
            }
            set
            {
                // The flag is set only around the write, and null clears the reference as the
                // context command does.
                IgnorePropertyChange = true;
                CoreEntityCommands.SetProperty(EntityInstance, ENTITY_REFERENCE_PROPERTY, value);
                IgnorePropertyChange = false;
            }
        }

        public override bool IsValidDragEntity(Entity draggedEntity) {
            // Validation uses the track's target entity and property, not this item's entity. The
            // cast throws for any other track type, and a missing target returns false.
            EntityPropertyTrackWrapper track = (EntityPropertyTrackWrapper)Track;
            var propertyInfo = track.GetTargetPropertyInfo();
            if (track.GetTargetEntity() == null)
            {
                return false;
            }
            return Validator.ValidateEntityReference(track.GetTargetEntity(), propertyInfo.Name, draggedEntity, "");
        }

        public override void SetDragEntity(Entity draggedEntity) {
            EntityReference = draggedEntity.Ref;
        }
    }


}
