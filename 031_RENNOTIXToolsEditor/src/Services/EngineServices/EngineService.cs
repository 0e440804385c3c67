using System;
using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Views.Engine;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.Services.EngineServices
{
	/// <summary>
	/// Provides an IEngineService which proxies to a real game instance.
	/// </summary>
	public sealed class EngineService : RENNOTIX.Editor.Services.IEngineService, RENNOTIX.ToolsBase.Model.PluginServices.IPlugin
	{
		/// <summary>
		/// Construct an EngineService.
		/// </summary>
		public EngineService(EngineControllerList engineList)
		{
			// Debug-only check; in release a null list fails at the first subscription below.
			RENNOTIX.Tools.Base.G2Debug.Assert(engineList != null);

			this.engineList = engineList;

			// Each registration binds a property name on the engine list to a handler; the name
			// must match the raised property name exactly or the handler never fires.
			this.changeList.Add(engineList, "PlayMode", OnEnginePlayModeChanged);
			this.changeList.Add(engineList, "EditorGameTimeMultiplier", OnTimeRateMultiplierChanged);
			this.changeList.Add(engineList, "EditorExposureMultiplier", OnExposureMultiplierChanged);
			this.changeList.Add(engineList, "EditorOverrideTimeOfDay", OnOverrideTimeOfDayChanged);
			this.changeList.Add(engineList, "EditorTimeOfDay", OnTimeOfDayChanged);

			// Subscriptions are made once here and are never removed in this class, so the service
			// lives as long as the engine list raises events to it.
			engineList.Connection.ActiveEngineConnectionChanged += OnActiveEngineConnectionChanged;
			engineList.Connection.PassiveEngineConnectionChanged += OnPassiveEngineConnectionChanged;
			engineList.SceneResetComplete += OnSceneResetComplete;
			engineList.SceneSynchronizedComplete += OnSceneSynchronizedComplete;
			engineList.ResourceManagerFinishedLoading += OnResourceManagerFinishedLoading;
		}

		/// <summary>
		/// Event that occurs when the play mode changes.
		/// </summary>
		public event RENNOTIX.Editor.Services.PlayModeChangedHandler PlayModeChanged;

		/// <summary>
		/// Event that occurs when the connection state of the active engine changes.
		/// </summary>
		public event RENNOTIX.Editor.Services.ConnectionStateChangedHandler ActiveEngineConnectionStateChanged;

		/// <summary>
		/// Event that occurs when the connection state of a passive engine changes.
		/// </summary>
		public event RENNOTIX.Editor.Services.ConnectionStateChangedHandler PassiveEngineConnectionStateChanged;

		/// <summary>
		/// Event that occurs when a scene reset completes.
		/// </summary>
		public event SceneResetCompleteHandler SceneResetComplete;

		/// <summary>
		/// Event that occurs when a scene synchronized completes.
		/// </summary>
		public event RENNOTIX.Editor.Services.SceneSynchronizedCompleteHandler SceneSynchronizedComplete;

		/// <summary>
		/// Event that occurs when the game finishes loading the current project.
		/// </summary>
		public event RENNOTIX.Editor.Services.ResourceManagerFinishedLoadingHandler ResourceManagerFinishedLoading;

		/// <summary>
		/// Event that occurs when the game time multiplier changes.
		/// </summary>
		public event RENNOTIX.Editor.Services.TimeRateMultiplierChangedHandler TimeRateMultiplierChanged;

		/// <summary>
		/// Event that occurs when the exposure multiplier changes.
		/// </summary>
		public event RENNOTIX.Editor.Services.ExposureMultiplierChangedHandler ExposureMultiplierChanged;

		/// <summary>
		/// Event that occurs when the time override slider state changes.
		/// </summary>
		public event RENNOTIX.Editor.Services.OverrideTimeOfDayChangedHandler OverrideTimeOfDayChanged;

		/// <summary>
		/// Event that occurs when the time of day changes.
		/// </summary>
		public event RENNOTIX.Editor.Services.TimeOfDayChangedHandler TimeOfDayChanged;

		// --------------------------------------------------------------------

		/// <summary>
		/// Sets the size of the viewport which displays engine output.
		/// </summary>
		public void SetViewportSize(ViewportSize newViewportSize)
		{
			// The view is set later through SetEngineView; until then viewport calls are silently
			// ignored.
			if (this.engineView != null)
			{
				this.engineView.SetEnginePanelSize(newViewportSize);
			}
		}

		/// <summary>
		/// Sets an override for the size of the engine viewport
		/// </summary>
		/// <param name="newSize">the new size of the engine viewport</param>
		public void SetViewportSizeOverride(System.Drawing.Size newSize)
		{
			if (this.engineView != null)
			{
				this.engineView.SetEnginePanelSizeOverride(newSize);
			}
		}

		/// <summary>
		/// Clears the current engine viewport size override and returns back to the proper/original size
		/// </summary>
		public void ClearViewportSizeOverride()
		{
			if (this.engineView != null)
			{
				this.engineView.ClearEnginePanelSizeOverride();
			}
		}

		/// <summary>
		/// Gets the SynchronizeEditorCamera setting for the active viewport
		/// </summary>
		/// <returns>Whether the main viewport is bound to the editor camera</returns>
		public bool GetSynchronizeEditorCamera()
		{
			// Each link may be null before the view is attached or while no viewport is active;
			// any missing link gives false.
			if (this.engineView != null && this.engineView.ViewportController != null && 
				this.engineView.ViewportController.ActiveViewport != null)
			{
				return this.engineView.ViewportController.ActiveViewport.SynchronizeEditorCamera;
			}

			return false;
		}

		// --------------------------------------------------------------------

		/// <summary>
		/// Gets whether the engine is currently running.
		/// </summary>
		public bool IsPlaying
		{
			// Paused counts as playing: anything other than the editor mode is true.
			get { return this.engineList.PlayMode != RENNOTIX.ToolsBase.Model.EngineInterface.PlayMode.Stopped; }
		}

		/// <summary>
		/// Gets the current play mode.
		/// </summary>
		public RENNOTIX.Editor.Services.EditorPlayMode PlayMode
		{
			get { return ConvertPlayMode(this.engineList.PlayMode); }
		}

		/// <summary>
		/// Gets the active engine.
		/// </summary>
		public IEngineController ActiveEngine
		{
			get { return this.engineList.ActiveEngine; }
		}

		/// <summary>
		/// Gets the master engine controller list, containing all engines.
		/// </summary>
		public ToolsBase.Model.EngineInterface.IEngineControllerList Master
		{
			get { return this.engineList; }
		}

		/// <summary>
		/// Gets the list of all engines.
		/// </summary>
		public IEnumerable<IEngineController> Engines
		{
			// Yields one item at a time rather than returning the list itself, so callers cannot
			// cast back and change the underlying collection; enumeration reads the engine list
			// lazily each time.
			get { foreach (IEngineController c in this.engineList.Engines) yield return c; }
		}

		/// <summary>
		/// Gets whether at least one engine is connected.
		/// </summary>
		public bool IsConnected
		{
			get { 
				// Casts the active engine to the concrete controller type to reach its connection;
				// an active engine of another type throws InvalidCastException, and a null active
				// engine throws NullReferenceException.
				return this.engineList != null && ((ToolsBase.Model.Engine.EngineController)this.engineList.ActiveEngine).Connection.IsConnected; 
			}
		}

		/// <summary>
		/// Sets a debug variable.
		/// </summary>
		public void SetDebugVariable(string name, object newValue)
		{
			this.engineList.SetDebugVariable(name, newValue);
		}

		/// <summary>
		/// Sends a console command to the engine.
		/// </summary>
		public void ConsoleInput(string command)
		{
			this.engineList.ConsoleInput(command);
		}

		/// <summary>
		/// Enables or disables a sequence preview.
		/// </summary>
		public void SequenceEnablePreview(EntityID sequenceEntity, bool enable)
		{
			this.engineList.Scene.SequenceEnablePreview(sequenceEntity, enable);
		}

		/// <summary>
		/// Sets the current time of a sequence preview.
		/// </summary>
		public void SequenceSetPreviewTime(EntityID sequenceEntity, GameTime newTime, bool dueToLoop)
		{
			this.engineList.Scene.SequenceSetPreviewTime(sequenceEntity, newTime, dueToLoop);
		}

		/// <summary>
		/// Enables forced 2D audio on a sequence.
		/// </summary>
		public void SequenceSetForce2DSounds(EntityID sequenceEntity, bool enable)
		{
			this.engineList.Scene.SequenceSetForce2DSounds(sequenceEntity, enable);
		}

		/// <summary>
		/// Sets the current play state of a paused sequence preview.
		/// </summary>
		/// <param name="sequenceEntity">The sequence entity</param>
		/// <param name="state">The new preview state of the sequence</param>
		public void SequenceSetPreviewPlayState(EntityID sequenceEntity, SequencePreviewState state)
		{
			this.engineList.Scene.SequenceSetPreviewPlayState(sequenceEntity, state);
		}

		/// <summary>
		/// Enables a sequence track for rendering.
		/// </summary>
		public void EnableSequenceTrack(EntityID trackEntity, bool enable)
		{
			this.engineList.EnableSequenceTrack(trackEntity, enable);
		}

		/// <summary>
		/// Gets if a sequence track is enabled for rendering.
		/// </summary>
		public bool IsSequenceTrackEnabled(EntityID trackEntity)
		{
			return this.engineList.IsSequenceTrackEnabled(trackEntity);
		}

		/// <summary>
		/// Start the sound recording to designated path.
		/// </summary>
		public void StartSoundRecording(string path)
		{
			this.engineList.StartSoundRecording(path);
		}

		/// <summary>
		/// Stop the sound recording
		/// </summary>
		public void StopSoundRecording()
		{
			this.engineList.StopSoundRecording();
		}

		/// <summary>
		/// Preview the audio event.
		/// </summary>
		public void PreviewAudioEvent(RENNOTIX.Tools.G2Utility.ResourceID id)
		{
			this.engineList.PreviewAudioEvent(id);
		}

		/// <summary>
		/// Stop the audio event preview.
		/// </summary>
		public void StopPreviewAudioEvent()
		{
			this.engineList.StopPreviewAudioEvent();
		}

		/// <summary>
		/// Gets event history
		/// </summary>
		/// <param name="start">index from the start of the history</param>
		/// <param name="range">number of entries to retrieve</param>
		/// <param name="completeHandler">callback method that is called when data is received from the runtime</param>
		/// <returns>whether the request is sent to the runtime</returns>
		public bool GetEventHistory(int start, int range, RENNOTIX.Editor.Services.OperationCompleteHandler completeHandler)
		{
			// Wraps the service-level callback in the remote call delegate type; the callback is
			// invoked as-is, so a null completeHandler only fails when the reply arrives.
			RemoteCallManager.RemoteCallCompleteHandler completeHandlerDelegate =
				delegate(object value, bool failed)
				{
					completeHandler(value, failed);
				};

			// Returns whether the request was sent; when false the callback is not expected to
			// run.
			return this.engineList.GetEventHistory(start, range, completeHandlerDelegate);
		}

		/// <summary>
		/// Sets the default inventory
		/// </summary>
		/// <param name="inventory">default inventory</param>
		public void SetInventory(string inventory)
		{
			this.engineList.SetInventory(inventory);
		}

		/// <summary>
		/// Sets which content item will be used when client looks up stashpoint with the given Id
		/// </summary>
		/// <param name="stashpointId">Id of stashpoint to overload</param>
		/// <param name="contentId">Id of content to be loaded</param>
		public void SetStashPointOverload(Guid stashpointId, string contentId)
		{
			this.engineList.SetStashPointOverload(stashpointId, contentId);
		}

		/// <summary>
		/// Enables entrance with given id exclusively (disables others, other entrances do not remain disabled after session end).
		/// </summary>
		/// <param name="entranceId"></param>
		public void EnableEntranceExclusively(Guid entranceId)
		{
			this.engineList.EnableEntranceExclusively(entranceId);
		}

		/// <summary>
		/// Enables all entrances.
		/// </summary>
		public void EnableAllEntrances()
		{
			this.engineList.EnableAllEntrances();
		}

		/// <summary>
		/// Inserts or replaces the given contract that will be used during contract selection/creation instead of loading them through resource manager
		/// </summary>
		/// <param name="contractId">Id of the contract</param>
		/// <param name="serialiedContract">the serialized contract</param>
		public void InsertIntoContractCache(Guid contractId, string serialiedContract)
		{
			this.engineList.InsertIntoContractCache(contractId, serialiedContract);
		}

		public void RemoveFromContractCache(Guid contractId)
		{
			this.engineList.RemoveFromContractCache(contractId);
		}

		public RENNOTIX.Editor.Services.IRemoteProperty<string> PendingContractId
		{
			get { return this.engineList.PendingContractId; }
		}

		public RENNOTIX.Editor.Services.IRemoteProperty<int> PendingContractSource
		{
			get { return this.engineList.PendingContractSource; }
		}

		// --------------------------------------------------------------------

		/// <summary>
		/// Sets the engine view, to support operations which require it.
		/// </summary>
		internal void SetEngineView(EngineView engineView)
		{
			this.engineView = engineView;
		}

		// --------------------------------------------------------------------

		internal PluginServiceDescriptor GetPluginDescriptor()
		{
			// Registers this instance under the engine service interface so plugins resolve it by
			// that identifier.
			return new PluginServiceDescriptor(
				ServiceIdentifier.Of<RENNOTIX.Editor.Services.IEngineService>(),
				this)
			{
				Description = "Access to the active engine"
			};
		}

		private void OnActiveEngineConnectionChanged(EngineController engine,
												   EngineConnectionStatus connectionStatus)
		{
			if (this.ActiveEngineConnectionStateChanged != null)
			{
				// Only a Connected status maps to true; every other status is reported as
				// disconnected.
				this.ActiveEngineConnectionStateChanged(engine, connectionStatus == EngineConnectionStatus.Connected);
			}
		}

		private void OnPassiveEngineConnectionChanged(EngineController engine,
													   EngineConnectionStatus connectionStatus)
		{
			if (this.PassiveEngineConnectionStateChanged != null)
			{
				// Same mapping as for the active engine: Connected is true, all else false.
				this.PassiveEngineConnectionStateChanged(engine, connectionStatus == EngineConnectionStatus.Connected);
			}
		}

		/// <summary>
		/// Holds the property-name-to-handler bindings made in the constructor.
		/// </summary>
		private readonly PropertyChangeHandlerList changeList = new PropertyChangeHandlerList();
		private void OnTimeRateMultiplierChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.TimeRateMultiplierChanged != null)
			{
				// Arguments are new value first, old value second; handlers depend on this order.
				this.TimeRateMultiplierChanged(this.engineList.EditorGameTimeMultiplier, this.oldTimeRateMultiplier);
			}

			// Updated after raising so handlers receive the new value first and the value from the
			// prior notification second. With no subscribers the cached value still tracks the
			// engine list, so the first subscriber sees a correct old value.
			this.oldTimeRateMultiplier = this.engineList.EditorGameTimeMultiplier;
		}

		private void OnExposureMultiplierChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.ExposureMultiplierChanged != null)
			{
				this.ExposureMultiplierChanged(this.engineList.EditorExposureMultiplier, this.oldExposureMultiplier);
			}

			// Same ordering as the time rate handler: raise with (new, old), then cache. The
			// initial old value of 1.0 is what the first notification reports as previous.
			this.oldExposureMultiplier = this.engineList.EditorExposureMultiplier;
		}

		private void OnOverrideTimeOfDayChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.OverrideTimeOfDayChanged != null)
			{
				this.OverrideTimeOfDayChanged(this.engineList.EditorOverrideTimeOfDay, this.oldOverrideTimeOfDayStatus);
			}

			// Starts false, so the first change is reported against an override that was assumed
			// off.
			this.oldOverrideTimeOfDayStatus = this.engineList.EditorOverrideTimeOfDay;
		}

		private void OnTimeOfDayChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.TimeOfDayChanged != null)
			{
				this.TimeOfDayChanged(this.engineList.EditorTimeOfDay, this.oldTimeOfDay);
			}

			// Starts at 0, so the first notification reports 0 as the previous time of day
			// whatever the engine held before.
			this.oldTimeOfDay = this.engineList.EditorTimeOfDay;
		}

		private void OnEnginePlayModeChanged(object sender, PropertyChangedEventArgs e)
		{
			RENNOTIX.ToolsBase.Model.EngineInterface.PlayMode newPlayMode = this.engineList.PlayMode;
			RENNOTIX.Editor.Services.EditorPlayMode convertedNewPlayMode = RENNOTIX.Editor.Services.EditorPlayMode.Stopped;
		
			// Conversion happens only when a handler is attached. If play mode changes to Game
			// with no subscriber, oldPlayMode becomes Edit, and the next notified change reports
			// Edit as the previous mode.
			if (this.PlayModeChanged != null)
			{
				convertedNewPlayMode = ConvertPlayMode(newPlayMode);
				this.PlayModeChanged(convertedNewPlayMode, this.oldPlayMode);
			}

			// Recorded even when nobody listens, so a later subscriber gets a true old value; but
			// with no subscriber it stays Edit, since the conversion only runs inside the check
			// above.
			this.oldPlayMode = convertedNewPlayMode;
		}

		private void OnSceneResetComplete(IEngineController engine)
		{
			if (this.SceneResetComplete != null)
			{
				this.SceneResetComplete(engine);
			}
		}

		private void OnSceneSynchronizedComplete(IEngineController engine)
		{
			if (this.SceneSynchronizedComplete != null)
			{
				this.SceneSynchronizedComplete(engine);
			}
		}

		private void OnResourceManagerFinishedLoading()
		{
			if (this.ResourceManagerFinishedLoading != null)
			{
				this.ResourceManagerFinishedLoading();
			}
		}

		/// <summary>
		/// Maps engine play modes to editor play modes: Game to Play, Paused to Paused, Editor to
		/// Edit.
		/// </summary>
		private RENNOTIX.Editor.Services.EditorPlayMode ConvertPlayMode(RENNOTIX.ToolsBase.Model.EngineInterface.PlayMode playMode)
		{
			switch (playMode)
			{
				case RENNOTIX.ToolsBase.Model.EngineInterface.PlayMode.Playing:
					return RENNOTIX.Editor.Services.EditorPlayMode.Playing;

				case RENNOTIX.ToolsBase.Model.EngineInterface.PlayMode.Paused:
					return RENNOTIX.Editor.Services.EditorPlayMode.Paused;

				case RENNOTIX.ToolsBase.Model.EngineInterface.PlayMode.Stopped:
					return RENNOTIX.Editor.Services.EditorPlayMode.Stopped;
			}

			// An unrecognised value asserts in debug builds and falls back to Edit so callers
			// still get a valid mode.
			RENNOTIX.Tools.Base.G2Debug.Fail(string.Format("Unknown play mode '{0}'.", playMode));
			return RENNOTIX.Editor.Services.EditorPlayMode.Stopped;
		}

		// --------------------------------------------------------------------

		private EngineControllerList engineList;
		private RENNOTIX.Tools.Editor.Views.Engine.EngineView engineView;
		/// <summary>
		/// Matches the editor mode the engine is assumed to start in, so the first reported
		/// previous mode is Edit.
		/// </summary>
		private EditorPlayMode oldPlayMode = EditorPlayMode.Stopped;
		private float oldTimeRateMultiplier = 1.0f;
		private float oldExposureMultiplier = 1.0f;
		private bool oldOverrideTimeOfDayStatus;
		private float oldTimeOfDay;
	}

}
