/*
 * Declares the contract between the editor and its engine controllers. It covers play state, time
 * of day and exposure, sequence previewing, sound recording and audio previews, and gameplay
 * overrides such as inventory, stash points, entrances and a contract cache. It also covers
 * viewport sizing. ActiveEngine, Master and Engines expose the controllers, and connection state
 * is reported separately for the active engine and for passive engines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.Services
{
    /// <summary>
    /// Values start at 1, so default(EditorPlayMode) is 0 and matches none of the named states;
    /// SequencePreviewState by contrast starts at 0.
    /// </summary>
    public enum EditorPlayMode
    {
        Stopped = 1,
        Playing = 2,
        Paused = 3,
    }

    /// <summary>
    /// G2Type and G2Name tie the enum and each member to the listed names, which differ from the C#
    /// identifiers, so renaming a member does not change its mapped name.
    /// </summary>
    [G2Type("ESequencePreviewState")]
    public enum SequencePreviewState
    {
        [G2Name("PREVIEW_STOPPED")]
        Stopped = 0,
        [G2Name("PREVIEW_PLAYING")]
        Playing = 1,
        [G2Name("PREVIEW_PAUSED")]
        Paused = 2,
    }

    /// <summary>
    /// The result is typed as object, so a receiver casts it, and hasFailed tells whether the
    /// result can be used.
    /// </summary>
    public delegate void OperationCompleteHandler                   (object result, bool hasFailed);

    /// <summary>
    /// 
    /// Please note that all events on this interface currently passes 
    /// GLL callback threads. 
    /// 
    /// You will have to marshal them to the UI thread yourself.
    /// 
    /// </summary>
    public delegate void PlayModeChangedHandler                     (EditorPlayMode currentPlayMode, EditorPlayMode oldPlayMode);
    /// <summary>
    /// Each of these change handlers receives the new value first and the previous value second.
    /// </summary>
    public delegate void OverrideTimeOfDayChangedHandler            (bool newOverrideStatus, bool oldOverrideStatus);
    public delegate void TimeRateMultiplierChangedHandler           (float newTimeRateMultiplier, float oldTimeRateMultiplier);
    public delegate void ExposureMultiplierChangedHandler           (float newExposureMultiplier, float oldExposureMultiplier);
    public delegate void TimeOfDayChangedHandler                    (float newTimeOfDay, float oldTimeOfDay);
    /// <summary>
    /// Passing the controller lets one handler serve both the active and the passive connection
    /// events and tell which engine changed.
    /// </summary>
    public delegate void ConnectionStateChangedHandler              (IEngineController engine, bool isConnected);
    public delegate void SceneSynchronizedCompleteHandler           (IEngineController engine);
    public delegate void ResourceManagerFinishedLoadingHandler      ();

    public interface IEngineService : IPlugin
    {
        event               PlayModeChangedHandler PlayModeChanged;
        event               TimeRateMultiplierChangedHandler TimeRateMultiplierChanged;
        event               ExposureMultiplierChangedHandler ExposureMultiplierChanged;
        event               OverrideTimeOfDayChangedHandler OverrideTimeOfDayChanged;
        event               TimeOfDayChangedHandler TimeOfDayChanged;
        event               ConnectionStateChangedHandler ActiveEngineConnectionStateChanged;
        event               ConnectionStateChangedHandler PassiveEngineConnectionStateChanged;
        event               SceneSynchronizedCompleteHandler SceneSynchronizedComplete;
        event               ResourceManagerFinishedLoadingHandler ResourceManagerFinishedLoading;
        event               SceneResetCompleteHandler SceneResetComplete;
        
        IEngineController   ActiveEngine                                { get; }
        IEngineControllerList Master                                    { get; }
        IEnumerable<IEngineController> Engines                          { get; }

        bool                 IsPlaying                                  { get; }
        EditorPlayMode       PlayMode                                   { get; }
        bool                 IsConnected                                { get; }
        void                 SetDebugVariable                           (string name, object newValue);
        void                 ConsoleInput                               (string command);
        void                 SequenceEnablePreview                      (EntityID sequenceEntity, bool enable);
        void                 SequenceSetPreviewTime                     (EntityID sequenceEntity, GameTime newTime, bool dueToLoop);
        void                 SequenceSetPreviewPlayState                (EntityID sequenceEntity, SequencePreviewState state);
        void                 SequenceSetForce2DSounds                   (EntityID sequenceEntity, bool enable);
        void                 EnableSequenceTrack                        (EntityID trackEntity, bool enable);
        bool                 IsSequenceTrackEnabled                     (EntityID trackEntity);
        void                 StartSoundRecording                        (string path);
        void                 StopSoundRecording                         ();
        void                 PreviewAudioEvent                          (ResourceID id);
        void                 StopPreviewAudioEvent                      ();
        /// <summary>
        /// The history window is given as a start and a range. The data reaches the caller through
        /// completeHandler, not through the bool return.
        /// </summary>
        bool                 GetEventHistory                            (int start, int range, OperationCompleteHandler completeHandler);
        void                 SetInventory                               (string inventory);
        void                 SetStashPointOverload                      (Guid stashpointId, string contentId);
        void                 EnableEntranceExclusively                  (Guid entranceId);
        void                 EnableAllEntrances                         ();
		void				 InsertIntoContractCache					(Guid contractId, string serializedContract);
		void 				 RemoveFromContractCache					(Guid contractId);
        /// <summary>
        /// Takes a preset; the pixel sizes of the fixed presets come from
        /// ViewportSizeUtil.TryGetFixedSize.
        /// </summary>
        void                 SetViewportSize                            (ViewportSize newViewportSize);
        /// <summary>
        /// Sets an explicit pixel size instead of a preset; ClearViewportSizeOverride removes it
        /// again.
        /// </summary>
        void                 SetViewportSizeOverride                    (Size newSize);
        void                 ClearViewportSizeOverride                  ();
        bool                 GetSynchronizeEditorCamera                 ();
        /// <summary>
        /// Both are IRemoteProperty wrappers, so callers can read, set or force the value and
        /// observe ValueChanged or PropertyChanged.
        /// </summary>
        IRemoteProperty<string> PendingContractId                       { get; }
        IRemoteProperty<int> PendingContractSource                      { get; }
    }
}
