/*
 * Passes editor camera commands and camera state on to the engines held by an
 * EngineControllerList. Commands that move or configure the default camera loop over every engine,
 * while transform reads and the entity-offset query go only to the active engine. The dropdown
 * selection and the projection type each have two stored copies, one for PlayMode.Stopped and one
 * for every other mode. Each copy's setter asks the owning list to reapply play-mode state, and
 * UpdatePlayModeDependentProperties here writes the matching copy into two EngineRemoteProperty
 * fields.
 */
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Exchange;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;

namespace RENNOTIX.ToolsBase.Model.Engine {
    public class EngineCameraControllerList : ManagedStrictDisposable, IEngineCameraControllerList, IEngineRemotePropertyHost, INotifyPropertyChanged {

        /// <summary>
        /// The debug assert catches any name that is not a public property of the runtime type,
        /// because GetProperty then returns null.
        /// </summary>
        public void RaisePropertyChanged(string propertyName) {
            G2Debug.Assert(GetType().GetProperty(propertyName) != null);
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }

        /// <summary>
        /// Write-only. With game output on, it checks the active engine's main camera: the default
        /// camera gets its transform set on all engines, and any other camera gets
        /// MoveCameraToMatrix. With game output off, it goes through the dropdown selection
        /// instead.
        /// </summary>
        public RENNOTIX.Tools.G2Utility.Matrix43 MainActiveCameraWorldTransform { set 
        { 
            if(this.list.GameOutputEnabled)
            {
                var cmds = list.ActiveEngine.Camera.MainActiveCamera;
                if (cmds == EngineHelpers.DefaultCameraRef) { this.DefaultCameraWorldTransform = value; } else { MoveCameraToMatrix(value); }
            } else
            {
                this.CameraSelectedInDropdownWorldTransform = value;
            }
        } }

        /// <summary>
        /// Picks the copy for the current play mode. Stopped uses the stopped copy, and any other
        /// mode uses the not-stopped copy.
        /// </summary>
        public EntityReference EditorCameraDropdown
        { get 
            {
                if (this.list.PlayMode == PlayMode.Stopped) 
                { 
                    return this.cameraSelectedInDropdownWhileStopped; 
                } 
                else 
                { 
                    return this.cameraSelectedInDropdownWhileNotStopped; 
                }
            } 
        }

        public EntityReference CameraSelectedInDropdownWhileStopped
        {
            get
            {
                return this.cameraSelectedInDropdownWhileStopped;
            }
            set
            {
                this.cameraSelectedInDropdownWhileStopped = value;
                // Storing the value does not push anything to the engines by itself. The list's
                // reapply step is what brings the remote property into line.
                this.list.UpdatePlayModeDependentProperties();
            }
        }

        public EntityReference CameraSelectedInDropdownWhileNotStopped
        {
            get
            {
                return this.cameraSelectedInDropdownWhileNotStopped;
            }
            set
            {
                this.cameraSelectedInDropdownWhileNotStopped = value;
                this.list.UpdatePlayModeDependentProperties();
            }
        }


        /// <summary>
        /// Both copies start at the default camera, which matches the initial remote value given in
        /// the constructor.
        /// </summary>
        EntityReference cameraSelectedInDropdownWhileStopped = EngineHelpers.DefaultCameraRef;
        EntityReference cameraSelectedInDropdownWhileNotStopped = EngineHelpers.DefaultCameraRef;
        /// <summary>
        /// Remote mirror of the dropdown selection for the current mode, kept in ER64 form under
        /// the name "EditorCameraDropdown".
        /// </summary>
        readonly EngineRemoteProperty<ER64> cameraSelectedInDropdownAsER64;


        public bool CameraProjectionTypePerspective
        {
            get
            {
                // This reads and writes the remote property directly. Neither per-mode copy is
                // updated, so the next reapply of play-mode state replaces a value written here.
                return this.isCameraProjectionTypePerspective.Value;
            }
            set
            {
                this.isCameraProjectionTypePerspective.Value = value;
            }
        }

        public bool CameraProjectionTypePerspectiveWhileStopped
        {
            get
            {
                return this.isCameraProjectionTypePerspectiveWhileStopped;
            }
            set
            {
                this.isCameraProjectionTypePerspectiveWhileStopped = value;
                this.list.UpdatePlayModeDependentProperties();
            }
        }

        public bool CameraProjectionTypePerspectiveWhileNotStopped
        {
            get
            {
                return this.isCameraProjectionTypePerspectiveWhileNotStopped;
            }
            set
            {
                this.isCameraProjectionTypePerspectiveWhileNotStopped = value;
                this.list.UpdatePlayModeDependentProperties();
            }
        }

        /// <summary>
        /// Both default to true, which matches the initial remote value in the constructor.
        /// </summary>
        bool isCameraProjectionTypePerspectiveWhileStopped = true;
        bool isCameraProjectionTypePerspectiveWhileNotStopped = true;
        readonly EngineRemoteProperty<Boolean> isCameraProjectionTypePerspective;

