/*
 * Connects the editor to a running engine for the AI debugger window. The constructor registers
 * remote functions that the engine calls. Their data becomes track items, log text and behavior
 * tree data in the window. Window events go back out as engine calls or as runtime parameter
 * changes. The window is created lazily through the dock window factory, and each registered
 * remote function returns early while it is still null, so engine events that arrive before the
 * window exists are dropped. Play mode and connection changes start, pause, resume or stop the
 * window's recording, and the cached scene lets engine references be mapped back to editor
 * entities so selection can flow both ways.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BehaviorTreePacker;
using RENNOTIX.Editor.Model.RuntimeParameters;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Resource;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.ToolsBase.View.AIDebugger;
using System.Globalization;

namespace RENNOTIX.Editor.AIServices
{
    [PluginService(Description = "AI Service", Version = "1.0.1.0")]
    [PluginDependency(typeof(IDOMService))]
    [PluginDependency(typeof(IEngineService))]
    [PluginDependency(typeof(IPanelService))]
    public class AIService : IPlugin
    {
        IServiceManager serviceManager;
        IDOMService domService;
        /// <summary>
        /// All outgoing engine traffic goes through engineService.ActiveEngine.Connection, so every
        /// forwarding handler below depends on an active engine being present when it runs.
        /// </summary>
        IEngineService engineService;

        /// <summary>
        /// Stays null until the dock window factory first calls GetVisualDebuggerWindow; every
        /// event handler checks it before touching the window.
        /// </summary>
        AIFlightRecorderWindow aiDebugger = null;

        /// <summary>
        /// Scene of the current document, replaced in OnDocumentChanged; used by the select
        /// handlers and by GetActorName and GetActorPath to find editor entities from mapped
        /// references.
        /// </summary>
        Scene scene = null;

        /// <summary>
        /// Matches a pipe, exactly sixteen hex digits and a pipe, capturing the digits as HEX64;
        /// the pipes belong to the match, so a replacement drops them too.
        /// </summary>
        private Regex resourceIdRegex = new Regex(@"\|(?<HEX64>[A-Fa-f0-9]{16})\|");

        [PluginStartup]
        public AIService(IServiceManager inManager)
        {
            serviceManager = inManager;

            engineService = serviceManager.GetServiceInstance<IEngineService>();
            // Play mode, time rate and connection events drive the recording state and time scale
            // of the window once it exists.
            engineService.PlayModeChanged += new PlayModeChangedHandler(OnPlayModeChanged);
            engineService.TimeRateMultiplierChanged += new TimeRateMultiplierChangedHandler(OnGameTimeMultiplierChange);
            engineService.ActiveEngineConnectionStateChanged += new ConnectionStateChangedHandler(OnConnectionStateChanged);

            IPanelService PanelService = serviceManager.GetServiceInstance<IPanelService>();
            // The window is passed as a factory rather than built here, so it is only created when
            // the panel service first asks for the dock key.
            PanelService.RegisterDockWindow(() => GetVisualDebuggerWindow(), "DockKey_VisualDebuggerWindow");

            // Hook onto DOM Service.

            domService = serviceManager.GetServiceInstance<IDOMService>();
            domService.CurrentDocumentChanged += new CurrentDocumentChangedHandler(OnDocumentChanged);
            // Called once directly so the scene of an already open document is cached without
            // waiting for the next change event.
            OnDocumentChanged(domService.CurrentDocument);

            // Hook Runtime parameter updates.
            Singleton<RuntimeParameterManager>.Instance.RuntimeParameterListChanged +=
                OnRuntimeParameterListChanged;

            // Value changes push single parameters to the window, while the list change handler
            // re-pushes the whole known set.
            Singleton<RuntimeParameterManager>.Instance.RuntimeParameterValueChanged +=
                new RuntimeParameterManager.RuntimeParameterValueChangedHandler(OnRuntimeParameterValueChanged);

            // selection changes.
            Singleton<SelectionManager>.Instance
                                        .GetMainSelectionContext()
                                        .SelectionChanged += new SelectionChangedHandler(OnSelectionChanged);

            // Each string is the name the engine calls by, and the delegate type fixes the
            // argument list the remote call must supply; a call whose arguments don't fit the
            // signature cannot reach the handler.
            Singleton<RemoteCallManager>.Instance
                .RegisterFunction("ActorInfoTextDump", new GenericDelegates.VoidFunc<string, string>(OnActorInfoTextDump));
            
            Singleton<RemoteCallManager>.Instance
                .RegisterFunction("OnTrackGroupBegin", new GenericDelegates.VoidFunc<string>(OnTrackGroupBegin));

            Singleton<RemoteCallManager>.Instance
                .RegisterFunction("OnTrackGroupEnd", new GenericDelegates.VoidFunc<string>(OnTrackGroupEnd));

            Singleton<RemoteCallManager>.Instance
                .RegisterFunction("OnTrackBeginBlock", new GenericDelegates.VoidFunc<ER64, string, string, long, ER64>(OnTrackBeginBlock));

            Singleton<RemoteCallManager>.Instance
                .RegisterFunction("OnTrackEndBlock", new GenericDelegates.VoidFunc<ER64, string, long>(OnTrackEndBlock));

            Singleton<RemoteCallManager>.Instance
                .RegisterFunction("OnTrackFailBlock", new GenericDelegates.VoidFunc<ER64, string, long>(OnTrackFailBlock));

            Singleton<RemoteCallManager>.Instance
                .RegisterFunction("OnTrackLog", new GenericDelegates.VoidFunc<ER64, string, string, long>(OnTrackLog));

            Singleton<RemoteCallManager>.Instance
                .RegisterFunction("OnBehaviorTreeEvaluated", new GenericDelegates.VoidFunc<ER64, SBehaviorTreeEvaluationLog>(OnBehaviorTreeEvaluated));

            Singleton<RemoteCallManager>.Instance
                .RegisterFunction("OnGenericTrackBeginBlock", new GenericDelegates.VoidFunc<string, string, ulong, long, ER64>(OnGenericTrackBeginBlock));

            Singleton<RemoteCallManager>.Instance
                .RegisterFunction("OnGenericTrackEndBlock", new GenericDelegates.VoidFunc<string, ulong, long>(OnGenericTrackEndBlock));

            Singleton<RemoteCallManager>.Instance
                .RegisterFunction("OnGenericTrackLog", new GenericDelegates.VoidFunc<string, string, ulong, long>(OnGenericTrackLog));

            // The toolbar action is built only after panel initialization has finished, in
            // panelService_InitializationFinished.
            PanelService.InitializationFinished += this.panelService_InitializationFinished;
        }


        [PluginCanClose]
        public bool CanClose()
        {
            // Closing is never blocked by this service.
            return true;
        }

        void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            // Only Entity selection changes matter; changes of other selected types are ignored.
            if (changedSelectionTypes.Contains(typeof(Entity)))
            {
                // Ensure we're valid.
                if (aiDebugger == null || aiDebugger.IsSelectionChanging() || !aiDebugger.Visible)
                {
                    return;
                }

                // The flag is raised for the whole update and lowered in the finally block, so the
                // check above rejects nested calls and an exception cannot leave it set.
                aiDebugger.SelectionChanging(true);
                try
                {				
                    ER64 lastActor = ER64.Null;
                    // The window's selection is rebuilt from scratch, so actors no longer selected
                    // in the editor are dropped from it.
                    aiDebugger.ClearSelection();
                    foreach (Entity entity in Singleton<SelectionManager>.Instance.GetMainSelection<Entity>())
                    {
                        ER64 actor = engineService.ActiveEngine.MapEntityReference64(entity.Ref);
                        // Selected entities that the window holds no actor for are skipped; only
                        // known actors are selected.
                        if (aiDebugger.HasActor(actor))
                        {
                            lastActor = actor;
                            aiDebugger.SelectActor(actor);
                        }
                    }						
                    // Only the last matching actor is reported to the engine and scrolled to; with
                    // three selected actors A, B and C, C wins. If none matched, nothing is sent.
                    if (!lastActor.IsNull)
                    {
                        engineService.ActiveEngine.Connection.CallNoReturn("ActorSelected", lastActor);
                        aiDebugger.ScrollToActor(lastActor);
                    }
                }
                finally
                {
                    aiDebugger.SelectionChanging(false);
                }
            }
        }

        void AIDebuggerActorChecked(ER64 Actor, bool bValue)
        {
            // A single engine call covers both states; true sends ActorChecked and false sends
            // ActorUnchecked.
            string funcName = bValue ? "ActorChecked" : "ActorUnchecked";
            engineService.ActiveEngine.Connection.CallNoReturn(funcName, Actor);
        }

        void AIDebuggerActorAssertSet(ER64 Actor, string id, bool bValue)
        {
            engineService.ActiveEngine.Connection.CallNoReturn("SetActorAssert", Actor, id, bValue);
        }
		
		void AIDebuggerGenericAssertSet(string trackType, string id, bool bValue)
		{
			engineService.ActiveEngine.Connection.CallNoReturn("SetGenericAssert", trackType, id, bValue);
		}

        void AIDebuggerPauseRequested()
        {
            // Pausing is requested through the master controller rather than through the active
            // engine connection.
            engineService.Master.PlayMode = PlayMode.Paused;
        }

        void AIDebuggerEntitySelected(ER64 Entity)
        {
            // The engine is told first; the editor-side selection below only happens if the
            // reference maps to an entity in the cached scene.
            engineService.ActiveEngine.Connection.CallNoReturn("EntitySelected", Entity);

            // The engine reference is mapped back to an editor reference within the current scope
            // path; a null result means the entity is not part of that scope.
            EntityReference enRef = engineService.ActiveEngine.MapEntityReference64(domService.CurrentScopePath, Entity);
            if (!enRef.IsNull)
            {
                Entity entity = scene.FindEntity(enRef);
                if (entity != null)
                {
                    Singleton<SelectionManager>.Instance.SetMainSelection(new Entity[] { entity });
                }
            }
        }

        void AIDebuggerActorSelected(ER64 Actor)
        {
            // Same flow as AIDebuggerEntitySelected but with the ActorSelected engine call;
            // selecting in the editor raises SelectionChanged, which OnSelectionChanged handles
            // under its re-entry guard.
            engineService.ActiveEngine.Connection.CallNoReturn("ActorSelected", Actor);

            EntityReference enRef = engineService.ActiveEngine.MapEntityReference64(domService.CurrentScopePath, Actor);
            if (!enRef.IsNull)
            {
                Entity entity = scene.FindEntity(enRef);
                if (entity != null)
                {
                    Singleton<SelectionManager>.Instance.SetMainSelection(new Entity[] { entity });
                }
            }
        }

        void AIDebuggerActorSelectAndZoom(ER64 Actor)
        {
            EntityReference enRef = engineService.ActiveEngine.MapEntityReference64(domService.CurrentScopePath, Actor);
            if (!enRef.IsNull)
            {
                // As in the other select handlers, the found entity is checked for null
                // before it is selected and zoomed to.
                Entity entity = scene.FindEntity(enRef);
                if (entity != null)
                {
                    Singleton<SelectionManager>.Instance.SetMainSelection(new Entity[] { entity });
                    // Zooming acts on the main selection, so it must come after SetMainSelection.
                    domService.ZoomToSelected();
                }
            }
        }

        void AIDebuggerRecordingStateChanged(bool bEnabled)
        {
            // Recording toggles in the window are mirrored to the engine's flight recorder.
            engineService.ActiveEngine.Connection.CallNoReturn("EnableFlightRecorder", bEnabled);
        }

        void AIDebuggerDumpKnowledge(ER64 Actor)
        {
            // The dump handlers only request output; text the engine sends back arrives through
            // the ActorInfoTextDump remote call.
            engineService.ActiveEngine.Connection.CallNoReturn("DumpActorKnowledge", Actor);
        }

        void AIDebuggerDumpGoals(ER64 Actor)
        {
            engineService.ActiveEngine.Connection.CallNoReturn("DumpActorGoals", Actor);
        }

        void AIDebuggerDumpAnimState(ER64 Actor)
        {
            engineService.ActiveEngine.Connection.CallNoReturn("DumpActorAnimationState", Actor);
        }

        void AIDebuggerDumpAllShared()
        {
            engineService.ActiveEngine.Connection.CallNoReturn("DumpAllSharedKnowledge");
        }

        void AIDebuggerDumpCompact(ER64 Actor)
        {
            engineService.ActiveEngine.Connection.CallNoReturn("DumpActorKnowledgeCompact", Actor);
        }

        void AIDebuggerEvaluateBehaviorTree(ER64 Actor)
        {
            // Results come back asynchronously through the OnBehaviorTreeEvaluated remote call.
            engineService.ActiveEngine.Connection.CallNoReturn("EvaluateBehaviorTree", Actor);
        }

        void AIDebuggerActivateGenericTrack(string groupId, string trackId)
        {
            // The group and track ids are forwarded as the window supplies them.
            engineService.ActiveEngine.Connection.CallNoReturn("ActivateGenericTrack", groupId, trackId);
        }

        void AIChannelDebugStateChanged(bool bState)
        {
            // Debug toggles from the window become runtime parameter values, true as 1 and false
            // as 0; the matching value change event then reaches OnRuntimeParameterValueChanged.
            Singleton<RuntimeParameterManager>.Instance.SetRuntimeParameterValue("debugchannel_drawai", bState ? 1 : 0);
        }

        void AIGridDebugStateChanged(bool bState)
        {
            Singleton<RuntimeParameterManager>.Instance.SetRuntimeParameterValue("debugchannel_drawaigrid", bState ? 1 : 0);
        }

        void AISituationDebugStateChanged(bool bState)
        {
            Singleton<RuntimeParameterManager>.Instance.SetRuntimeParameterValue("debugchannel_drawaisituation", bState ? 1 : 0);
        }

        void AIGridShowAllLoadedGridsStateChanged(bool bState)
        {
            Singleton<RuntimeParameterManager>.Instance.SetRuntimeParameterValue("aigrid_ShowAllLoadedGrids", bState ? 1 : 0);
        }

        void NavMeshDebugStateChanged(bool bState)
        {
            Singleton<RuntimeParameterManager>.Instance.SetRuntimeParameterValue("debugchannel_drawguidepathfinder", bState ? 1 : 0);
        }

        void AIGridShowRatingDebugStateChanged(bool bState)
        {
            Singleton<RuntimeParameterManager>.Instance.SetRuntimeParameterValue("aigrid_ShowRatingDebug", bState ? 1 : 0);
        }

        void GodModeDebugStateChanged(bool bState)
        {
            // The cheat toggles follow the same 1 or 0 convention as the debug channel toggles
            // above.
            Singleton<RuntimeParameterManager>.Instance.SetRuntimeParameterValue("God", bState ? 1 : 0);
        }

        void InvisibilityDebugStateChanged(bool bState)
        {
            Singleton<RuntimeParameterManager>.Instance.SetRuntimeParameterValue("Invisible", bState ? 1 : 0);
        }

        void InfAmmoDebugStateChanged(bool bState)
        {
            Singleton<RuntimeParameterManager>.Instance.SetRuntimeParameterValue("InfAmmo", bState ? 1 : 0);
        }

        void TrackControllerStateChanged(bool bState)
        {
        }

        void OnRuntimeParameterValueChanged(RuntimeParameter parameter)
        {
            // FindParameter results are passed in directly by OnRuntimeParameterListChanged, so a
            // missing parameter arrives here as null and is ignored.
            if (parameter == null)
                return;

            if (aiDebugger == null)
                return;

            // Any value whose string form is not exactly "0" counts as enabled, so 1 or 2 both
            // switch the option on. Names that match no case fall through without effect.
            switch (parameter.Name)
            {
                case "debugchannel_drawai":
                    aiDebugger.SetAIChannel(parameter.Value.ToString() != "0");
                    break;
                case "debugchannel_drawaigrid":
                    aiDebugger.SetGrid(parameter.Value.ToString() != "0");
                    break;
                case "debugchannel_drawaisituation":
                    aiDebugger.SetSituation(parameter.Value.ToString() != "0");
                    break;
                case "g_nAIGridShowAllLoadedGrids":
                    aiDebugger.SetShowAllLoadedGrids(parameter.Value.ToString() != "0");
                    break;
                case "debugchannel_drawguidepathfinder":
                    aiDebugger.SetNavMesh(parameter.Value.ToString() != "0");
                    break;
                case "g_nAIGridShowRatingDebug":
                    aiDebugger.SetShowRatingDebug(parameter.Value.ToString() != "0");
                    break;
                case "God":
                    aiDebugger.SetGodMode(parameter.Value.ToString() != "0");
                    break;
                case "Invisible":
                    aiDebugger.SetInvisibility(parameter.Value.ToString() != "0");
                    break;
                case "InfAmmo":
                    aiDebugger.SetInfAmmo(parameter.Value.ToString() != "0");
                    break;
            };
        }

        void OnRuntimeParameterListChanged()
        {
            if (aiDebugger == null)
                return;

            // Re-applies the current value of each known parameter to the window after the
            // parameter list is rebuilt, so its toggles match the engine state.
            OnRuntimeParameterValueChanged(Singleton<RuntimeParameterManager>.Instance.FindParameter("debugchannel_drawai"));
            OnRuntimeParameterValueChanged(Singleton<RuntimeParameterManager>.Instance.FindParameter("debugchannel_drawaigrid"));
            OnRuntimeParameterValueChanged(Singleton<RuntimeParameterManager>.Instance.FindParameter("debugchannel_drawaisituation"));
            OnRuntimeParameterValueChanged(Singleton<RuntimeParameterManager>.Instance.FindParameter("aigrid_ShowAllLoadedGrids"));
            OnRuntimeParameterValueChanged(Singleton<RuntimeParameterManager>.Instance.FindParameter("debugchannel_drawguidepathfinder"));
            OnRuntimeParameterValueChanged(Singleton<RuntimeParameterManager>.Instance.FindParameter("aigrid_ShowRatingDebug"));
            OnRuntimeParameterValueChanged(Singleton<RuntimeParameterManager>.Instance.FindParameter("God"));
            OnRuntimeParameterValueChanged(Singleton<RuntimeParameterManager>.Instance.FindParameter("Invisible"));
            OnRuntimeParameterValueChanged(Singleton<RuntimeParameterManager>.Instance.FindParameter("InfAmmo"));
        }

        void OnConnectionStateChanged(IEngineController engine, bool isConnected)
        {
            if (aiDebugger == null)
            {
                return;
            }

            // A lost connection always ends recording, whatever the play mode.
            if (!isConnected)
            {
                aiDebugger.StopRecording();
                return;
            }

            aiDebugger.OnConnected();
            // On reconnect, recording restarts only if the editor is already in play mode;
            // otherwise it waits for OnPlayModeChanged.
            if (engineService.IsPlaying)
            {
                aiDebugger.StartRecording(true);
            }
        }

        void OnDocumentChanged(IEntityDocument newCurrentDocument)
        {
            if (newCurrentDocument == null)
                return;

            // Clearing happens only when the scene object actually changes; switching to a
            // document with the same scene keeps the recorded data.
            Scene newScene = newCurrentDocument == null ? null : newCurrentDocument.SceneEntity;
            if (newScene != scene)
            {
                scene = newScene;

                if (aiDebugger != null)
                {
                    aiDebugger.Clear();
                }
            }
        }

        void OnGameTimeMultiplierChange(float newMultiplier, float oldMultiplier)
        {
            if (aiDebugger == null)
            {
                return;
            }
            // Keeps the window's time scale in step with the engine's time rate multiplier.
            aiDebugger.SetTimeMultiplier(newMultiplier);
        }

        void OnPlayModeChanged(EditorPlayMode currentPlayMode, EditorPlayMode oldPlayMode)
        {
            if (aiDebugger == null)
                return;

            // Playing after Paused resumes the existing recording, and playing from any other mode
            // starts a new one. Paused pauses it, and every other mode stops it.
            if (currentPlayMode == EditorPlayMode.Playing)
            {
                if (oldPlayMode == EditorPlayMode.Paused)
                {
                    aiDebugger.ResumeRecording();
                }
                else
                {
                    aiDebugger.StartRecording(true);
                }
            }
            else if (currentPlayMode == EditorPlayMode.Paused)
            {
                aiDebugger.PauseRecording();
            }
            else
            {
                aiDebugger.StopRecording();
            }
        }

        string GetActorName(EntityReference actor)
        {
            // A null reference falls back to its exposedEntity text, as does a reference whose
            // entity is not found in the scene.
            if (actor.IsNull)
                return actor.exposedEntity;

            Entity actorEntity = scene.FindEntity(actor);
            if (actorEntity != null)
                return actorEntity.Name;

            return actor.exposedEntity;
        }

        string GetActorPath(EntityReference actor)
        {
            // An empty string is returned both for a null reference and for one with no entity in
            // the scene.
            if (actor.IsNull)
                return "";

            Entity actorEntity = scene.FindEntity(actor);
            if (actorEntity == null)
                return "";

            string path = actorEntity.Path;
            // This is a hack so the front-end can deal with it, as EntityReference doesn't parse the C++ paths correctly
            string cleanedPath = path.Replace('\\', '/');
            return cleanedPath;
        }

        private double ConvertGameTimeToDouble(long inTime)
        {
            // Integer division runs first, so digits below 1000 are dropped before the floating
            // division: 1,234,567 becomes 1234, then 1.234.
            double d = inTime / 1000;
            return d / 1000.0;
        }

        private string ConvertGameTimeToString(long inTime)
        {
            // Uses the same first division by 1000 as ConvertGameTimeToDouble, here read as
            // milliseconds: 1,234,567 gives a span of 1234 ms.
            TimeSpan t = TimeSpan.FromMilliseconds(inTime / 1000);
            return StringUtil.FormatTimeSpan(t);
        }

        private void OnTrackGroupBegin(string name)
        {
            if (aiDebugger == null)
                return;

            // Group boundaries go straight to the character event sequence, the same one that
            // holds the actor items added below.
            EventSequence.InstanceCharacters.TrackGroupBegin(name);
        }

        private void OnTrackGroupEnd(string name)
        {
            if (aiDebugger == null)
                return;

            EventSequence.InstanceCharacters.TrackGroupEnd(name);
        }

        private void OnTrackBeginBlock(ER64 actor, string name, string track, long gameTime, ER64 entity)
        {
            if (aiDebugger == null)
                return;
            

            // Maps the actor into the current scope so the name and path can come from the editor
            // scene; the original engine reference is still passed on as the item's key.
            EntityReference actorEn = engineService.ActiveEngine.MapEntityReference64(domService.CurrentScopePath, actor);
            
            // AddActorItem returns null when no item is produced; only a returned item is offered
            // for automatic selection.
            EventTrackItem selectedActor = EventSequence.InstanceCharacters.AddActorItem(actor, GetActorName(actorEn), GetActorPath(actorEn), track, name, ConvertGameTimeToDouble(gameTime), ConvertGameTimeToString(gameTime), entity);

            if (selectedActor != null)
                aiDebugger.CheckAutoSelectItem(selectedActor);
        }
        
        private void OnTrackEndBlock(ER64 actor, string track, long gameTime)
        {
            if (aiDebugger == null)
                return;

            double gameTimeDouble = ConvertGameTimeToDouble(gameTime);

            // The true argument marks a normal end; OnTrackFailBlock passes false for the same
            // call.
            EventSequence.InstanceCharacters.EndActorItem(actor, track, gameTimeDouble, true, ConvertGameTimeToString(gameTime));

            // PlayLength only ever grows here, to the latest end time reported so far; an earlier
            // end time never shortens it.
            EventSequence.InstanceCharacters.PlayLength = Math.Max(EventSequence.InstanceCharacters.PlayLength, gameTimeDouble);
        }


        private void OnTrackFailBlock(ER64 actor, string track, long gameTime)
        {
            if (aiDebugger == null)
                return;

            // Unlike a normal end, a failed block does not extend PlayLength.
            EventSequence.InstanceCharacters.EndActorItem(actor, track, ConvertGameTimeToDouble(gameTime), false, ConvertGameTimeToString(gameTime));
        }



		private void OnGenericTrackBeginBlock(string groupID, string name, ulong nID, long gameTime, ER64 entity)
		{
			if (aiDebugger == null)
				return;
			
			// The numeric id is turned into its decimal string as the item key, and the end and
			// log handlers convert it the same way so that they find the same item.
			EventTrackItem selectedSituation = EventSequence.InstanceSituations.AddGenericItem(groupID, nID.ToString(), name, ConvertGameTimeToDouble(gameTime), ConvertGameTimeToString(gameTime), entity, true);
			// A new situation item may be selected and activated automatically, depending on the
			// window's settings.
			if (selectedSituation != null)
            {
				aiDebugger.CheckAutoSelectItem(selectedSituation);
                aiDebugger.CheckAutoActivateItem(selectedSituation);
            }
        }

		private void OnGenericTrackEndBlock(string groupID, ulong nID, long gameTime)
		{
			if (aiDebugger == null)
				return;		
			
			// Ends the generic item found by group id and the decimal string of nID.
			EventSequence.InstanceSituations.EndGenericItem(groupID, nID.ToString(), ConvertGameTimeToDouble(gameTime), ConvertGameTimeToString(gameTime));
		}

        private void OnActorInfoTextDump(string actor, string text)
        {
            if (aiDebugger == null)
            {
                return;
            }

            // The actor argument is not used; only the dump text reaches the window.
            aiDebugger.SetActorInfoDump(text);
        }

		private void OnGenericTrackLog(string groupID, string message, ulong nID, long gameTime)
		{
			if (aiDebugger == null)
				return;

            // Append newline to messages.
            if (message != null)
            {
                // Each non-empty line gets its own time stamp. For "a\r\nb" at a game time of t,
                // the text becomes "a\nb\n" and splits into "a", "b" and "", which gives "[t]
                // a\r\n[t] b\r\n".
                if (!message.EndsWith("\n"))
                    message += "\n";
                message = message.Replace("\r", "");

                string[] lines = message.Split('\n');
                message = "";
                foreach (string line in lines)
                {
                    if (line.Length > 0)
                    {
                        message += "[" + ConvertGameTimeToString(gameTime) + "] " + line + "\r\n";
                    }
                }

                if (EventSequence.InstanceSituations != null)
                {
                    // The log text is attached only if a current item exists for this group and
                    // id; otherwise it is dropped.
                    EventTrackItem item = EventSequence.InstanceSituations.GetCurrentGenericItem(groupID, nID.ToString(), true);
                    if (item != null)
                    {
                        aiDebugger.AppendLog(item, message);
                    }
                }
            }
        }

        private void OnTrackLog(ER64 actor, string message, string track, long gameTime)
        {
            if (aiDebugger == null)
                return;

            // Append newline to messages.
            if (message != null)
            {
                // Resource ids are resolved before the line splitting, so the replaced text gets
                // the same time stamps and line handling.
                message = ResolveRuntimeResourceIDs(message);

                if (!message.EndsWith("\n"))
                    message += "\n";
                message = message.Replace("\r", "");

                string[] lines = message.Split('\n');
                message = "";
                foreach (string line in lines)
                {
                    if (line.Length > 0)
                    {
                        message += "[" + ConvertGameTimeToString(gameTime) + "] " + line + "\r\n";
                    }
                }

                // Messages with a null actor are dropped, because actor items are keyed by actor
                // and track.
                if (EventSequence.InstanceCharacters != null && !actor.IsNull)
                {
                    EventTrackItem item = EventSequence.InstanceCharacters.GetCurrentActorItem(actor, track, true);
                    if (item != null)
                    {
                        aiDebugger.AppendLog(item, message);
                    }

                }
            }
        }
        
		/// <summary>
		/// Factory registered with the panel service; it creates and wires the window only once and
		/// returns the cached window on later calls.
		/// </summary>
		AIFlightRecorderWindow GetVisualDebuggerWindow()
        {
            if (aiDebugger == null)
            {
                aiDebugger = CreateVisualDebuggerWindow();
                if (engineService.IsPlaying)
                {
                    // A window created while already playing starts recording at once, passing
                    // false where the play-mode handlers pass true.
                    aiDebugger.StartRecording(false);                        
                }
            }
            return aiDebugger;
        }

        AIFlightRecorderWindow CreateVisualDebuggerWindow()
        {
            AIFlightRecorderWindow debugger = new AIFlightRecorderWindow();
            debugger.Text = "AI Debugger";
            // Wires each window event to a handler in this class, which forwards it as an engine
            // call, a runtime parameter change or an editor selection change.
            debugger.ActorSelected += new SelectActorHandler(AIDebuggerActorSelected);
            debugger.EntitySelected += new SelectEntityHandler(AIDebuggerEntitySelected);
            debugger.PauseRequested += new RequestPauseHandler(AIDebuggerPauseRequested);
            debugger.SelectAndZoomActor += new SelectAndZoomActorHandler(AIDebuggerActorSelectAndZoom);
            debugger.RecordingStateChanged += new RecordingStateChangeHandler(AIDebuggerRecordingStateChanged);
            debugger.DumpKnowledge += new DumpKnowledgeHandler(AIDebuggerDumpKnowledge);
            debugger.DumpGoals += new DumpAllGoalsHandler(AIDebuggerDumpGoals);
            debugger.DumpAnimState += new DumpAnimStateHandler(AIDebuggerDumpAnimState);
            debugger.DumpAllShared += new DumpAllSharedHandler(AIDebuggerDumpAllShared);
            debugger.DumpCompact += new DumpCompactHandler(AIDebuggerDumpCompact);
            debugger.EvaluateBehaviorTree += new EvaluateBehaviorTreeHandler(AIDebuggerEvaluateBehaviorTree);
            debugger.GenericTrackActivated += new ActivateGenericTrackHandler(AIDebuggerActivateGenericTrack);
            debugger.AIChannelDebugStateChanged += new AIChannelDebugStateChangeHandler(AIChannelDebugStateChanged);
            debugger.AIGridDebugStateChanged += new AIGridDebugStateChangeHandler(AIGridDebugStateChanged);
            debugger.AISituationDebugStateChanged += new AISituationDebugStateChangeHandler(AISituationDebugStateChanged);
            debugger.AIGridShowRatingDebugStateChanged += new AIGridShowRatingDebugStateChangeHandler(AIGridShowRatingDebugStateChanged);
            debugger.NavMeshDebugStateChanged += new NavMeshDebugStateChangeHandler(NavMeshDebugStateChanged);
            debugger.AIGridShowAllLoadedGridsStateChanged += new AIGridShowAllLoadedGridsStateChangeHandler(AIGridShowAllLoadedGridsStateChanged);
            debugger.GodModeDebugStateChanged += new GodModeDebugStateChangeHandler(GodModeDebugStateChanged);
            debugger.InvisibilityDebugStateChanged += new InvisibilityDebugStateChangeHandler(InvisibilityDebugStateChanged);    		   		
            debugger.InfAmmoDebugStateChanged += new InfAmmoDebugStateChangeHandler(InfAmmoDebugStateChanged);
            debugger.TrackControllerStateChanged += new TrackControllerStateChangeHandler(TrackControllerStateChanged);
            debugger.ActorAssertSet += new ActorAssertSetHandler(AIDebuggerActorAssertSet);
			debugger.GenericAssertSet += new GenericAssertSetHandler(AIDebuggerGenericAssertSet);
            debugger.ActorChecked += new ActorCheckedHandler(AIDebuggerActorChecked);
            return debugger;
        }

        void panelService_InitializationFinished()
        {
			// Launch action of the visual debugger.
            DelegateAction button = new DelegateAction(
                "Tools.AIFlightRecorder",
                "AI Debugger",
                "Tools.GameSpecific",
                null,
                ShowVisualDebugger);
			// The action's callback opens the dock window through ShowVisualDebugger.
			button.Description = "AI Debugger - AI Flight Recorder, BehaviorTree Debugger, Dump Actor Info";
        }

        void ShowVisualDebugger(RENNOTIX.Tools.ActionSystem.Action action)
        {
            // Uses the same dock key that was registered in the constructor.
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_VisualDebuggerWindow");
        }

        void OnBehaviorTreeEvaluated(ER64 actor, SBehaviorTreeEvaluationLog log)
        {
            if (aiDebugger != null)
            {
                // Add the behavior tree map and the source files.
                Set<ResourceID> requiredFiles = new Set<ResourceID>();
                // The set starts with the behavior tree resources themselves; source files from
                // the maps are added below, and duplicates collapse in the set.
                requiredFiles.AddRange(log.m_BehaviorTrees);

                // Load the behavior tree map.
                BinarySerializer serializer = new BinarySerializer();
                serializer.RegisterCustomSerializer(new RENNOTIX.Tools.Exchange.ListToArrayCustomSerializer());
                
                // Each behavior tree resource id yields a derived id for its map resource.
                IEnumerable<ResourceID> behaviorTreeResourceIDs = log.m_BehaviorTrees.Select(x => x.CreateDerivedResourceID("aibm", string.Empty, "pc"));
                // Streams are opened lazily, only when behaviorTreeMaps is enumerated.
                IEnumerable<Stream> behaviorTreeMapStreams = behaviorTreeResourceIDs.Select(x =>
                    {
                        Stream resStream = Singleton<ResourceDatabase>.Instance.LoadResource(x, 100);
                        ResourceHeader header = new ResourceHeader(resStream, true);
                        return resStream;
                    });

                IEnumerable<BehaviorTreeMap> behaviorTreeMaps = behaviorTreeMapStreams.Select(x =>
                    {
                        // The using block disposes each stream once its map has been deserialized.
                        using (x)
                        {
                            return serializer.Deserialize(typeof(BehaviorTreeMap), x) as BehaviorTreeMap;
                        }
                    });

                foreach (BehaviorTreeMap treeMap in behaviorTreeMaps)
                {
                    requiredFiles.AddRange(treeMap.SourceFiles);
                }

                Dictionary<ResourceID, string> sourceFiles = new Dictionary<ResourceID, string>();
                foreach (ResourceID resId in requiredFiles)
                {
                    Stream resStream = Singleton<ResourceDatabase>.Instance.LoadResource(resId, 100);
                    // Resources that return no stream are skipped, so sourceFiles may hold fewer
                    // entries than requiredFiles.
                    if (resStream != null)
                    {
                        using (StreamReader reader = new StreamReader(resStream))
                        {
                            // Every stream is read fully as text and keyed by its resource id for
                            // the window.
                            sourceFiles[resId] = reader.ReadToEnd();
                        }
                    }
                }

                aiDebugger.SetEvaluatedBehaviorTreeData(behaviorTreeMaps.ToArray(), log, sourceFiles);
            }
        }

        private string ResolveRuntimeResourceIDs(string message)
        {
            MatchCollection matches = resourceIdRegex.Matches(message);
            // The replace pass runs only when at least one pipe-delimited 16-digit id is present.
            if (!matches.IsEmpty())
            {
                message = resourceIdRegex.Replace(message, ReplaceRID64WithResourceID);
            }

            return message;
        }

        private string ReplaceRID64WithResourceID(Match match)
        {
            string hexNum = match.Groups["HEX64"].Value;

            // Sixteen hex digits always fit in a ulong, so the parse cannot overflow;
            // "|00000000000000FF|" gives 255.
            ulong rid64 = ulong.Parse(hexNum, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

            // A value of all F digits is replaced with the text |INVALID| rather than looked up.
            if (rid64 == ulong.MaxValue)
                return "|INVALID|";

            RuntimeResourceID rid = RuntimeResourceID.FromULong(rid64);
            ResourceID resourceId = Singleton<ResourceDatabase>.Instance.ResourceIDFromRuntimeResourceID(rid);

            // The resource id's string form replaces the whole match, pipes included.
            return resourceId.ToString();
        }
    }
}
