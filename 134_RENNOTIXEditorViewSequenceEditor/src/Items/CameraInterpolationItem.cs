using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    /// <summary>
    /// Class which implements behavior for a camera interpolation item.
    /// 
    /// When an entity is dragged over the sequence editor,
    /// it is validated against the reference property 'm_futureStateProvider'.
    /// A valid entity is then bound to the camera item in the track.
    /// </summary>
    internal abstract class CameraInterpolationItem : ItemBase
    {
        /// <summary>
        /// The name of the reference property that the dropped entity is stored in and validated
        /// against.
        /// </summary>
        private const string futureStateProviderPropertyName = "m_futureStateProvider";

        public CameraInterpolationItem(ITrack track, Entity entity)
            : base(track, entity)
        {
            this.Options = TrackItemOptions.None;
        }

        /// <summary>
        /// This controls the text displayed on the track item entity.
        /// This class overrides the default item behavior to display reference name.
        /// </summary>
        public override string DisplayText
        {
            get
            {
                // Returns null when no reference is set or the referenced entity cannot be found
                // in the current scene.
                Entity refEntity = GetFutureStateProvider();
                if (refEntity != null)
                {
                    return "Interpolation to '" + refEntity.Name + "'";
                }

                return "Interpolation: Drag IFutureCameraState entity here";
            }
        }

        /// <summary>
        /// Gets the IFutureStateProvider entity reference from m_futureStateProvider
        /// </summary>
        public Entity GetFutureStateProvider()
        {
            object refProperty = EntityInstance.GetPropertyValue(futureStateProviderPropertyName);

            EntityReference futureTargetRef = (refProperty as EntityReference);
            if (futureTargetRef == null)
            {
                return null;
            }

            RENNOTIX.Editor.Services.IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            // Looks the reference up in the scene currently loaded, so the result depends on which
            // scene is open.
            return domService.CurrentScene.FindEntity(futureTargetRef);
        }

        #region Drag Drop functionality via pinning m_futureStateProvider
        public override bool IsValidDragEntity(Entity targetEntity)
        {
            // A drop is accepted only if the target is a valid value for the reference property.
            return Validator.ValidateEntityReference(EntityInstance, futureStateProviderPropertyName, targetEntity, "");
        }

        public override void SetDragEntity(Entity targetEntity)
        {
            // Stores the entity's reference rather than the entity, through the entity command
            // system.
            CoreEntityCommands.SetProperty(this.EntityInstance, futureStateProviderPropertyName, targetEntity.Ref);
        }
        #endregion
    }
}