        public Matrix43 CameraSelectedInDropdownWorldTransform
        {
            get
            {
                if(this.EditorCameraDropdown == EngineHelpers.DefaultCameraRef)
                {
                    return this.DefaultCameraWorldTransform;
                } else
                {
                    // A non-default selection is expected to be a plain entity with no exposed
                    // entity set. Only its entityID is used to look up the matrix on the active
                    // engine.
                    G2Debug.Assert(this.EditorCameraDropdown.exposedEntity.IsNullOrEmpty());
                    return this.list.ActiveEngine.Scene.GetObjectToWorldMatrix(this.EditorCameraDropdown.entityID);
                }
            }
            set
            {
                if(this.EditorCameraDropdown == EngineHelpers.DefaultCameraRef)
                {
                    this.DefaultCameraWorldTransform = value;
                } else
                {
                    // For an entity selection, the new transform goes to every engine as a
                    // MoveCameraToMatrix call.
                    this.MoveCameraToMatrix(value);
                }
            }
        }

        public Matrix43 DefaultCameraWorldTransform
        {
            // The getter reads only the active engine, but the setter writes every engine. Engines
            // therefore stay in step only while they are set through this property.
            get { return list.ActiveEngine.Camera.DefaultCameraWorldTransform; }
            set { foreach (var e in list.Engines) { e.Camera.DefaultCameraWorldTransform = value; } }
        }

        public float DefaultCameraFarDistance
        { set { foreach (var e in list.Engines) { e.Camera.DefaultCameraFarDistance = value; } } }

        public float DefaultCameraNearDistance
        { set { foreach (var e in list.Engines) { e.Camera.DefaultCameraNearDistance = value; } } }

        public void MoveCameraToEntities(ReadOnlyCollection<EntityReference> entities)
        { foreach (var e in list.Engines) { e.Camera.MoveCameraToEntities(entities); } }

        public void MoveCameraToAll()
        { foreach (var e in list.Engines) { e.Camera.MoveCameraToAll(); } }

        public void MoveCameraToPosition(Vector3 pos)
        { foreach (var e in list.Engines) { e.Camera.MoveCameraToPosition(pos); } }

        /// <summary>
        /// Each engine gets a remote call by method name, and no return value is awaited.
        /// </summary>
        public void MoveCameraToMatrix(Matrix43 objectToWorldMatrix)
        { foreach (var e in list.Engines) { e.Connection.CallNoReturn("MoveCameraToMatrix", objectToWorldMatrix); } }

        public void SynchronizeCurrentCameraToMatrix(Matrix43 objectToWorldMatrix) {
            // For all changes except the dropdown selection we do not change the currently active camera but just synchronize the current camera
            if (this.list.GameOutputEnabled || this.EditorCameraDropdown == EngineHelpers.DefaultCameraRef)
            {
                // When neither condition holds, nothing is sent. For example, with game output off
                // and an entity camera chosen in the dropdown, the call has no effect.
                foreach (var e in list.Engines) { e.Connection.CallNoReturn("SynchronizeCurrentCameraToMatrix", objectToWorldMatrix); }
            }
        } 

        public Matrix43 GetEntityInFrontOfCameraTransformOffset(Entity entity, int clientPtX, int clientPtY)
        { 
            // Only the active engine answers, and the client point coordinates are passed through
            // unchanged.
            return this.list.ActiveEngine.Camera.GetEntityInFrontOfCameraTransformOffset(entity, clientPtX, clientPtY); 
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void UpdatePlayModeDependentProperties()
        {
            // Only PlayMode.Stopped uses the stopped values. Every other play mode uses the
            // not-stopped values.
            if(this.list.PlayMode == PlayMode.Stopped)
            {
                this.isCameraProjectionTypePerspective.Value = this.CameraProjectionTypePerspectiveWhileStopped;
                // ToER64 turns the entity reference into the 64-bit form that the remote property
                // carries.
                this.cameraSelectedInDropdownAsER64.Value = this.cameraSelectedInDropdownWhileStopped.ToER64();
            } else
            {
                this.isCameraProjectionTypePerspective.Value = this.CameraProjectionTypePerspectiveWhileNotStopped;
                this.cameraSelectedInDropdownAsER64.Value = this.cameraSelectedInDropdownWhileNotStopped.ToER64();
            }
        }

        protected override void DisposeManagedResources() {
        }

        private readonly EngineControllerList list;

        public EngineCameraControllerList(EngineControllerList list)
        {
            this.list = list;
            // The list is assigned before the remote properties are built, because both receive it
            // along with this object as host. Their names are the same as the public properties
            // EditorCameraDropdown and CameraProjectionTypePerspective.
            this.cameraSelectedInDropdownAsER64 = new EngineRemoteProperty<ER64>(list, this, "EditorCameraDropdown", EngineHelpers.DefaultCameraRef.ToER64());
            this.isCameraProjectionTypePerspective = new EngineRemoteProperty<Boolean>(list, this, "CameraProjectionTypePerspective", true);
        }

    }
}
