/*
 * Coordinates one active engine controller and any number of passive ones behind a single object
 * for the editor. Editor-wide settings live in EngineRemoteProperty fields created in the
 * constructor. The play-mode-dependent ones are recomputed by UpdatePlayModeDependentProperties
 * from local WhileStopped, WhileNotStopped and InPlayMode fields whenever PlayMode or one of those
 * fields changes. Most commands either go to the active engine only, or go to the active engine
 * first and then to each passive engine in the order they were added. Engine events are relayed
 * outward, and the camera, connection, scene, selection and snapping sub-lists are built with a
 * reference back to this object. Passive engines join through AddPassiveEngine and leave through
 * RemovePassiveEngine, which also runs automatically when one reports NotConnected.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.CommandSystem;
using System;
using RENNOTIX.Tools.Connection;

namespace RENNOTIX.ToolsBase.Model.Engine
{
	/// <summary>
	/// Cleanup lives in DisposeManagedResources. Besides disposing the engines and sub-lists, it
	/// detaches this object from the EngineUserOptions singleton.
	/// </summary>
	public class EngineControllerList : DisposableUtil.ManagedStrictDisposable,
        RENNOTIX.ToolsBase.Model.EngineInterface.IEngineControllerList,
        IEngineRemotePropertyHost,
        INotifyPropertyChanged
	{
        /// <summary>
        /// The explicit interface members return the same fields as the public properties below.
        /// Callers that hold an IEngineControllerList get the interface types, while the public
        /// properties expose the concrete sub-list classes.
        /// </summary>
        RENNOTIX.ToolsBase.Model.EngineInterface.IEngineCameraControllerList RENNOTIX.ToolsBase.Model.EngineInterface.IEngineControllerList.Camera { get { return camera; } }
        RENNOTIX.ToolsBase.Model.EngineInterface.IEngineConnectionControllerList RENNOTIX.ToolsBase.Model.EngineInterface.IEngineControllerList.Connection { get { return connection; } }
        RENNOTIX.ToolsBase.Model.EngineInterface.IEngineSceneControllerList RENNOTIX.ToolsBase.Model.EngineInterface.IEngineControllerList.Scene { get { return scene; } }
        RENNOTIX.ToolsBase.Model.EngineInterface.IEngineSelectionControllerList RENNOTIX.ToolsBase.Model.EngineInterface.IEngineControllerList.Selection { get { return selection; } }
        RENNOTIX.ToolsBase.Model.EngineInterface.IEngineSnappingControllerList RENNOTIX.ToolsBase.Model.EngineInterface.IEngineControllerList.Snapping { get { return snapping; } }

        public EngineCameraControllerList Camera { get { return camera; } }
        public EngineConnectionControllerList Connection { get { return connection; } }
        public EngineSceneControllerList Scene { get { return scene; } }
        public EngineSelectionControllerList Selection { get { return selection; } }
        public EngineSnappingControllerList Snapping { get { return snapping; } }

        /// <summary>
        /// The active engine followed by all passive engines.
        /// </summary>
        public IEnumerable<EngineController> Engines
        {
            // The sequence is built lazily, so each enumeration reads activeEngine and the live
            // passiveEngines list at that moment. Passive engines must not be added or removed
            // while a caller is still walking it, because the underlying List enumerator then
            // throws.
            get
            {
                yield return activeEngine;
                foreach (var passiveEngine in passiveEngines)
                {
                    yield return passiveEngine;
                }
            }
        }

        #region Construction/Destruction

        /// <summary>
        /// connectionListener is only passed on to the connection sub-list.
        /// </summary>
        public EngineControllerList(EngineConnectionListener connectionListener)
        {
            // The active engine is created and wired before the sub-lists. Its
            // TargetErrorsChanged, SceneResetComplete, SceneSynchronizedComplete and
            // RequestSceneReset events go to the same handlers that AddPassiveEngine later
            // attaches to passive engines.
            this.activeEngine = new ActiveEngineController(this);
            this.activeEngine.Connection.TargetErrorsChanged += OnTargetErrorsChanged;

            // Entity property changes on the active engine are mirrored to every passive engine by
            // OnActiveEngineEntityPropertyChanged. Passive engines get no such handler, so the
            // mirroring runs one way only.
            this.activeEngine.Scene.EntityPropertyChanged += OnActiveEngineEntityPropertyChanged;
            this.activeEngine.SceneResetComplete += OnSceneResetComplete;
            this.activeEngine.SceneSynchronizedComplete += OnSceneSynchronizedComplete;
            this.activeEngine.RequestSceneReset += OnRequestSceneReset;
            this.activeEngine.ResourcePicked += OnResourcePicked;
            this.activeEngine.GBufferPicked += OnGBufferPicked;

            // These subscriptions keep the camera remote properties in step with the user options,
            // and DisposeManagedResources removes them. The singleton holds delegates that point
            // at this object, so without that removal it would keep this object reachable and keep
            // calling into it after disposal.
            EngineUserOptions.Instance.G2CameraMode.ValueChanged += EngineUserOptions_Instance_G2CameraMode_ValueChanged;
            EngineUserOptions.Instance.CameraControlType.ValueChanged += EngineUserOptions_Instance_CameraControlType_ValueChanged;
            EngineUserOptions.Instance.ZoomToPivotDistance.ValueChanged += EngineUserOptions_Instance_ZoomToPivotDistance_ValueChanged;

            this.camera = new EngineCameraControllerList(this);
            this.connection = new EngineConnectionControllerList(this, connectionListener);
            this.scene = new EngineSceneControllerList(this);
            this.selection = new EngineSelectionControllerList(this);
            this.snapping = new EngineSnappingControllerList(this);

            // Each remote property gets a name, a starting value and, for some, flags. It holds
            // that starting value until something sets it. For example, gameOutputEnabled stays
            // false until UpdatePlayModeDependentProperties first copies a WhileStopped or
            // WhileNotStopped field into it.
            this.sceneResourceID = new EngineRemoteProperty<ResourceID>(this, this, "SceneResourceID", ResourceID.Empty);
            this.gameOutputEnabled = new EngineRemoteProperty<bool>(this, this, "GameOutputEnabled", false);
            this.debug9Enabled = new EngineRemoteProperty<int>(this, this, "Debug9Enabled", 0);
            this.microprofileToggle = new EngineRemoteProperty<int>(this, this, "MicroprofileToggle", 0);
            this.microprofileForce = new EngineRemoteProperty<int>(this, this, "MicroprofileForce", 0);
            this.clothBindPoseEnabled = new EngineRemoteProperty<bool>(this, this, "ClothBindPoseEnabled", false);
            this.roomsEnabled = new EngineRemoteProperty<bool>(this, this, "RoomsEnabled", false);
            this.gameMouseInputEnabled = new EngineRemoteProperty<bool>(this, this, "GameMouseInputEnabled", false);
            this.gameKeyboardInputEnabled = new EngineRemoteProperty<bool>(this, this, "GameKeyboardInputEnabled", false);
            this.playMode = new EngineRemoteProperty<EngineInterface.PlayMode>(this, this, "PlayMode", EngineInterface.PlayMode.Paused);
            // Any later PlayMode change recomputes the play-mode-dependent properties through
            // playMode_ValueChanged.
            this.playMode.ValueChanged += playMode_ValueChanged;
            this.isRunningInAnimationTool = new EngineRemoteProperty<bool>(this, this, "IsRunningInAnimationTool", false);
            // activePostfilter must be assigned before the next line, because the ER64 remote
            // property takes its starting value from activePostfilter.ToER64(). The same ordering
            // applies to activeEditorFocus below.
            activePostfilter = EntityReference.Null;
            this.activePostfilterAsER64 = new EngineRemoteProperty<RENNOTIX.Tools.Exchange.ER64>(this, this, "ActivePostfilter", activePostfilter.ToER64());
            this.overridePostfilter = new EngineRemoteProperty<bool>(this, this, "OverridePostfilter", true);
            this.gameTimeMultiplier = new EngineRemoteProperty<float>(this, this, "EditorGameTimeMultiplier", 1.0f);
            this.exposureMultiplier = new EngineRemoteProperty<float>(this, this, "EditorExposureMultiplier", 1.0f);
            this.timeOfDayOverride = new EngineRemoteProperty<bool>(this, this, "EditorOverrideTimeOfDay", false);
            this.timeOfDay = new EngineRemoteProperty<float>(this, this, "EditorTimeOfDay", 0);
            this.focused = new EngineRemoteProperty<bool>(this, this, "Focused", false);
            activeEditorFocus = EntityReference.Null;
            this.activeEditorFocusAsER64 = new EngineRemoteProperty<RENNOTIX.Tools.Exchange.ER64>(this, this, "ActiveEditorFocus", activeEditorFocus.ToER64());

            // From here on the properties carry EngineRemotePropertyFlags.ActiveEngineOnly. The
            // one exception is disabledSequenceTracks, which, like the properties above, is
            // created without flags.
            this.manipulatorEntityType = new EngineRemoteProperty<ResourceID>(this, this, "ManipulatorEntityType", ResourceID.Empty, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.transformationMode = new EngineRemoteProperty<TransformationMode>(this, this, "TransformationMode", TransformationMode.Global, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.isSelectionModeCrossing = new EngineRemoteProperty<bool>(this, this, "CrossingSelectionEnabled", true, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.xAxisEnabled = new EngineRemoteProperty<bool>(this, this, "XAxisEnabled", true, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.yAxisEnabled = new EngineRemoteProperty<bool>(this, this, "YAxisEnabled", true, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.zAxisEnabled = new EngineRemoteProperty<bool>(this, this, "ZAxisEnabled", false, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.fullscreenEnabled = new EngineRemoteProperty<bool>(this, this, "Fullscreen", false, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.fullscreenMonitor = new EngineRemoteProperty<int>(this, this, "FullscreenMonitor", 0, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.dismissContextMenuAfterRButtonUp = new EngineRemoteProperty<bool>(this, this, "DismissContextMenuAfterRButtonUp", false, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.disabledSequenceTracks = new EngineRemoteProperty<List<ulong>>(this, this, "DisabledSequenceTracks", new List<ulong>());
            this.physicsManipulateModeEnabled = new EngineRemoteProperty<bool>(this, this, "PhysicsManipulateModeEnabled", false, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.materialPickingModeEnabled = new EngineRemoteProperty<bool>(this, this, "MaterialPickingModeEnabled", false, EngineRemotePropertyFlags.ActiveEngineOnly);
            // The two picking-mode properties re-raise their changes as
            // MaterialPickingModeEnabledChanged and GBufferPickingModeEnabledChanged, with this
            // object as sender and empty event args.
            this.materialPickingModeEnabled.ValueChanged += materialPickingModeEnabled_ValueChanged;
            this.gbufferPickingModeEnabled = new EngineRemoteProperty<bool>(this, this, "GBufferPickingModeEnabled", false, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.gbufferPickingModeEnabled.ValueChanged += gbufferPickingModeEnabled_ValueChanged;
            // Camera control and fly mode are stored remotely as booleans converted from the
            // current user options. For example, CameraControlType.G2 starts the property as true
            // and Legacy starts it as false; G2CameraMode.Fly gives true and Chopper gives false.
            this.g2CameraControl = new EngineRemoteProperty<bool>(this, this, "G2CameraControl", CameraControlTypeToBoolean(EngineUserOptions.Instance.CameraControlType.Value), EngineRemotePropertyFlags.ActiveEngineOnly);
            this.g2CameraFlyMode = new EngineRemoteProperty<bool>(this, this, "G2CameraFlyMode", G2CameraModeToBoolean(EngineUserOptions.Instance.G2CameraMode.Value), EngineRemotePropertyFlags.ActiveEngineOnly);
            this.g2CameraSpeed = new EngineRemoteProperty<float>(this, this, "G2CameraSpeed", 11.0f, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.zoomToPivotDistance = new EngineRemoteProperty<float>(this, this, "ZoomToPivotDistance", EngineUserOptions.Instance.ZoomToPivotDistance.Value, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.onlineIsConnected = new EngineRemoteProperty<bool>(this, this, "OnlineIsConnected", false, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.pendingContractId = new EngineRemoteProperty<string>(this, this, "PendingContractId", string.Empty, EngineRemotePropertyFlags.ActiveEngineOnly);
            this.pendingContractSource = new EngineRemoteProperty<int>(this, this, "PendingContractSource", 0, EngineRemotePropertyFlags.ActiveEngineOnly);
        }

        #endregion
        #region Methods
        public ActiveEngineController ActiveEngine { get { return activeEngine; } }
        /// <summary>
        /// Each call wraps the live list in a new ReadOnlyCollection. The wrapper is a view, not a
        /// snapshot, so later adds and removes show through it.
        /// </summary>
        internal ReadOnlyCollection<EngineController> PassiveEngines { get { return new ReadOnlyCollection<EngineController>(passiveEngines); } }

        #region Game Input / Play Mode Handling
        /// <summary>
        /// Enables handling of Game mouse input in the engine application.
        /// </summary>
        public bool GameMouseInputEnabled
        {
            // There is no setter. UpdatePlayModeDependentProperties is the only code here that
            // assigns Value, using false while stopped and GameMouseInputEnabledInPlayMode
            // otherwise. DisconnectPassiveEngine sends false to a single engine through
            // TransmitNewValue instead.
            get { return gameMouseInputEnabled.Value; }
        }

        /// <summary>
        /// Indicates whether Game mouse input should get enabled if the engine is in play mode.
        /// </summary>
        public bool GameMouseInputEnabledInPlayMode { get { return gameMouseInputEnabledInPlayMode; } set { gameMouseInputEnabledInPlayMode = value; UpdatePlayModeDependentProperties(); } }
        /// <summary>
        /// Enables handling of Game keyboard input in the engine application.
        /// </summary>
        public bool GameKeyboardInputEnabled
        {
            // Read-only for the same reason as GameMouseInputEnabled:
            // UpdatePlayModeDependentProperties is the only code here that assigns its Value.
            get { return gameKeyboardInputEnabled.Value; }
        }
        /// <summary>
        /// Indicates whether Game keyboard input should get enabled if the engine is in play mode.
        /// </summary>
        public bool GameKeyboardInputEnabledInPlayMode { get { return gameKeyboardInputEnabledInPlayMode; } set { gameKeyboardInputEnabledInPlayMode = value; UpdatePlayModeDependentProperties(); } }

        /// <summary>
        /// This is the single place where the effective values are derived. Every WhileStopped,
        /// WhileNotStopped and InPlayMode setter, and every PlayMode change, calls it, so those
        /// local fields and the remote properties stay in agreement. Example: with PlayMode Paused,
        /// GameOutputEnabledWhileNotStopped true and RoomsEnabledWhileNotStopped false, it sets
        /// gameOutputEnabled to true and roomsEnabled to false.
        /// </summary>
        internal void UpdatePlayModeDependentProperties()
        {
            // PlayMode is read once into a local, so one value decides the branch for all the
            // writes below.
            EngineInterface.PlayMode currentPlayMode = PlayMode;
            // Stopped takes the WhileStopped values; every other play mode takes the
            // WhileNotStopped values and the play-mode input settings.
            if (currentPlayMode == EngineInterface.PlayMode.Stopped)
            {
                this.overridePostfilter.Value = overridePostfilterWhileStopped;
                // The assignment goes through ActivePostfilter's private setter so the ER64 remote
                // property is updated together with the local field.
                ActivePostfilter = this.activePostfilterWhileStopped;
                // While stopped, game input is always off, whatever
                // GameKeyboardInputEnabledInPlayMode and GameMouseInputEnabledInPlayMode hold.
                this.gameKeyboardInputEnabled.Value = false;
                this.gameMouseInputEnabled.Value = false;
                this.gameOutputEnabled.Value = GameOutputEnabledWhileStopped;
                this.roomsEnabled.Value = RoomsEnabledWhileStopped;
            }
            else
            {
                this.overridePostfilter.Value = overridePostfilterWhileNotStopped;
                ActivePostfilter = this.activePostfilterWhileNotStopped;
                this.gameKeyboardInputEnabled.Value = gameKeyboardInputEnabledInPlayMode;
                this.gameMouseInputEnabled.Value = gameMouseInputEnabledInPlayMode;
                this.gameOutputEnabled.Value = GameOutputEnabledWhileNotStopped;
                this.roomsEnabled.Value = RoomsEnabledWhileNotStopped;
            }

            // The camera sub-list runs its own play-mode update last, after the values above are
            // in place.
            camera.UpdatePlayModeDependentProperties();
        }

        /// <summary>
        /// Refresh the active postfilter property.  Even if the property is already up-to-date,
        /// this will force an update.
        /// </summary>
        public void RefreshActivePostfilter()
        {
            //  Forcibly update the postfilter property even if it is marked up-to-date
            this.activePostfilterAsER64.ForceValue = this.activePostfilterAsER64.Value;
            // The override flag is forced as well, so both postfilter values are sent again
            // together.
            this.overridePostfilter.ForceValue = this.overridePostfilter.Value;
        }
        #endregion

        #region Remote properties
        /// <summary>
        /// The Rennotix.ID of the scene the engine application is supposed to load.
        /// </summary>
        public ResourceID SceneResourceID {
            get { return sceneResourceID.Value; }
            set { sceneResourceID.Value = value; }
        }

        /// <summary>
        /// Enables/Disables output of the game while the app is NOT in the "stopped" state.
        /// </summary>
        public bool GameOutputEnabled
        {
            // Read-only. It follows GameOutputEnabledWhileStopped or
            // GameOutputEnabledWhileNotStopped, depending on PlayMode.
            get { return this.gameOutputEnabled.Value; }
        }

        /// <summary>
        /// Indicates whether the game output is "desired" while the app is NOT in the "stopped" state.
        /// This value specifies whether the game output property should get enabled if the engine is NOT in the stopped mode.
        /// </summary>
        public bool GameOutputEnabledWhileNotStopped
        {
            get { return this.gameOutputEnabledWhileNotStopped; }
            set
            {
                // The main camera transform is captured before UpdatePlayModeDependentProperties
                // runs, so the pose used below is the one from before the output switch.
                RENNOTIX.Tools.G2Utility.Matrix43 mainCameraOldTransform = this.activeEngine.Camera.MainActiveCameraWorldTransform;

                // This is computed before the assignment. Setting the same value again leaves it
                // false, so the camera step is skipped while the properties are still recomputed.
                bool gameOutputDesiredChanged = gameOutputEnabledWhileNotStopped != value;
                gameOutputEnabledWhileNotStopped = value;
                UpdatePlayModeDependentProperties();

                // If the user turned on the game output in play mode, we need to take the camera from the 'in game' camera and move
                // the editor camera accordingly. Otherwise the camera will jump back to its old position as soon as the Lin app
                // switches to game camera.
                if (gameOutputDesiredChanged && RENNOTIX.ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<RENNOTIX.Editor.Services.IEngineService>().GetSynchronizeEditorCamera())
                {
                    // Example: turning output on moves the editor camera to the captured pose.
                    // Turning it off copies the pose into DefaultCameraWorldTransform, but only
                    // when the dropdown shows the default camera; otherwise no camera is changed.
                    // This step runs whatever the current PlayMode is.
                    if (gameOutputEnabledWhileNotStopped)
                    {
                        this.camera.MoveCameraToMatrix(mainCameraOldTransform);
                    }
                    else if (this.camera.EditorCameraDropdown == EngineHelpers.DefaultCameraRef)
                    {
                        this.camera.DefaultCameraWorldTransform = mainCameraOldTransform;
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether the game output is "desired" while the app IS in the "pause" state.
        /// This value specifies whether the game output property should get enabled if the engine is in the stopped mode.
        /// </summary>
        public bool GameOutputEnabledWhileStopped
        {
            get { return this.gameOutputEnabledWhileStopped; }
            set {
                // Like the other per-mode setters, this one does not compare against the old
                // value, so every assignment triggers a full recompute.
                gameOutputEnabledWhileStopped = value;
                UpdatePlayModeDependentProperties();
            }
        }

        /// <summary>
        /// Determines if Rooms are active and being rendered
        /// </summary>
        public bool RoomsEnabled
        {
            // The setter writes the remote value directly. The next
            // UpdatePlayModeDependentProperties call, for example on any PlayMode change,
            // overwrites it from RoomsEnabledWhileStopped or RoomsEnabledWhileNotStopped.
            get { return this.roomsEnabled.Value; }
            set { this.roomsEnabled.Value = value; }
        }

        /// <summary>
        /// Indicates whether room fading is "desired" while the app IS in the "pause" state.
        /// This value specifies whether the room fading property should get enabled if the engine is in the stopped mode.
        /// </summary>
        public bool RoomsEnabledWhileNotStopped
        {
            get { return this.roomsEnabledWhileNotStopped; }
            set
            { 
                // UpdatePlayModeDependentProperties uses this stored value only when PlayMode is
                // anything other than Stopped.
                roomsEnabledWhileNotStopped = value; 
                UpdatePlayModeDependentProperties();
            }
        }

        /// <summary>
        /// Indicates whether room fading is "desired" while the app IS NOT in the "pause" state.
        /// This value specifies whether the room fading property should get enabled if the engine is in the stopped mode.
        /// </summary>
        public bool RoomsEnabledWhileStopped
        {
            get { return this.roomsEnabledWhileStopped; }
            set { 
                // UpdatePlayModeDependentProperties uses this stored value only when PlayMode is
                // Stopped.
                roomsEnabledWhileStopped = value; 
                UpdatePlayModeDependentProperties();
            }
        }

        /// <summary>
        /// Enables/Disables render of microprofile
        /// </summary>
        public int MicroprofileToggle
        {
            // This and the other plain wrappers in this region pass get and set straight to the
            // remote property, with no validation or range check.
            get { return this.microprofileToggle.Value; }
            set { this.microprofileToggle.Value = value; }
        }

        /// <summary>
        /// Enables/Disables render of microprofile
        /// </summary>
        public int MicroprofileForce
        {
            get { return this.microprofileForce.Value; }
            set { this.microprofileForce.Value = value; }
        }

        /// <summary>
        /// Combines flags for Debug9 page settings in the engine.
        /// </summary>
        public int Debug9Enabled
        {
            get { return this.debug9Enabled.Value; }
            set { this.debug9Enabled.Value = value; }
        }

        /// <summary>
        /// Enables/Disables render in skeleton's Bind pose
        /// </summary>
        public bool ClothBindPoseEnabled
        {
            get { return this.clothBindPoseEnabled.Value; }
            set { this.clothBindPoseEnabled.Value = value; }
        }

        // NOTE: These value will have to change when multiple engines are involved.
        /// <summary>
        /// The multiplier for the game time to "speed up" the editor engine.
        /// </summary>
        public float EditorGameTimeMultiplier
        {
            get { return this.gameTimeMultiplier.Value; }
            set { this.gameTimeMultiplier.Value = value; }
        }

        /// <summary>
        /// Exposure multiplier for the application in the editor.
        /// </summary>
        public float EditorExposureMultiplier
        {
            get { return this.exposureMultiplier.Value; }
            set { this.exposureMultiplier.Value = value; }
        }

        /// <summary>
        /// Override the time of day in the game engine with the TimeOfDay property below.
        /// </summary>
        public bool EditorOverrideTimeOfDay
        {
            get { return this.timeOfDayOverride.Value; }
            set { this.timeOfDayOverride.Value = value; }
        }

        /// <summary>
        /// The time of day the editor will use when EditorOverrideTimeOfDay is true.
        /// </summary>
        public float EditorTimeOfDay
        {
            get { return this.timeOfDay.Value; }
            set { this.timeOfDay.Value = value; }
        }

        /// <summary>
        /// The PlayMode (G2) currently active in the app.
        /// </summary>
        public RENNOTIX.ToolsBase.Model.EngineInterface.PlayMode PlayMode
        {
            // A change made here reaches playMode_ValueChanged through the remote property's
            // ValueChanged event, which recomputes everything that depends on PlayMode.
            get { return playMode.Value; }
            set { playMode.Value = value; }
        }

        /// <summary>
        /// Enables/Disables Lin rendering the game in the animation tool
        /// </summary>
        public bool IsRunningInAnimationTool
        {
            get { return this.isRunningInAnimationTool.Value; }
            set { this.isRunningInAnimationTool.Value = value; }
        }

        public TransformationMode TransformationMode
        {
            get { return this.transformationMode.Value; }
            set { this.transformationMode.Value = value; }
        }
        public bool CrossingSelectionEnabled
        {
            get { return this.isSelectionModeCrossing.Value; }
            set { this.isSelectionModeCrossing.Value = value; }
        }
        /// <summary>
        /// The setters of the three axis flags are private. The flags change only through
        /// SetAxisConstraints and CyclePlaneAxisConstraints.
        /// </summary>
        public bool XAxisEnabled
        {
            get { return this.xAxisEnabled.Value; }
            private set { this.xAxisEnabled.Value = value; }
        }
        public bool YAxisEnabled
        {
            get { return this.yAxisEnabled.Value; }
            private set { this.yAxisEnabled.Value = value; }
        }
        public bool ZAxisEnabled
        {
            get { return this.zAxisEnabled.Value; }
            private set { this.zAxisEnabled.Value = value; }
        }
        public bool FullscreenEnabled
        {
            get { return this.fullscreenEnabled.Value; }
            set { this.fullscreenEnabled.Value = value; }
        }
        public int FullscreenMonitor
        {
            get { return this.fullscreenMonitor.Value; }
            set { this.fullscreenMonitor.Value = value; }
        }

        /// <summary>
        /// When this is set to true, RButtonUp events will cancel any currently-active state and
        /// immediately display the context menu.
        /// </summary>
        public bool DismissContextMenuAfterRButtonUp
        {
            get { return this.dismissContextMenuAfterRButtonUp.Value; }
            set { this.dismissContextMenuAfterRButtonUp.Value = value; }
        }

        private CameraControlType G2CameraControl
        {
            // This private enum view over the boolean remote property is written only by the
            // user-option handler. true reads as CameraControlType.G2 and false as Legacy.
            get { return CameraControlTypeFromBoolean(this.g2CameraControl.Value); }
            set { this.g2CameraControl.Value = CameraControlTypeToBoolean(value); }
        }

        private G2CameraMode G2CameraMode
        {
            // true reads as G2CameraMode.Fly and false as Chopper.
            get { return G2CameraModeFromBoolean(this.g2CameraFlyMode.Value); }
            set { this.g2CameraFlyMode.Value = G2CameraModeToBoolean(value); }
        }

        public float G2CameraSpeed
        {
            get { return this.g2CameraSpeed.Value; }
            // The value is clamped into the range 0.1 to 10 before storing. For example, 25
            // becomes 10, 0 becomes 0.1, and 4.5 passes through unchanged.
            set { this.g2CameraSpeed.Value = Math.Max(0.1f, Math.Min(10f, value)); }
        }

        public float ZoomToPivotDistance
        {
            get { return this.zoomToPivotDistance.Value; }
            // The EngineUserOptions.ZoomToPivotDistance handler also writes through this setter,
            // so a later change to that user option overwrites a value set here.
            set { this.zoomToPivotDistance.Value = value; }
        }

        public bool OnlineIsConnected
        {
            // This class only reads the value and never assigns it.
            get { return onlineIsConnected.Value; }
        }

        public RENNOTIX.Editor.Services.IRemoteProperty<string> PendingContractId
        {
            // Returns the remote property object itself rather than its value, so callers work
            // with it through IRemoteProperty. PendingContractSource below does the same.
            get { return pendingContractId; }
        }

        public RENNOTIX.Editor.Services.IRemoteProperty<int> PendingContractSource
        {
            get { return pendingContractSource; }
        }

        public bool PhysicsManipulateModeEnabled
        {
            get { return this.physicsManipulateModeEnabled.Value; }
            set { this.physicsManipulateModeEnabled.Value = value; }
        }

        public bool MaterialPickingModeEnabled
        {
            get { return this.materialPickingModeEnabled.Value; }
            set { this.materialPickingModeEnabled.Value = value; }
        }
        public event EventHandler MaterialPickingModeEnabledChanged;

        public bool GBufferPickingModeEnabled
        {
            get { return this.gbufferPickingModeEnabled.Value; }
            set { this.gbufferPickingModeEnabled.Value = value; }
        }
        public event EventHandler GBufferPickingModeEnabledChanged;

        //  This deprecated property will be removed shortly
        public bool Focused
        {
            get { return this.focused.Value; }
        }

        public void EnableSequenceTrack(EntityID sequenceTrack, bool enabled)
        {
            // Tracks are kept by runtime ID, so the EntityID is converted first.
            // IsSequenceTrackEnabled uses the same conversion.
            ulong runtimeId = sequenceTrack.ToRuntimeID();

            // A new list is built and assigned rather than editing the current one, so the remote
            // property receives a distinct list object. Example: with {5} disabled, disabling
            // track 7 gives {5, 7}, and disabling 7 again changes nothing because of the Contains
            // check. Enabling 5 then gives {7}, and enabling a track that is not in the list
            // leaves it unchanged.
            var currentDisabledTracks = new List<ulong>(this.disabledSequenceTracks.Value);
            if (!enabled)
            {
                if (!currentDisabledTracks.Contains(runtimeId))
                {
                    currentDisabledTracks.Add(runtimeId);
                }
            }
            else
            {
                currentDisabledTracks.Remove(runtimeId);
            }
            this.disabledSequenceTracks.Value = currentDisabledTracks;
        }

        public bool IsSequenceTrackEnabled(EntityID sequenceTrack)
        {
            // A track counts as enabled unless its runtime ID is in the disabled list, so an empty
            // list means every track is enabled.
            return !this.disabledSequenceTracks.Value.Contains(sequenceTrack.ToRuntimeID());
        }

        /// <summary>
        /// This is the local copy of the postfilter reference; the engine receives it as ER64
        /// through activePostfilterAsER64. The getter returns this field, not a value read back
        /// from the engine.
        /// </summary>
        private EntityReference activePostfilter;
        public EntityReference ActivePostfilter
        {
            get { return this.activePostfilter; }
            // The setter is private: callers set ActivePostfilterWhileStopped or
            // ActivePostfilterWhileNotStopped, and UpdatePlayModeDependentProperties picks which
            // one to assign here.
            private set { this.activePostfilter = value; this.activePostfilterAsER64.Value = value.ToER64(); }
        }

        /// <summary>
        /// These are the per-mode choices. Each setter immediately triggers
        /// UpdatePlayModeDependentProperties, which copies the one matching PlayMode into
        /// ActivePostfilter.
        /// </summary>
        private EntityReference activePostfilterWhileStopped = new EntityReference();
        public EntityReference ActivePostfilterWhileStopped
        {
            get { return this.activePostfilterWhileStopped; }
            set { this.activePostfilterWhileStopped = value; UpdatePlayModeDependentProperties(); }
        }

        private EntityReference activePostfilterWhileNotStopped = new EntityReference();
        public EntityReference ActivePostfilterWhileNotStopped
        {
            get { return this.activePostfilterWhileNotStopped; }
            set { this.activePostfilterWhileNotStopped = value; UpdatePlayModeDependentProperties(); }
        }

        /// <summary>
        /// Read-only. Its value comes from OverridePostfilterWhileStopped or
        /// OverridePostfilterWhileNotStopped, both of which default to true.
        /// </summary>
        public bool OverridePostfilter
        {
            get { return this.overridePostfilter.Value; }
        }
        private bool overridePostfilterWhileStopped = true;
        public bool OverridePostfilterWhileStopped
        {
            get { return this.overridePostfilterWhileStopped; }
            set { this.overridePostfilterWhileStopped = value; UpdatePlayModeDependentProperties(); }
        }
        private bool overridePostfilterWhileNotStopped = true;
        public bool OverridePostfilterWhileNotStopped
        {
            get { return this.overridePostfilterWhileNotStopped; }
            set { this.overridePostfilterWhileNotStopped = value; UpdatePlayModeDependentProperties(); }
        }

        private EntityReference activeEditorFocus;
        public EntityReference ActiveEditorFocus
        {
            get { return this.activeEditorFocus; }
            // Unlike ActivePostfilter, this setter is public and not tied to PlayMode. It updates
            // the local field and the ER64 remote property together.
            set { this.activeEditorFocus = value; this.activeEditorFocusAsER64.Value = value.ToER64(); }
        }

        /// <summary>
        /// This is the broadcast pattern several methods share: the active engine is called first,
        /// then each passive engine in the order it was added. Every engine is handed the same list
        /// instance.
        /// </summary>
        public void PrefetchEntityTypes(List<ResourceID> entityTypes)
        {
            this.activeEngine.PrefetchEntityTypes(entityTypes);
            foreach (var passiveEngine in passiveEngines)
            {
                passiveEngine.PrefetchEntityTypes(entityTypes);
            }
        }
        public void SceneSynchronized(ResourceID sceneResID)
        {
            this.activeEngine.SceneSynchronized(sceneResID);
            foreach (var passiveEngine in passiveEngines)
            {
                passiveEngine.SceneSynchronized(sceneResID);
            }
        }

        #endregion
        #region Events

        public event RelatedPropertyChangesHandler PropertyChangesBeginning
        {
            // These event accessors forward add and remove straight to the active engine.
            // Subscribers therefore hear only from the active engine, and their subscriptions are
            // stored on that controller. DragDrop and ResourceManagerFinishedLoading below work
            // the same way.
            add { this.activeEngine.PropertyChangesBeginning += value; }
            remove { this.activeEngine.PropertyChangesBeginning -= value; }
        }
        public event RelatedPropertyChangesHandler PropertyChangesEnded
        {
            add { this.activeEngine.PropertyChangesEnded += value; }
            remove { this.activeEngine.PropertyChangesEnded -= value; }
        }
        /// <summary>
        /// This event will be raised whenever the engine application transmits the SceneResetComplete event.
        /// Multiple engine applications may be involved, so this event might get raised multiple times!
        /// </summary>
        public event EngineInterface.SceneResetCompleteHandler SceneResetComplete;

        public event SceneSynchronizedCompleteHandler SceneSynchronizedComplete;

        /// <summary>
        /// This event will be raised whenever the engine application transmits the RequestSceneReset event.
        /// Multiple engine applications may be involved, so this event might get raised multiple times!
        /// </summary>
        public event RequestSceneResetHandler RequestSceneReset;

        public event ResourceManagerFinishedLoadingHandler ResourceManagerFinishedLoading
        {
            add { this.activeEngine.ResourceManagerFinishedLoading += value; }
            remove { this.activeEngine.ResourceManagerFinishedLoading -= value; }
        }

        public event DragEventHandler DragDrop
        {
            add { this.activeEngine.DragDrop += value; }
            remove { this.activeEngine.DragDrop -= value; }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public event ResourcePickHandler ResourcePicked;
        public event GBufferPickHandler GBufferPicked;
        #endregion

        #region Game Control Methods

        /// <summary>
        /// Connects an engine controller to the engine instance associated with the current engine host window and writes the events
        /// receiver pointer to the events receiver zone of the engine messaging data of the engine window.
        /// Specify an engine host window if you want to override the default engine host window of the active engine
        /// with a custom window.
        /// </summary>
        public void ConnectActiveEngineToControl(IEngineHost engineHost)
        {
            // Registration happens before ActiveEngineConnectedToControl is raised, so subscribers
            // see an active engine that is already bound to the host.
            activeEngine.RegisterFunctions(engineHost);
            RaiseActiveEngineConnectedToControl();
        }

        /// <summary>
        /// Disconnects the engine controller from the currently connected engine instance, and clears the events receiver pointer
        /// in the events receiver zone of the engine messaging data of the engine window.
        /// </summary>
        public void DisconnectActiveEngineFromControl()
        {
            // Unregistering comes first, so ActiveEngineDisconnectedFromControl subscribers see
            // the engine already detached.
            activeEngine.UnregisterFunctions();
            RaiseActiveEngineDisconnectedFromControl();
        }

        /// <summary>
        /// Sets the specified debug variable to the specified (or zero if not given) value.
        /// </summary>
        public void SetDebugVariable(string name, object newValue)
        {
            activeEngine.SetDebugVariable(name, newValue);
            foreach (var passiveEngine in passiveEngines)
            {
                passiveEngine.SetDebugVariable(name, newValue);
            }
        }

        /// <summary>
        /// Restarts the currently loaded level. All entities of that level are respawned.
        /// </summary>
        public void RestartLevel()
        {
            activeEngine.RestartLevel();
            foreach (var passiveEngine in passiveEngines)
            {
                passiveEngine.RestartLevel();
            }
        }

        /// <summary>
        /// Inject the given string into the in-game console
        /// </summary>
        public void ConsoleInput(string command)
        {
            activeEngine.ConsoleInput(command);
            foreach (var passiveEngine in passiveEngines)
            {
                passiveEngine.ConsoleInput(command);
            }
        }

        /// <summary>
        /// Resets the engine.
        /// </summary>
        public void Reset(bool freeResources)
        {
            // Every engine receives the same freeResources flag, the active engine first.
            activeEngine.Reset(freeResources);
            foreach (var passiveEngine in passiveEngines)
            {
                passiveEngine.Reset(freeResources);
            }
        }

        private bool documentChanging = false;
        /// <summary>
        /// OnDocumentChanging and OnDocumentChanged must alternate, as the asserts check, so nested
        /// document changes are not supported. While the flag is set, CheckedZoomToSelected skips
        /// auto-zoom.
        /// </summary>
        public void OnDocumentChanging()
        {
            G2Debug.Assert(!documentChanging);
            documentChanging = true;
        }

        public void OnDocumentChanged()
        {
            G2Debug.Assert(documentChanging);
            documentChanging = false;
        }

        /// <summary>
        /// Each method from here to the end of this region is forwarded to the active engine only.
        /// Passive engines receive no sound recording, audio preview, inventory, stash point,
        /// entrance or contract cache calls.
        /// </summary>
        public void StartSoundRecording(string path)
        {
            activeEngine.StartSoundRecording(path);
        }
        public void StopSoundRecording()
        {
            activeEngine.StopSoundRecording();
        }

        public void PreviewAudioEvent(ResourceID id)
        {
            activeEngine.PreviewAudioEvent(id);
        }
        public void StopPreviewAudioEvent()
        {
            activeEngine.StopPreviewAudioEvent();
        }

        public bool GetEventHistory(int start, int range, RENNOTIX.Tools.Connection.RemoteCallManager.RemoteCallCompleteHandler completeHandler)
        {
            // Returns the active engine's result directly. completeHandler is passed through for
            // the remote call to report back.
            return activeEngine.GetEventHistory(start, range, completeHandler);
        }

        public void SetInventory(string inventory)
        {
            activeEngine.SetInventory(inventory);
        }

        public void SetStashPointOverload(Guid stashpointId, string contentId)
        {
            activeEngine.SetStashPointOverload(stashpointId, contentId);
        }

        public void EnableEntranceExclusively(Guid entranceId)
        {
            activeEngine.EnableEntranceExclusively(entranceId);
        }

        public void EnableAllEntrances()
        {
            activeEngine.EnableAllEntrances();
        }

        public void InsertIntoContractCache(Guid contractId, string serializedContract)
        {
            activeEngine.InsertIntoContractCache(contractId, serializedContract);
        }

        public void RemoveFromContractCache(Guid contractId)
        {
            activeEngine.RemoveFromContractCache(contractId);
        }

        #endregion

        #region Selection / Camera Control Methods

        public void SetSelected(List<ulong> scopePath, IEnumerable<EntityReference> selected)
        {
            // The selection is pushed to every engine through Engines, active first. Each
            // controller's Selection is cast to IEngineSelectionControllerList to reach
            // SetSelected. Auto-zoom is checked once afterwards, not once per engine.
            foreach (EngineInterface.IEngineController engine in Engines)
            {
                ((EngineInterface.IEngineSelectionControllerList)engine.Selection).SetSelected(scopePath, selected);
            }
            CheckedZoomToSelected();
        }

        public void ZoomToSelected()
        {
            // Zooms to the selection held by the selection sub-list. With an empty selection,
            // MoveCameraToEntities resets the dropdown camera instead.
            MoveCameraToEntities(selection.Selected);
        }

        public void MoveCameraToEntities(ReadOnlyCollection<EntityReference> entities)
        {
            // An empty collection does not leave the camera where it is: the camera chosen in the
            // dropdown is moved to DEFAULT_CAMERA_INITIAL_TRANSFORM.
            if (entities.Count > 0)
            {
                this.camera.MoveCameraToEntities(entities);
            }
            else
            {
                this.camera.CameraSelectedInDropdownWorldTransform = EngineHelpers.DEFAULT_CAMERA_INITIAL_TRANSFORM;
            }
        }

        public ResourceID ManipulatorEntityType
        {
            get { return manipulatorEntityType.Value; }
            set { manipulatorEntityType.Value = value; }
        }

        /// <summary>
        /// This is a plain auto-property. Unlike ManipulatorEntityType, it is kept only locally and
        /// is not sent to any engine.
        /// </summary>
        public IEnumerable<ResourceID> AvailableManipulatorEntityTypes { get; set; }

        #endregion

        #region ManagedStrictDisposable Implementation

        protected override void DisposeManagedResources()
        {
            EngineUserOptions.Instance.G2CameraMode.ValueChanged -= EngineUserOptions_Instance_G2CameraMode_ValueChanged;
            EngineUserOptions.Instance.CameraControlType.ValueChanged -= EngineUserOptions_Instance_CameraControlType_ValueChanged;
            EngineUserOptions.Instance.ZoomToPivotDistance.ValueChanged -= EngineUserOptions_Instance_ZoomToPivotDistance_ValueChanged;

            // Dispose of all passive engine objects, but do not disconnect them (if they should be disconnected, 
            // they have to be disconnected explicitly) or exit them (passive engines should be exited
            // gracefully anyway, so they are able to cache results etc.)
            foreach (var passiveEngine in passiveEngines.ToList())
            {
                // The loop walks a copy of the list, so it does not depend on passiveEngines
                // staying unchanged while the engines are disposed.
                passiveEngine.Dispose();
            }

            // The list is cleared after the loop, so no disposed controller stays reachable
            // through PassiveEngines.
            passiveEngines.Clear();

            // Each field is passed by ref to DisposeAndNull, starting with the active engine and
            // then the sub-lists.
            DisposableUtil.DisposeAndNull(ref activeEngine);
            DisposableUtil.DisposeAndNull(ref camera);
            DisposableUtil.DisposeAndNull(ref this.connection);
            DisposableUtil.DisposeAndNull(ref this.scene);
            DisposableUtil.DisposeAndNull(ref this.selection);
            DisposableUtil.DisposeAndNull(ref this.snapping);
        }

        #endregion

        private void CheckedZoomToSelected()
        {
            // Auto-zoom needs all four conditions: the AutoZoomSelection user option on, no
            // document change in progress, and a non-empty selection. It is called only from
            // SetSelected, so a direct ZoomToSelected call bypasses these checks.
            if (EngineUserOptions.Instance.AutoZoomSelection &&
                !documentChanging &&
                this.selection.HasSelection &&
                this.selection.Selected.Count > 0)
            {
                ZoomToSelected();
            }
        }

        private void SendSingleMainScopePropertyValue(EngineSceneController targetEngine, EntityID entity, string propertyName, object value)
        {
            // The batch is built with an empty scope path list, which is why callers assert that
            // the entity has no exposed entity. Each batch carries one property value, and this
            // overload commits it to a single scene controller.
            var setEntityPropertyBatch = new EngineInterface.BatchCalls.SetEntityPropertyBatch(new List<ulong>());
            setEntityPropertyBatch.SetEntityProperty(entity, propertyName, value);

            targetEngine.CommitBatch(setEntityPropertyBatch);
        }

        private void SendSingleMainScopePropertyValue(EngineSceneControllerList targetEngines, EntityID entity, string propertyName, object value)
        {
            // This builds the same one-property batch but commits it through a scene controller
            // list. ChangeToStandardOrthogonalView uses this overload with the Scene property.
            var setEntityPropertyBatch = new EngineInterface.BatchCalls.SetEntityPropertyBatch(new List<ulong>());
            setEntityPropertyBatch.SetEntityProperty(entity, propertyName, value);

            targetEngines.CommitBatch(setEntityPropertyBatch);
        }

        private void OnActiveEngineEntityPropertyChanged(object sender, EntityPropertyChangedEventArgs args)
        {
            // Mirroring uses an empty scope path, so the assert expects only changes on entities
            // that have no exposed entity.
            G2Debug.Assert(args.Entity.exposedEntity.IsNullOrEmpty());

            foreach (var passiveEngine in passiveEngines)
            {
                // Each passive engine gets its own one-property batch. Nothing is sent when there
                // are no passive engines.
                SendSingleMainScopePropertyValue(passiveEngine.Scene, args.Entity.entityID, args.PropertyName, args.Value);
            }
        }

        public void RaisePropertyChanged(string propertyName)
        {
            // This is public so other code can raise PropertyChanged on behalf of this object.
            // Nothing is raised when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public void SetAxisConstraints(EngineControlCommands.AxisConstraints axisConstraints)
        {
            // Each axis flag is tested separately. Example: X | Z gives X on, Y off and Z on, and
            // a value with none of the three flags turns all axes off.
            XAxisEnabled = (axisConstraints & EngineControlCommands.AxisConstraints.X) != 0;
            YAxisEnabled = (axisConstraints & EngineControlCommands.AxisConstraints.Y) != 0;
            ZAxisEnabled = (axisConstraints & EngineControlCommands.AxisConstraints.Z) != 0;
        }

        public void CyclePlaneAxisConstraints()
        {
            // Cycles the constrained plane from XY to YZ to XZ and back to XY. XZ, and any
            // combination other than XY or YZ, falls through to the last branch and becomes XY;
            // for example, all three enabled becomes XY.
            if (XAxisEnabled && YAxisEnabled && !ZAxisEnabled)
            {
                XAxisEnabled = false;
                YAxisEnabled = true;
                ZAxisEnabled = true;
            }
            else if (!XAxisEnabled && YAxisEnabled && ZAxisEnabled)
            {
                XAxisEnabled = true;
                YAxisEnabled = false;
                ZAxisEnabled = true;
            }
            else
            {
                XAxisEnabled = true;
                YAxisEnabled = true;
                ZAxisEnabled = false;
            }
        }

        /// <summary>
        /// Switches the camera to orthographic and rewrites the transform of the camera selected in
        /// the dropdown, not the main camera.
        /// </summary>
        public void ChangeToStandardOrthogonalView(EngineControlCommands.StandardViews view)
        {
            // Disable perspective and get the current selected camera.
            Camera.CameraProjectionTypePerspective = false;

            // Below we don't actually update the main camera that lin is using, but the one
            // that's selected in the dropdown. This allows us to do things like FirstPerson views
            // that interact with geometry and moving orthogonal views is consistent.
            // This way the camera can eventually be kept anywhere and toggled between by the user.
            EntityReference activeCameraRef = this.camera.EditorCameraDropdown;

            // The transform is sent with an empty scope path, so the dropdown camera must have no
            // exposed entity.
            G2Debug.Assert(activeCameraRef.exposedEntity.IsNullOrEmpty());

            // Get the current transform.
            Matrix43 transform = activeEngine.Scene.GetObjectToWorldMatrix(activeCameraRef.entityID);

            // Construct a new transform using cartesian geometry and not keep the previously
            // transformed axis just to be consistent.
            switch (view)
            {
                // Each view keeps one translation component of the current transform and zeroes
                // the other two: Back and Front keep y, Left and Right keep x, and Top and Bottom
                // keep z. The three axis vectors are then replaced with fixed unit vectors.
                case RENNOTIX.ToolsBase.Model.Engine.EngineControlCommands.StandardViews.Back:
                    transform.Trans.x = 0; transform.Trans.z = 0;
                    transform.XAxis = new Vector3(-1, 0, 0);
                    transform.YAxis = new Vector3(0, 0, 1);
                    transform.ZAxis = new Vector3(0, 1, 0);
                    // Setting the property is enough to get the camera to update on screen given
                    // the global FirstPersonCamera won't be updated.
                    SendSingleMainScopePropertyValue(this.Scene, activeCameraRef.entityID, "m_mTransform", transform);
                    break;
                // Front's X and Z axes are the negatives of Back's, and its Y axis is the same.
                case RENNOTIX.ToolsBase.Model.Engine.EngineControlCommands.StandardViews.Front:
                    transform.Trans.x = 0; transform.Trans.z = 0;
                    transform.XAxis = new Vector3(1, 0, 0);
                    transform.YAxis = new Vector3(0, 0, 1);
                    transform.ZAxis = new Vector3(0, -1, 0);
                    SendSingleMainScopePropertyValue(this.Scene, activeCameraRef.entityID, "m_mTransform", transform);
                    break;
                // Left's X and Z axes are the negatives of Right's, and both use (0, 0, 1) as the
                // Y axis.
                case RENNOTIX.ToolsBase.Model.Engine.EngineControlCommands.StandardViews.Left:
                    transform.Trans.y = 0; transform.Trans.z = 0;
                    transform.XAxis = new Vector3(0, -1, 0);
                    transform.YAxis = new Vector3(0, 0, 1);
                    transform.ZAxis = new Vector3(-1, 0, 0);
                    SendSingleMainScopePropertyValue(this.Scene, activeCameraRef.entityID, "m_mTransform", transform);
                    break;
                case RENNOTIX.ToolsBase.Model.Engine.EngineControlCommands.StandardViews.Right:
                    transform.Trans.y = 0; transform.Trans.z = 0;
                    transform.XAxis = new Vector3(0, 1, 0);
                    transform.YAxis = new Vector3(0, 0, 1);
                    transform.ZAxis = new Vector3(1, 0, 0);
                    SendSingleMainScopePropertyValue(this.Scene, activeCameraRef.entityID, "m_mTransform", transform);
                    break;
                // Top uses the identity axes. Bottom keeps the X axis and negates Y and Z.
                case RENNOTIX.ToolsBase.Model.Engine.EngineControlCommands.StandardViews.Top:
                    transform.Trans.x = 0; transform.Trans.y = 0;
                    transform.XAxis = new Vector3(1, 0, 0);
                    transform.YAxis = new Vector3(0, 1, 0);
                    transform.ZAxis = new Vector3(0, 0, 1);
                    SendSingleMainScopePropertyValue(this.Scene, activeCameraRef.entityID, "m_mTransform", transform);
                    break;
                case RENNOTIX.ToolsBase.Model.Engine.EngineControlCommands.StandardViews.Bottom:
                    transform.Trans.x = 0; transform.Trans.y = 0;
                    transform.XAxis = new Vector3(1, 0, 0);
                    transform.YAxis = new Vector3(0, -1, 0);
                    transform.ZAxis = new Vector3(0, 0, -1);
                    SendSingleMainScopePropertyValue(this.Scene, activeCameraRef.entityID, "m_mTransform", transform);
                    break;
                default:
                    // An unknown view hits the assert and sends no transform, although perspective
                    // has already been turned off above.
                    G2Debug.Assert(false);
                    break;
            }
        }

        #endregion
        #region Internal Methods

        internal void AddPassiveEngine(EngineController engine)
        {
            // Target errors stored for this engine are cleared before it is wired up.
            Connection.ClearTargetErrors(engine);

            // The handlers are attached before the engine enters the list, and RemovePassiveEngine
            // detaches the same eight. Passive engines do not get the active engine's entity
            // property, resource pick or GBuffer pick handlers.
            engine.Connection.EngineConnectionChanged += OnPassiveEngineConnectionChanged;
            engine.Connection.TargetErrorsChanged += OnTargetErrorsChanged;
            engine.Connection.TargetActivity += OnTargetActivity;
            engine.Connection.DetailedConnectionStatusChanged += OnDetailedConnectionStatusChanged;
            engine.Connection.QueryForceClaimTarget += OnQueryForceClaimTarget;
            engine.SceneResetComplete += OnSceneResetComplete;
            engine.SceneSynchronizedComplete += OnSceneSynchronizedComplete;
            engine.RequestSceneReset += OnRequestSceneReset;
            
            passiveEngines.Add(engine);
            // The event is raised after the add, so OnPassiveEngineAdded handlers already find the
            // engine in Engines and PassiveEngines.
            RaisePassiveEngineAdded(engine);
        }

        internal void RemovePassiveEngine(EngineController engine)
        {
            // The engine is unregistered and taken out of the list first, so broadcasts stop
            // reaching it. Its handlers are then detached and OnPassiveEngineRemoved is raised
            // while the engine is still undisposed. It is disposed last, so callers must not use
            // the controller afterwards.
            engine.UnregisterFunctions();
            passiveEngines.Remove(engine);

            engine.Connection.EngineConnectionChanged -= OnPassiveEngineConnectionChanged;
            engine.Connection.TargetErrorsChanged -= OnTargetErrorsChanged;
            engine.Connection.TargetActivity -= OnTargetActivity;
            engine.Connection.DetailedConnectionStatusChanged -= OnDetailedConnectionStatusChanged;
            engine.Connection.QueryForceClaimTarget -= OnQueryForceClaimTarget;
            engine.SceneResetComplete -= OnSceneResetComplete;
            engine.SceneSynchronizedComplete -= OnSceneSynchronizedComplete;
            engine.RequestSceneReset -= OnRequestSceneReset;
            RaisePassiveEngineRemoved(engine);

            engine.Dispose();
        }

        /// <summary>
        /// Disconnect game input for the passive engine and then disconnect it.
        /// These steps need to be done before AddPassiveEngine is called for the
        /// engine.  This allows us to call AddPassiveEngine while the process
        /// is still running.
        /// </summary>
        /// <param name="engine">The engine to disconnect.</param>
        internal void DisconnectPassiveEngine(EngineInterface.IEngineController engine)
        {
            //  Disable all game input during the disconnect process.  Don't check the input
            //  settings - this method should take place of the calls to SelectPrescribedActiveEngine(...)
            //  as well.
            this.gameMouseInputEnabled.TransmitNewValue(engine, false);
            this.gameKeyboardInputEnabled.TransmitNewValue(engine, false);
            // Unlike the setters elsewhere, these calls go through TransmitNewValue and name this
            // one engine as the target.
            this.playMode.TransmitNewValue(engine, EngineInterface.PlayMode.Stopped);

            //  Force the disconnect to allow the engine to be added as a passive engine (so we
            //  don't have to not return here and wait for passive engines to actually finish existing.
            ((EngineConnectionController)engine.Connection).Disconnect();
        }

        internal void RaiseTransmitRemoteProperty(EngineInterface.IEngineController engine)
        {
            // This internal method only forwards the engine to OnTransmitRemoteProperty
            // subscribers, and does nothing when there are none.
            if (OnTransmitRemoteProperty != null)
            {
                OnTransmitRemoteProperty(engine);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Raises the EngineConnectionChanged event when a passive engine raises this event.
        /// This method is registered with the EngineConnectionChanged event of a passive engine.
        /// </summary>
        private void OnPassiveEngineConnectionChanged(EngineController engine, EngineConnectionStatus connectionStatus)
        {
            // Subscribers hear about the change first. On NotConnected the engine is then removed
            // and disposed, so handlers of the relayed event still find it in the list.
            connection.RaisePassiveEngineConnectionChanged(engine, connectionStatus);
            if (connectionStatus == EngineConnectionStatus.NotConnected)
            {
                RemovePassiveEngine(engine);
            }
        }

        private void OnTargetErrorsChanged(EngineInterface.IEngineController source)
        {
            // This handler is shared by the active engine, which subscribes in the constructor,
            // and by each passive engine. The source argument tells the connection list whose
            // errors changed.
            connection.UpdateTargetErrors(source);
        }

        private void OnTargetActivity(EngineInterface.IEngineController source)
        {
            connection.RaiseTargetActivity(source);
        }

        private void OnDetailedConnectionStatusChanged(EngineInterface.IEngineController source)
        {
            connection.RaiseDetailedConnectionStatusChanged(source);
        }

        private void OnQueryForceClaimTarget(EngineInterface.QueryForceClaimTargetEventArgs args)
        {
            connection.RaiseQueryForceClaimTarget(args);
        }

        private void OnSceneSynchronizedComplete(EngineInterface.IEngineController engine)
        {
            // This and the next two relays fire for any engine that raises the underlying event
            // and pass that engine along. Subscribers can tell engines apart and may be called
            // once per engine.
            if (this.SceneSynchronizedComplete != null)
            {
                this.SceneSynchronizedComplete(engine);
            }
        }

        private void OnSceneResetComplete(EngineInterface.IEngineController engine)
        {
            if (this.SceneResetComplete != null)
            {
                this.SceneResetComplete(engine);
            }
        }

        private void OnRequestSceneReset(EngineInterface.IEngineController engine)
        {
            if (this.RequestSceneReset != null)
            {
                this.RequestSceneReset(engine);
            }
        }

        private void OnResourcePicked(ResourceID resID)
        {
            // Picks come only from the active engine, since only it has this handler and the
            // GBuffer one attached.
            if (ResourcePicked != null)
            {
                ResourcePicked(resID);
            }
        }

        private void OnGBufferPicked(RENNOTIX.Editor.Services.GBufferSample sample)
        {
            if (GBufferPicked != null)
            {
                GBufferPicked(sample);
            }
        }

        #endregion
        #region Raise Events

        /// <summary>
        /// The two control events are raised by ConnectActiveEngineToControl and
        /// DisconnectActiveEngineFromControl. OnPassiveEngineAdded and OnPassiveEngineRemoved are
        /// raised by AddPassiveEngine and RemovePassiveEngine.
        /// </summary>
        public event RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc ActiveEngineConnectedToControl;
        public event RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc ActiveEngineDisconnectedFromControl;
        public event RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc<EngineInterface.IEngineController> OnTransmitRemoteProperty; // only called after the engine lost focus
        public event RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc<EngineInterface.IEngineController> OnPassiveEngineAdded;
        public event RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc<EngineInterface.IEngineController> OnPassiveEngineRemoved;

        private void RaiseActiveEngineConnectedToControl()
        {
            if (ActiveEngineConnectedToControl != null)
            {
                ActiveEngineConnectedToControl();
            }
        }

        private void RaiseActiveEngineDisconnectedFromControl()
        {
            if (ActiveEngineDisconnectedFromControl != null)
            {
                ActiveEngineDisconnectedFromControl();
            }
        }

        private void RaisePassiveEngineAdded(EngineInterface.IEngineController engine)
        {
            if (OnPassiveEngineAdded != null)
            {
                OnPassiveEngineAdded(engine);
            }
        }

        private void RaisePassiveEngineRemoved(EngineInterface.IEngineController engine)
        {
            if (OnPassiveEngineRemoved != null)
            {
                OnPassiveEngineRemoved(engine);
            }
        }

        private void playMode_ValueChanged(object sender, EventArgs e)
        {
            UpdatePlayModeDependentProperties();
        }

        private void materialPickingModeEnabled_ValueChanged(object sender, EventArgs e)
        {
            if (MaterialPickingModeEnabledChanged != null)
            {
                MaterialPickingModeEnabledChanged(this, EventArgs.Empty);
            }
        }

        private void gbufferPickingModeEnabled_ValueChanged(object sender, EventArgs e)
        {
            if (GBufferPickingModeEnabledChanged != null)
            {
                GBufferPickingModeEnabledChanged(this, EventArgs.Empty);
            }
        }

        private void EngineUserOptions_Instance_G2CameraMode_ValueChanged(G2CameraMode newValue, G2CameraMode oldValue)
        {
            // User option changes go through the private enum properties, which convert them to
            // the booleans the remote properties hold.
            this.G2CameraMode = newValue;
        }

        private void EngineUserOptions_Instance_CameraControlType_ValueChanged(CameraControlType newValue, CameraControlType oldValue)
        {
            this.G2CameraControl = newValue;
        }

        private void EngineUserOptions_Instance_ZoomToPivotDistance_ValueChanged(float newValue, float oldValue)
        {
            this.ZoomToPivotDistance = newValue;
        }

        /// <summary>
        /// FromBoolean and ToBoolean are inverses for G2 and Legacy. Any other CameraControlType
        /// maps to false and reads back as Legacy.
        /// </summary>
        private static CameraControlType CameraControlTypeFromBoolean(bool value)
        {
            return value ? CameraControlType.G2 : CameraControlType.Legacy;
        }

        private static bool CameraControlTypeToBoolean(CameraControlType value)
        {
            return value == CameraControlType.G2;
        }

        private static G2CameraMode G2CameraModeFromBoolean(bool value)
        {
            return value ? RENNOTIX.ToolsBase.Model.Engine.G2CameraMode.Fly : RENNOTIX.ToolsBase.Model.Engine.G2CameraMode.Chopper;
        }

        /// <summary>
        /// Likewise, any G2CameraMode other than Fly maps to false and reads back as Chopper.
        /// </summary>
        private static bool G2CameraModeToBoolean(G2CameraMode value)
        {
            return value == RENNOTIX.ToolsBase.Model.Engine.G2CameraMode.Fly;
        }
        #endregion

        #region Member Variables

        /// <summary>
        /// The order is the order of AddPassiveEngine calls, which fixes the order of every
        /// broadcast. The field is readonly, so the list instance is never replaced; it is only
        /// cleared during disposal.
        /// </summary>
        private readonly List<EngineController> passiveEngines = new List<EngineController>();

        // Device-Independent properties.
        private EngineRemoteProperty<ResourceID> sceneResourceID;
        private EngineRemoteProperty<bool> gameOutputEnabled;
        /// <summary>
        /// Per-mode defaults: output off while stopped and on otherwise, rooms on in both modes.
        /// They reach the engine only when UpdatePlayModeDependentProperties runs.
        /// </summary>
        private bool gameOutputEnabledWhileStopped = false;
        private bool gameOutputEnabledWhileNotStopped = true;
        private EngineRemoteProperty<bool> roomsEnabled;
        private bool roomsEnabledWhileStopped = true;
        private bool roomsEnabledWhileNotStopped = true;
        private EngineRemoteProperty<int> debug9Enabled;
        private EngineRemoteProperty<int> microprofileToggle;
        private EngineRemoteProperty<int> microprofileForce;
        private EngineRemoteProperty<bool> clothBindPoseEnabled;
        private EngineRemoteProperty<bool> gameMouseInputEnabled;
        /// <summary>
        /// Game input also defaults to off in play mode, and while stopped it is forced off
        /// regardless.
        /// </summary>
        private bool gameMouseInputEnabledInPlayMode = false;
        private EngineRemoteProperty<bool> gameKeyboardInputEnabled;
        private bool gameKeyboardInputEnabledInPlayMode = false;
        private EngineRemoteProperty<EngineInterface.PlayMode> playMode;
        private EngineRemoteProperty<bool> isRunningInAnimationTool;
        private EngineRemoteProperty<bool> overridePostfilter;
        /// <summary>
        /// These fields are not readonly because DisposeManagedResources passes them by ref, which
        /// C# does not allow for readonly fields outside a constructor.
        /// </summary>
        private ActiveEngineController activeEngine;
        private EngineCameraControllerList camera;
        private EngineConnectionControllerList connection;
        private EngineSceneControllerList scene;
        private EngineSelectionControllerList selection;
        private EngineSnappingControllerList snapping;
        private EngineRemoteProperty<RENNOTIX.Tools.Exchange.ER64> activePostfilterAsER64;
        private EngineRemoteProperty<RENNOTIX.Tools.Exchange.ER64> activeEditorFocusAsER64;
        private EngineRemoteProperty<float> gameTimeMultiplier;
        private EngineRemoteProperty<float> exposureMultiplier;
        private EngineRemoteProperty<bool> timeOfDayOverride;
        private EngineRemoteProperty<float> timeOfDay;
        private EngineRemoteProperty<bool> focused;

        // Device dependent properties.
        private EngineRemoteProperty<ResourceID> manipulatorEntityType;

        private EngineRemoteProperty<bool> isSelectionModeCrossing;
        private EngineRemoteProperty<TransformationMode> transformationMode;
        private EngineRemoteProperty<bool> xAxisEnabled;
        private EngineRemoteProperty<bool> yAxisEnabled;
        private EngineRemoteProperty<bool> zAxisEnabled;
        private EngineRemoteProperty<bool> physicsManipulateModeEnabled;
        private EngineRemoteProperty<bool> materialPickingModeEnabled;
        private EngineRemoteProperty<bool> gbufferPickingModeEnabled;
        private EngineRemoteProperty<bool> fullscreenEnabled;
        private EngineRemoteProperty<int> fullscreenMonitor;
        private EngineRemoteProperty<bool> dismissContextMenuAfterRButtonUp;
        private EngineRemoteProperty<bool> g2CameraControl;
        private EngineRemoteProperty<bool> g2CameraFlyMode;
        private EngineRemoteProperty<float> g2CameraSpeed;
        private EngineRemoteProperty<float> zoomToPivotDistance;
        private EngineRemoteProperty<bool> onlineIsConnected;
        private EngineRemoteProperty<string> pendingContractId;
        private EngineRemoteProperty<int> pendingContractSource;
        /// <summary>
        /// Holds the runtime IDs of disabled sequence tracks. EnableSequenceTrack replaces the
        /// whole list on every change.
        /// </summary>
        private EngineRemoteProperty<List<ulong>> disabledSequenceTracks;

        #endregion
    }
}
