/*
 * A sequence-editor track item that binds an entity's "m_pCamera" property to a camera reference.
 * Reads come straight from the entity's property value. Writes go through
 * CoreEntityCommands.SetProperty and then invalidate the item's ActiveCameraEditor. The display
 * name resolves the reference against the current scene, and a context command selects the
 * referenced entity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.ToolsBase.Model.PluginServices;
using JetBrains.Annotations;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    [UsedImplicitly]
	internal sealed class ActiveCameraItem : ItemBase
	{
		#region ctor
		public ActiveCameraItem(ITrack track, Entity entity) : base(track, entity)
		{
			mEditor = new ActiveCameraEditor(this);
			Options = TrackItemOptions.None;
		}
		#endregion
		#region Control

        #region Commands
        public override IEnumerable<ToolStripItem> GetContextCommands()
        {
            var result = base.GetContextCommands().ToList();
            var scene = DisposableSingleton<Workspace>.Instance.CurrentDocument.SceneEntity;
            // The scene entity is captured when the menu is built, but the reference is looked up
            // only when the item is clicked.
            result.Add(new ToolStripMenuItem("Select Camera Entity", null, (sender, e) => CoreEntityCommands.SelectEntities(new[] {scene.FindEntity(SelectedCamera)})));
            return result;
        }
        #endregion

        #region Properties
        public EntityReference SelectedCamera
        {
            // The "as" cast gives null when the property holds something other than an
            // EntityReference, which CameraName reports as "No reference".
            get { return EntityInstance.GetPropertyValue("m_pCamera") as EntityReference; }
            set
            {
                CoreEntityCommands.SetProperty(EntityInstance, "m_pCamera", value);
                // Invalidating after the property change lets the editor pick up the new camera.
                mEditor.Invalidate();
            }
        }

        public string CameraName
        {
            get
            {
                var selectedCamera = SelectedCamera;
                if (selectedCamera != null)
                {
                    var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
                    var entity = domService.CurrentScene.FindEntity(selectedCamera.entityID);
                    if (entity != null)
                    {
                        var result = entity.Name;
                        // For example, entity "Rig" with exposedEntity "Cam1" yields "Rig.Cam1",
                        // while a null or empty exposedEntity yields just "Rig".
                        if (selectedCamera.exposedEntity != null && selectedCamera.exposedEntity != "")
                        {
                            result = result + "." + selectedCamera.exposedEntity;
                        }
                        return result;
                    }
                    return "Camera not found";
                }
                return "No reference";
            }
        }

		public override ITrackItemEditor Editor
		{
			get { return mEditor; }
		}

		#endregion
		#endregion

		#region Members
		private ActiveCameraEditor mEditor;
		#endregion

        protected override void Dispose(bool disposing)
        {
	        if (disposing == true)
	        {
		        // After disposal, Editor returns null.
		        mEditor = null;
	        }
	        base.Dispose(disposing);
        }
    }
}
