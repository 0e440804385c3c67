using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.Tools.Connection;
using RENNOTIX.ToolsBase.Model.EngineInterface.BatchCalls;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using System.Collections.ObjectModel;
using RENNOTIX.Tools.Exchange;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    /// <summary>
    /// Exposes functionality needed by the editor to interact with the engine.
    /// </summary>
    public sealed class EngineCameraController : ManagedStrictDisposable,
        IEngineCameraController, IEngineCameraControllerList
    {

        #region fields

        readonly EngineController engine;

        /// <summary>
        /// Starts at identity until a value is set or reported by the engine.
        /// </summary>
        Matrix43 defaultCameraWorldTransform = Matrix43.Identity;


        #endregion
        #region initialization
        internal EngineCameraController(EngineController engine)
        {
            this.engine = engine;
        }

        #endregion
        #region properties
        #region IEngineCameraController

        /// <summary>
        /// Reference to the default camera of this engine.
        /// </summary>
        public EntityReference DefaultCamera
        {
            get { return EngineHelpers.DefaultCameraRef; }
        }

        /// <summary>
        /// Gets and sets the world transform of the default camera of this engine.
        /// (Default camera = ingame camera of level editor.) 
        /// </summary>
        public RENNOTIX.Tools.G2Utility.Matrix43 DefaultCameraWorldTransform
        {
            get { return defaultCameraWorldTransform; }
            set 
            { 
                defaultCameraWorldTransform = value;
                // The cached copy is updated before the engine calls, so the getter returns the
                // new value even if a remote call fails.
                engine.Scene.SetObjectToWorldMatrix(EngineControllerUtil.DEFAULT_CAMERA_ENTITYID, value);
                // Keeps the sound listener at the camera position, so audio follows the view after
                // every move.
                engine.Camera.UpdateSoundListenerPosition(value);
            }
        }


        /// <summary>
        /// Set only; sets the far distance of the default camera.
        /// (Default camera = ingame camera of level editor.) 
        /// </summary>
        public float DefaultCameraFarDistance
        {
            set
            {
                // Each set sends a single-property batch straight away, so a far and a near change
                // make two separate commits.
                SetEntityPropertyBatch batch = new SetEntityPropertyBatch(new List<ulong>());
                batch.SetEntityProperty(EngineControllerUtil.DEFAULT_CAMERA_ENTITYID, "m_fFarZ", value);
                engine.Scene.CommitBatch(batch);
            }
        }

        /// <summary>
        /// Set only; sets the near distance of the default camera.
        /// (Default camera = ingame camera of level editor.) 
        /// </summary>
        public float DefaultCameraNearDistance
        {
            set
            {
                SetEntityPropertyBatch batch = new SetEntityPropertyBatch(new List<ulong>());
                batch.SetEntityProperty(EngineControllerUtil.DEFAULT_CAMERA_ENTITYID, "m_fNearZ", value);
                engine.Scene.CommitBatch(batch);
            }
        }
        #endregion

        #region IEngineCameraControllerList

        /// <summary>
        /// In game output the engine reports the active camera, otherwise the editor dropdown
        /// selection is used.
        /// </summary>
        public EntityReference MainActiveCamera
        {
            get 
            { 
                // If we are in game output mode, ask the engine, otherwise ask the level editor
                return engine.Owner.GameOutputEnabled ? GetMainActiveCamera() : engine.Owner.Camera.EditorCameraDropdown;
            }
        }

        public Matrix43 MainActiveCameraWorldTransform
        {
            get
            {
                // If we are in game output mode, ask the engine, otherwise ask the level editor
                return (engine.Owner.GameOutputEnabled) ? GetMainActiveCameraObjectToWorldMatrix() : engine.Owner.Camera.CameraSelectedInDropdownWorldTransform;
            }
            set
            {
                // A single engine has no settable main active camera, so the setter always throws.
                throw new NotSupportedException("Cannot set world transform of main active camera on a single engine.");
            }
        }

        #endregion

        #endregion
        #region IEngineCameraController methods

        public void MoveCameraToEntities(System.Collections.ObjectModel.ReadOnlyCollection<RENNOTIX.Tools.EntityModel.EntityReference> entities)
        {
            // Editor entity IDs are turned into engine runtime IDs before the call, since the
            // engine works with runtime IDs.
            engine.Connection.CallNoReturn("MoveCameraToEntities", engine.EntityIDsToRuntimeIDs(entities.Select(e => e.entityID)));
        }

        public void MoveCameraToAll()
        {
            engine.Connection.CallNoReturn("MoveCameraToAll");
        }

        public void MoveCameraToPosition(RENNOTIX.Tools.G2Utility.Vector3 pos)
        {
            engine.Connection.CallNoReturn("MoveCameraToPosition", pos);
        }

        public Matrix43 GetEntityInFrontOfCameraTransformOffset(Entity entity, int clientPtX, int clientPtY)
        {
            try
            {
                ScopedER64 er64 = engine.CalculateScopedER64(entity);
                // The entity goes to the engine as a scoped 64-bit reference, together with the
                // client-area point.
                object result = engine.Connection.CallWithErrors("GetEntityInFrontOfCameraTransformOffset", er64, clientPtX, clientPtY);
                return (Matrix43)result;
            }
            catch (RemoteCallException e)
            {
                TraceSink.TraceWarning(GetType().Name, "Failed calling MoveEntityInFrontOfCameraOffset:\n{0}", e);
                // A zero matrix tells callers the offset could not be computed, because the remote
                // error is only traced.
                return Matrix43.Zero;
            }
        }

        #endregion
        #region internal methods

        internal void UpdateSoundListenerPosition(RENNOTIX.Tools.G2Utility.Matrix43 objectToWorldMatrix)
        {
            engine.Connection.CallNoReturn("UpdateSoundListenerPosition", objectToWorldMatrix);
        }

        internal void HandleSetDefaultCameraTransformation(object value)
        {
            // Updates only the cached copy with no engine call, so a transform reported by the
            // engine is not sent back to it.
            defaultCameraWorldTransform = (Matrix43)value;
        }

        protected override void DisposeManagedResources()
        {
        }

        #endregion
        #region private methods

        private EntityReference GetMainActiveCamera()
        {
            // Errors are ignored here, so a failed call gives null, which yields the null
            // reference instead of being reported as a remote error.
            object result = engine.Connection.CallIgnoreErrors("GetMainActiveCamera");
            if (result == null) return EntityReference.Null;
            return engine.MapEntityReference64((ScopedER64)result);
        }

        private Matrix43 GetMainActiveCameraObjectToWorldMatrix()
        {
            object result = engine.Connection.CallIgnoreErrors("GetMainActiveCameraObjectToWorldMatrix");
            // A failed call gives null, which is replaced by the identity matrix instead of
            // failing the cast.
            if (result == null) return Matrix43.Identity;
            return (Matrix43)result;
        }
        #endregion

    }
}
