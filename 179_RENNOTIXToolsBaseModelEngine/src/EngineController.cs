/*
 * Lets the editor drive one remote engine over a named-call connection. The constructor builds
 * camera, connection, scene and selection sub-controllers that all point back here, and disposal
 * tears the four down together. RegisterFunctions binds incoming call names to handlers, and the
 * scene notifications among them are raised as events only while connected. Outgoing work is sent
 * as named calls through the connection controller. Much of the class converts entity references
 * between editor form and 64-bit engine form, resolving runtime IDs back through resync managers
 * found by scope path, while list-wide settings such as play mode are read from the owning list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using static RENNOTIX.Tools.Connection.RemoteCallManager;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.EngineInterface;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    public class EngineController : ManagedStrictDisposable, IEngineController, IEngineControllerList
    {
        /// <summary>
        ///   This event is called when the scene on the engine is synchronized.
        /// </summary>
        public event SceneSynchronizedCompleteHandler SceneSynchronizedComplete;

        /// <summary>
        ///   This event is called when the scene needs to be reset.
        /// </summary>
        public event RequestSceneResetHandler RequestSceneReset;

        /// <summary>
        ///   This event is called when the scene has been reset.
        /// </summary>
        public event SceneResetCompleteHandler SceneResetComplete;

        /// <summary>
        /// Each sub-controller gets this instance so it can reach its siblings and the owner list;
        /// only the connection controller receives the engine info.
        /// </summary>
        internal EngineController(EngineControllerList ownerEngineList, PassiveEngineInfo engineInfo)
        {
            this.ownerEngineList = ownerEngineList;

            camera = new EngineCameraController(this);
            connection = new EngineConnectionController(this, engineInfo);
            scene = new EngineSceneController(this);
            selection = new EngineSelectionController(this);
        }


        IEngineCameraController IEngineController.Camera => Camera;
        IEngineConnectionController IEngineController.Connection => Connection;
        IEngineSceneController IEngineController.Scene => Scene;
        IEngineSelectionController IEngineController.Selection => Selection;
        IEngineSnappingController IEngineController.Snapping => null;

        /// <summary>
        /// This and the properties below read from the owning list, so every engine in one list
        /// reports the same values.
        /// </summary>
        public ResourceID SceneResourceID
        {
            get { return ownerEngineList.SceneResourceID; }
            set { throw new NotImplementedException("TODO: Split EngineRemoteProperty so it has allows separate single-engine changes."); }
        }

        public PlayMode PlayMode
        {
            get { return ownerEngineList.PlayMode; }
            set { throw new NotImplementedException("TODO: Split EngineRemoteProperty so it has allows separate single-engine changes."); }
        }

        public bool GameOutputEnabledWhileStopped
        {
            get { return ownerEngineList.GameOutputEnabledWhileStopped; }
            set { throw new NotImplementedException("TODO: Split EngineRemoteProperty so it has allows separate single-engine changes."); }
        }

        public bool GameOutputEnabledWhileNotStopped
        {
            get { return ownerEngineList.GameOutputEnabledWhileNotStopped; }
            set { throw new NotImplementedException("TODO: Split EngineRemoteProperty so it has allows separate single-engine changes."); }
        }

        public bool MaterialPickingModeEnabled
        {
            get { return ownerEngineList.MaterialPickingModeEnabled; }
            set { throw new NotImplementedException("TODO: Split EngineRemoteProperty so it has allows separate single-engine changes."); }
        }

        /// <summary>
        /// Handlers are attached to the owner list's event, so they fire for list-wide changes and
        /// not only for this engine.
        /// </summary>
        public event EventHandler MaterialPickingModeEnabledChanged
        {
            add { ownerEngineList.MaterialPickingModeEnabledChanged += value; }
            remove { ownerEngineList.MaterialPickingModeEnabledChanged -= value; }
        }

        public bool GBufferPickingModeEnabled
        {
            get { return ownerEngineList.GBufferPickingModeEnabled; }
            set { throw new NotImplementedException("TODO: Split EngineRemoteProperty so it has allows separate single-engine changes."); }
        }

        public event EventHandler GBufferPickingModeEnabledChanged
        {
            add { ownerEngineList.GBufferPickingModeEnabledChanged += value; }
            remove { ownerEngineList.GBufferPickingModeEnabledChanged -= value; }
        }

        IEngineCameraControllerList IEngineControllerList.Camera => Camera;
        IEngineConnectionControllerList IEngineControllerList.Connection => Connection;
        IEngineSceneControllerList IEngineControllerList.Scene => Scene;
        IEngineSelectionControllerList IEngineControllerList.Selection => Selection;
        IEngineSnappingControllerList IEngineControllerList.Snapping => null;

        internal EngineCameraController Camera => camera;
        public EngineConnectionController Connection => connection;
        public EngineSceneController Scene => scene;
        internal EngineSelectionController Selection => selection;
        internal EngineControllerList Owner => ownerEngineList;

        /// <summary>
        /// The host must be null; the assert documents that a passive engine is never hosted
        /// in-process. Each name registered here has a matching removal in UnregisterFunctions, so
        /// both lists must change together when a call is added.
        /// </summary>
        public virtual void RegisterFunctions(IEngineHost newEngineHost)
        {
            G2Debug.Assert(newEngineHost == null, "Cannot host passive engine.");

            // Heartbeat and ready messages go straight to the connection controller, while scene
            // messages go to the private handlers below or to the scene controller.
            Connection.RegisterFunction("EngineReady", new Action<long>(connection.HandleEngineReady), CallThreadPolicy.Queue);
            Connection.RegisterFunction("EngineHeartbeat", new Action(connection.HandleEngineHeartbeat), CallThreadPolicy.Off);

            Connection.RegisterFunction("SceneSynchronizedComplete", new Action(HandleSceneSynchronizedComplete), CallThreadPolicy.Off);
            Connection.RegisterFunction("RequestSceneReset", new Action(HandleRequestSceneReset), CallThreadPolicy.Off);
            Connection.RegisterFunction("SceneResetComplete", new VoidFunc(HandleSceneResetComplete), CallThreadPolicy.Off);
            Connection.RegisterFunction("OutputPinsSignaled", new OutputPinsSignaledDelegate(scene.HandleOutputPinsSignaled), CallThreadPolicy.On);
            Connection.RegisterFunction("EditorUpdate", new StateUpdateDelegate(scene.HandleStateUpdateSignaled), CallThreadPolicy.On);
        }

        /// <summary>
        /// Removes exactly the seven names registered in RegisterFunctions, leaving no stale
        /// handler bound to a disposed controller.
        /// </summary>
        public virtual void UnregisterFunctions()
        {
            Connection.UnregisterFunction("EngineReady");
            Connection.UnregisterFunction("EngineHeartbeat");
            Connection.UnregisterFunction("SceneSynchronizedComplete");
            Connection.UnregisterFunction("RequestSceneReset");
            Connection.UnregisterFunction("SceneResetComplete");
            Connection.UnregisterFunction("OutputPinsSignaled");
            Connection.UnregisterFunction("EditorUpdate");
        }

        /// <summary>
        /// The owner list sends the current remote property values to this engine, which is why the
        /// request passes this instance.
        /// </summary>
        public void NotifyAllRemotePropertiesChanged()
        {
            Owner.RaiseTransmitRemoteProperty(this);
        }

        public virtual bool IsActive => false;

        /// <summary>
        /// Fire-and-forget: tells the engine which scene resource is now in sync, without waiting
        /// for a reply.
        /// </summary>
        public void SceneSynchronized(ResourceID sceneResID)
        {
            connection.CallNoReturn("SceneSynchronized", sceneResID);
        }

        // Convert entity id to runtime id
        public ulong EntityIDToRuntimeID(EntityID id)
        {
            return id.ToRuntimeID();
        }

        /// <summary>
        /// Produces one runtime ID per input, in input order; an empty sequence yields an empty
        /// list.
        /// </summary>
        public List<ulong> EntityIDsToRuntimeIDs(IEnumerable<EntityID> entityIDs)
        {
            return entityIDs.Select(EntityIDToRuntimeID).ToList();
        }

        /// <summary>
        /// Scans the resync managers for the first one whose scene is the entity's scene and pairs
        /// the entity's ID with that manager's scope path. If no manager matches, ScopedER64.Null
        /// is returned instead of an exception.
        /// </summary>
        public ScopedER64 CalculateScopedER64(Entity entity)
        {
            foreach (var rm in ResyncManager.AllResyncManagers)
            {
                if (rm.Scene == entity.Scene)
                    return new ScopedER64(new ER64(entity.ID), rm.ScopePath);
            }
            return ScopedER64.Null;
        }

        public ER64 MapEntityReference64(EntityReference entity)
        {
            return entity.ToER64();
        }

        /// <summary>
        /// Each reference is converted on its own, so the output has the same count and order as
        /// the input.
        /// </summary>
        public List<ER64> MapEntityReferences64(ICollection<EntityReference> entities)
        {
            return entities.Select(e => e.ToER64()).ToList();
        }

        /// <summary>
        /// Reverse mapping from engine runtime ID to editor reference. The scene and default camera
        /// IDs are checked before any lookup because they map to fixed entity IDs and need no
        /// resync manager.
        /// </summary>
        public EntityReference MapEntityReference64(List<ulong> scopePath, ulong runtimeID, string exposedEntity)
        {
            if (runtimeID == EntityID.SCENE_RUNTIME_ID)
                return new EntityReference(EntityID.SCENE_ENTITY_ID);
            if (runtimeID == EngineControllerUtil.DEFAULT_CAMERA_RUNTIME_ID)
                return new EntityReference(EngineControllerUtil.DEFAULT_CAMERA_ENTITYID);

            // Runtime IDs are only meaningful within a scope, so the manager is chosen by scope
            // path before the ID is resolved.
            var rm = ResyncManager.GetResyncManager(scopePath);
            if (rm != null)
            {
                var entityID = rm.GetEntityIDByRuntimeID(runtimeID);
                if (!entityID.IsInvalid)
                {
                    return new EntityReference(entityID, exposedEntity);
                }
            }

            // invalid ReferenceID
            return EntityReference.Null;
        }

        /// <summary>
        /// Plain runtime IDs carry no exposed-entity name, so an empty one is passed through.
        /// </summary>
        public EntityReference MapEntityReference64(List<ulong> scopePath, ulong entityID)
        {
            return MapEntityReference64(scopePath, entityID, string.Empty);
        }

        public EntityReference MapEntityReference64(List<ulong> scopePath, ER64 er)
        {
            return MapEntityReference64(scopePath, er.entityID, er.exposedEntity);
        }

        public EntityReference MapEntityReference64(ScopedER64 er)
        {
            return MapEntityReference64(er.scopePath, er.er64);
        }

        /// <summary>
        /// Each element is resolved separately, and an unresolved one becomes EntityReference.Null
        /// instead of being dropped, so output index i still matches input index i.
        /// </summary>
        public List<EntityReference> MapEntityReferences64(List<ulong> scopePath, List<ER64> er64s)
        {
            var list = new List<EntityReference>(er64s.Count);
            list.AddRange(er64s.Select(er64 => MapEntityReference64(scopePath, er64)));
            return list;
        }

        /// <summary>
        /// Unlike the overload above, every element carries its own scope path, so one list may mix
        /// entities from several scopes.
        /// </summary>
        public List<EntityReference> MapEntityReferences64(List<ScopedER64> er64s)
        {
            var list = new List<EntityReference>(er64s.Count);
            list.AddRange(er64s.Select(MapEntityReference64));
            return list;
        }

        /// <summary>
        /// Keeps the nesting: for input [[a,b],[c]] the result is two lists of sizes 2 and 1, all
        /// resolved against the one scope path.
        /// </summary>
        public List<List<EntityReference>> MapEntityReferences64(List<ulong> scopePath, List<List<ER64>> er64Lists)
        {
            var list = new List<List<EntityReference>>(er64Lists.Count);
            list.AddRange(er64Lists.Select(er64s => MapEntityReferences64(scopePath, er64s)));
            return list;
        }

        public List<List<EntityReference>> MapEntityReferences64(List<List<ScopedER64>> er64Lists)
        {
            var list = new List<List<EntityReference>>(er64Lists.Count);
            list.AddRange(er64Lists.Select(MapEntityReferences64));
            return list;
        }

        /// <summary>
        /// Only EntityReference and List&lt;EntityReference&gt; values are converted, to ER64 and
        /// List&lt;ER64&gt;; all other values, null included, are returned unchanged.
        /// </summary>
        public object MapPropertyValue(object value)
        {
            if (value is EntityReference)
                return MapEntityReference64((EntityReference)value);

            if (value is List<EntityReference>)
                return MapEntityReferences64((ICollection<EntityReference>)value);

            return value;
        }

        /// <summary>
        /// Maps each property value with MapPropertyValue, keeping count and order.
        /// </summary>
        public List<object> MapPropertyValues(List<object> values)
        {
            var list = new List<object>(values.Count);
            list.AddRange(values.Select(MapPropertyValue));
            return list;
        }

        internal virtual void SetupWindow()
        {}

        /// <summary>
        /// The engine replies with one semicolon-separated string of name, process ID and host. For
        /// "game;4120;ws01" this yields processName "game", processID 4120 and hostName "ws01".
        /// Fewer than three fields throws IndexOutOfRangeException, and a non-numeric second field
        /// makes int.Parse throw FormatException.
        /// </summary>
        internal void GetProcessInfo(out string processName, out int processID, out string hostName)
        {
            var processInfo = (string)Connection.CallWithErrors("GetProcessInfo");

            string[] processInfoSplit = processInfo.Split(';');

            processName = processInfoSplit[0];
            processID = int.Parse(processInfoSplit[1]);
            hostName = processInfoSplit[2];
        }

        /// <summary>
        /// The editor-side scene state is cleared first, then the engine is told to reset with the
        /// same freeResources flag.
        /// </summary>
        internal void Reset(bool freeResources)
        {
            scene.Reset(freeResources);
            Connection.CallNoReturn("ResetScene", freeResources);
        }

        /// <summary>
        /// Prefetch a list of EntityType FileResources from the engine
        /// </summary>
        public void PrefetchEntityTypes(List<ResourceID> entityTypes)
        {
            Connection.CallNoReturn("PrefetchEntityTypes", entityTypes);
        }

        /// <summary>
        /// The command text goes to the engine unchanged; the result is not awaited.
        /// </summary>
        public void ConsoleInput(string command)
        {
            Connection.CallNoReturn("OnConsoleInput", command);
        }

        /// <summary>
        /// This is an editor only command to set the host window. This is used to this point for SFML based stuff.
        /// </summary>
        internal virtual void SetEngineWindowHandle(IntPtr windowHandle)
        {}

        //called from the scene, making sure that the toolsworldmanager get reinitialized.
        internal virtual void RestartLevel()
        {
            Connection.CallNoReturn("RestartLevel");
        }

        /// <summary>
        /// Sets the specified RuntimeVariable to the given value.
        /// </summary>
        /// <param name="name"> string, should contain the same text as RuntimeManager::GetRuntimeVariable (sensitive) </param>
        public void SetDebugVariable(string name, object newValue)
        {
            // The value is sent as text through ToString, so a null newValue throws
            // NullReferenceException before anything is sent.
            Connection.CallNoReturn("SetDebugVariable", name, newValue.ToString());
        }

        /// <summary>
        ///   Dump a snapshot of made available RuntimeVariables
        /// </summary>
        public List<string> GetRuntimeParametersAsStringList()
        {
            // The reply is cast straight to List<string>; a reply of any other type makes the cast
            // throw InvalidCastException.
            return (List<string>)Connection.CallIgnoreErrors("GetDebugVariables");
        }


        /// <summary>
        /// This and the other metric calls below are skipped silently while disconnected, and
        /// ignore errors when connected.
        /// </summary>
        public void SetMetricDrawMode(int drawmode)
        {
            if (Connection.IsConnected)
            {
                Connection.CallIgnoreErrors("SetMetricDrawMode", drawmode);
            }
        }

        /// <summary>
        /// Add a metric draw box in the the world
        /// </summary>
        /// <param name="pos">  In world position of the lower left corner of the box </param>
        /// <param name="size">  In world size in meters </param>
        /// <param name="color">  ABGR encoding of the color, only 8 bits per color </param>
        /// <param name="text"> Any string, newlines will be ignored </param>
        /// <returns> Index of the metric draw call. It can be used to remove it </returns>
        public int AddMetricDrawCall(Vector3 pos, Vector3 size, int color, string text)
        {
            if (Connection.IsConnected)
            {
                // The result is read as an int. If CallIgnoreErrors yields no value on
                // failure, -1 is returned, as when not connected.
                return Connection.CallIgnoreErrors("AddMetricDrawCall", pos, size, color, text) as int? ?? -1;
            }
            return -1;
        }

        /// <summary>
        /// Remove a metric draw box in the the world
        /// </summary>
        /// <param name="id">Index got when adding the draw call </param>
        public void RemoveMetricDrawCall(int id)
        {
            if (Connection.IsConnected)
            {
                Connection.CallIgnoreErrors("RemoveMetricDrawCall", id);
            }
        }

        public void RemoveAllMetricDrawCalls()
        {
            if (Connection.IsConnected)
            {
                Connection.CallIgnoreErrors("RemoveAllMetricDrawCalls");
            }
        }

        /// <summary>
        /// The selected draw call takes no text and returns no index, unlike AddMetricDrawCall;
        /// ClearMetricSelectedDrawCall removes it.
        /// </summary>
        public void SetMetricSelectedDrawCall(Vector3 pos, Vector3 size, int color)
        {
            if (Connection.IsConnected)
            {
                Connection.CallIgnoreErrors("SetMetricSelectedDrawCall", pos, size, color);
            }
        }

        public void ClearMetricSelectedDrawCall()
        {
            if (Connection.IsConnected)
            {
                Connection.CallIgnoreErrors("ClearMetricSelectedDrawCall");
            }
        }


        /// <summary>
        /// Each sub-controller is disposed and its field set to null, so Camera, Connection, Scene
        /// and Selection return null afterwards.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            DisposableUtil.DisposeAndNull(ref camera);
            DisposableUtil.DisposeAndNull(ref connection);
            DisposableUtil.DisposeAndNull(ref scene);
            DisposableUtil.DisposeAndNull(ref selection);
        }

        /// <summary>
        /// Raised only when the connection guard passes, so a notification that arrives after a
        /// disconnect does not reach subscribers.
        /// </summary>
        private void HandleSceneSynchronizedComplete()
        {
            if (!ShouldForwardIncomingMainThreadRPCCalls())
                return;

            if (SceneSynchronizedComplete != null)
                SceneSynchronizedComplete(this);
        }

        /// <summary>
        /// Subscribers are expected to carry out the reset, for example through Reset, since this
        /// handler only forwards the request.
        /// </summary>
        private void HandleRequestSceneReset()
        {
            if (!ShouldForwardIncomingMainThreadRPCCalls())
                return;

            if (RequestSceneReset != null)
                RequestSceneReset(this);
        }

        /// <summary>
        /// Uses the same guard as the other scene notifications, so the three stay consistent about
        /// when they are dropped.
        /// </summary>
        private void HandleSceneResetComplete()
        {
            if (!ShouldForwardIncomingMainThreadRPCCalls())
                return;

            if (SceneResetComplete != null)
                SceneResetComplete(this);
        }

        /// <summary>
        /// The only current condition for forwarding is an active connection, and all three scene
        /// event handlers rely on it.
        /// </summary>
        private bool ShouldForwardIncomingMainThreadRPCCalls()
        {
            if (!connection.IsConnected)
                return false;
            return true;
        }

        #region Members

        /// <summary>
        /// Source of the list-wide settings and events above, and the target of
        /// NotifyAllRemotePropertiesChanged.
        /// </summary>
        private readonly EngineControllerList ownerEngineList;

        /// <summary>
        /// These four are created in the constructor and reset to null only by
        /// DisposeManagedResources.
        /// </summary>
        private EngineCameraController camera;
        private EngineConnectionController connection;
        private EngineSceneController scene;
        private EngineSelectionController selection;

        #endregion
    }
}
