// Stands in for the game engine as the Animation Tool 2 engine view runs it (engine_lite.exe
// "-ao CON_PORT <port>"): it connects to the tool on 127.0.0.1:<port> over the project's
// RemoteCallManager protocol (part 141), keeps the entities and properties the tool creates and
// sets, plays animation players (m_fAnimTime advances while m_bPlaying is set and updates are on,
// scaled by the play speed) and reports the observed properties back through
// "EntityPropertyChanged". It draws nothing: "SurfaceDescChanged" reports the requested size with
// no surface handle. Having no animation data, it neither wraps looping players at the clip's end
// nor computes footsteps; view settings and pin signals are only written to the console.
// Started by the editor (part 179, "-ao PASSIVE"), it registers the "Editor" site, reports
// "EngineReady" with the handle of its (never shown) window, answers "GetProcessInfo", keeps the
// entities of the main scope that "CreateEntities" / "SetManyProperties" / "DeleteEntities" /
// "ResetScene" send, keeps "SetObjectToWorldMatrices" as their m_mTransform values and answers
// "GetObjectToWorldMatrices" from them, answers
// "SceneSynchronized" with "SceneSynchronizedComplete" and ends on "Quit". It answers
// "GetDebugVariables" and "GetEventHistory" empty and "GetMainActiveCameraObjectToWorldMatrix" with
// the identity, records its (silent) sound output from "StartSoundRecording" to the WAV file it
// names until "StopSoundRecording", and writes the other calls the editor makes at connect and
// from its Engine and Tools menus to the console (EditorCommands). Scopes are not kept apart;
// every other editor call is left unregistered (141 traces it and drops it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;

namespace EngineStandIn
{
    sealed class EngineLite
    {
        sealed class Entity
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly HashSet<string> Observed = new HashSet<string>();
        }

        readonly Dictionary<EntityID, Entity> entities = new Dictionary<EntityID, Entity>();
        readonly Dictionary<ulong, Dictionary<string, object>> editorEntities = new Dictionary<ulong, Dictionary<string, object>>();
        Connection connection;
        bool updating = true;
        bool quit;
        double playSpeed = 1.0;
        string soundRecordingPath;
        DateTime soundRecordingStarted;

        /// <summary>
        /// Serves the tool listening on the port until the connection drops or the parent ends.
        /// </summary>
        public static int Run(int port, Func<bool> parentAlive, bool forEditor)
        {
            var engine = new EngineLite();
            // Calls from the tool are queued and run by the update loop on this thread, in order.
            var mainThread = new ManualDispatcher(Thread.CurrentThread);
            RemoteCallManager.SetMainDispatcher(mainThread);
            if (forEditor)
                return engine.RunForEditor(port, mainThread, parentAlive);
            engine.RegisterFunctions();

            engine.connection = Singleton<ConnectionManager>.Instance.CreateConnection("127.0.0.1", port);
            if (engine.connection == null)
            {
                Console.Error.WriteLine("engine_lite: no tool listening on 127.0.0.1:" + port);
                return 1;
            }
            RemoteCallManager.Instance.RegisterOutgoingRemoteSite(engine.connection, "Tool", TimeSpan.FromSeconds(30));
            Console.WriteLine("engine_lite: connected to the tool on port " + port);

            var clock = Stopwatch.StartNew();
            while (engine.connection.Connected && parentAlive())
            {
                mainThread.Update();
                double seconds = clock.Elapsed.TotalSeconds;
                clock.Restart();
                engine.Update(seconds);
                Thread.Sleep(33);
            }
            engine.connection.Disconnect();
            return 0;
        }

        int RunForEditor(int port, ManualDispatcher mainThread, Func<bool> parentAlive)
        {
            RegisterEditorFunctions();
            connection = Singleton<ConnectionManager>.Instance.CreateConnection("127.0.0.1", port);
            if (connection == null)
            {
                Console.Error.WriteLine("engine: no editor listening on 127.0.0.1:" + port);
                return 1;
            }
            RemoteCallManager.Instance.RegisterOutgoingRemoteSite(connection, "Editor", TimeSpan.FromSeconds(30));
            Console.WriteLine("engine: connected to the editor on port " + port);
            using (var window = new Form { ShowInTaskbar = false })
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "EngineReady", window.Handle.ToInt64());
                while (connection.Connected && !quit && parentAlive())
                {
                    mainThread.Update();
                    Thread.Sleep(20);
                }
            }
            connection.Disconnect();
            return 0;
        }

        void RegisterEditorFunctions()
        {
            var manager = RemoteCallManager.Instance;
            var policy = RemoteCallManager.CallThreadPolicy.MainThread;
            manager.RegisterFunction("SetupWindow", new GenericDelegates.VoidFunc<long>(host => Log("SetupWindow", host)), "", policy);
            manager.RegisterFunction("GetProcessInfo", new Func<string>(() => "engine;" + Process.GetCurrentProcess().Id + ";" + System.Net.Dns.GetHostName()), "", policy);
            manager.RegisterFunction("Quit", new GenericDelegates.VoidFunc(() => quit = true), "", policy);
            manager.RegisterFunction("CreateEntities", new GenericDelegates.VoidFunc<List<ulong>, List<ResourceID>, List<ulong>, List<string>, List<ulong>>(CreateEntities), "", policy);
            manager.RegisterFunction("SetManyProperties", new GenericDelegates.VoidFunc<List<ulong>, List<ulong>, List<uint>, List<string>, List<object>>(SetManyProperties), "", policy);
            manager.RegisterFunction("DeleteEntities", new GenericDelegates.VoidFunc<List<ulong>, List<ulong>>((scope, ids) => ids.ForEach(id => editorEntities.Remove(id))), "", policy);
            manager.RegisterFunction("ResetScene", new GenericDelegates.VoidFunc<bool>(freeResources => editorEntities.Clear()), "", policy);
            manager.RegisterFunction("GetObjectToWorldMatrices", new Func<List<ulong>, List<Matrix43>>(GetObjectToWorldMatrices), "", policy);
            manager.RegisterFunction("SetObjectToWorldMatrices", new GenericDelegates.VoidFunc<List<ulong>, List<Matrix43>>(SetObjectToWorldMatrices), "", policy);
            // It keeps no runtime variables and no event history.
            manager.RegisterFunction("GetDebugVariables", new Func<List<string>>(() => new List<string>()), "", policy);
            manager.RegisterFunction("GetEventHistory", new Func<int, int, string>((start, range) => "{\"events\":[],\"count\":" + start + "}"), "", policy);
            manager.RegisterFunction("GetMainActiveCameraObjectToWorldMatrix", new Func<Matrix43>(() => Matrix43.Identity), "", policy);
            manager.RegisterFunction("StartSoundRecording", new GenericDelegates.VoidFunc<string>(path => { soundRecordingPath = path; soundRecordingStarted = DateTime.Now; }), "", policy);
            manager.RegisterFunction("StopSoundRecording", new GenericDelegates.VoidFunc(StopSoundRecording), "", policy);
            foreach (string name in EditorCommands)
                manager.RegisterDirectHandler(name, call => { Log(call.FunctionName); call.DispatchResult(null); }, policy);
            manager.RegisterFunction("SceneSynchronized", new GenericDelegates.VoidFunc<ResourceID>(scene => RemoteCallManager.Instance.CallNoReturn(connection, "SceneSynchronizedComplete")), "", policy);
        }

        /// <summary>
        /// What the editor tells the engine at connect and from its Engine and Tools menus, which
        /// this engine only writes to the console: scene building, selection, the editor's remote
        /// properties, room/scatter rebuilds, exports and the vertex painting brush.
        /// </summary>
        static readonly string[] EditorCommands = (
            "PrefetchEntityTypes LockEntityInitialization InitEntities SetEntityParents PostInitAndActivateEntity " +
            "UnlockEntityInitialization BeginReload EndReload SetSelected SetEntityReadOnlyFlag SetCurrentScope " +
            "UpdateSoundListenerPosition RebuildRooms AutoAssignGates RebuildBoxReflections ForceUpdateScatter " +
            "SetExportAllCubemaps ExportHighresScreenshot ExportWorldMaps ExportWorldMapsSvg " +
            "VertexPainting_EnableEditing VertexPainting_Update_PaintMode VertexPainting_Update_PaintFilter " +
            "VertexPainting_Update_PaintColor VertexPainting_Update_EraseColor VertexPainting_Update_Radius " +
            "VertexPainting_Update_Strength VertexPainting_Update_Falloff VertexPainting_Update_FlowStrength " +
            "VertexPainting_Update_FlowEnabled VertexPainting_Update_BackfaceCullingEnabled " +
            "VertexPainting_Command_Pick VertexPainting_Command_Copy VertexPainting_Command_Paste " +
            "VertexPainting_Command_Fill VertexPainting_Command_DiscardVertexColor").Split(' ')
            .Concat((
            "ActiveEditorFocus ActivePostfilter AngleSnappingEnabled AngleSnappingIncrement CameraProjectionTypePerspective " +
            "ClothBindPoseEnabled CrossingSelectionEnabled Debug9Enabled DisabledSequenceTracks DismissContextMenuAfterRButtonUp " +
            "EditorCameraDropdown EditorExposureMultiplier EditorGameTimeMultiplier EditorOverrideTimeOfDay EditorTimeOfDay " +
            "Focused Fullscreen FullscreenMonitor G2CameraControl G2CameraFlyMode G2CameraSpeed GBufferPickingModeEnabled " +
            "GameKeyboardInputEnabled GameMouseInputEnabled GameOutputEnabled IsRunningInAnimationTool ManipulatorEntityType " +
            "MaterialPickingModeEnabled MicroprofileForce MicroprofileToggle OnlineIsConnected OverridePostfilter " +
            "PendingContractId PendingContractSource PhysicsManipulateModeEnabled PlayMode PositionSnappingEnabled RoomsEnabled " +
            "SceneResourceID SelectionLocked SourceSnapTypes TargetSnapTypes TransformationMode UseAxisConstraintsForSnapping " +
            "XAxisEnabled YAxisEnabled ZAxisEnabled ZoomToPivotDistance").Split(' ').Select(property => "OnRemotePropertyChanged_" + property))
            .ToArray();

        /// <summary>
        /// Writes the sound output since StartSoundRecording: this engine plays nothing, so the
        /// file holds that long a silence (16-bit stereo PCM at 48 kHz).
        /// </summary>
        void StopSoundRecording()
        {
            if (soundRecordingPath == null)
                return;
            int bytes = (int)(DateTime.Now - soundRecordingStarted).TotalSeconds * 48000 * 4;
            Directory.CreateDirectory(Path.GetDirectoryName(soundRecordingPath));
            using (var writer = new BinaryWriter(File.Create(soundRecordingPath)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + bytes);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)2);
                writer.Write(48000);
                writer.Write(48000 * 4);
                writer.Write((short)4);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(bytes);
                writer.Write(new byte[bytes]);
            }
            soundRecordingPath = null;
        }

        void CreateEntities(List<ulong> scopePath, List<ResourceID> types, List<ulong> ids, List<string> names, List<ulong> parents)
        {
            foreach (ulong id in ids)
                editorEntities[id] = new Dictionary<string, object>();
        }

        /// <summary>
        /// The names and values run on from one entity to the next; counts[i] of them belong to ids[i].
        /// </summary>
        void SetManyProperties(List<ulong> scopePath, List<ulong> ids, List<uint> counts, List<string> names, List<object> values)
        {
            int next = 0;
            for (int i = 0; i < ids.Count; i++)
            {
                Dictionary<string, object> properties;
                editorEntities.TryGetValue(ids[i], out properties);
                for (uint n = 0; n < counts[i]; n++, next++)
                    if (properties != null)
                        properties[names[next]] = values[next];
            }
        }

        void SetObjectToWorldMatrices(List<ulong> ids, List<Matrix43> matrices)
        {
            for (int i = 0; i < ids.Count; i++)
            {
                Dictionary<string, object> properties;
                if (editorEntities.TryGetValue(ids[i], out properties))
                    properties["m_mTransform"] = matrices[i];
            }
        }

        /// <summary>
        /// The m_mTransform of each entity; identity for one that has none.
        /// </summary>
        List<Matrix43> GetObjectToWorldMatrices(List<ulong> ids)
        {
            var matrices = new List<Matrix43>();
            foreach (ulong id in ids)
            {
                Dictionary<string, object> properties;
                object transform = null;
                if (editorEntities.TryGetValue(id, out properties))
                    properties.TryGetValue("m_mTransform", out transform);
                matrices.Add(transform is Matrix43 ? (Matrix43)transform : Matrix43.Identity);
            }
            return matrices;
        }

        void RegisterFunctions()
        {
            var manager = RemoteCallManager.Instance;
            var policy = RemoteCallManager.CallThreadPolicy.MainThread;
            manager.RegisterFunction("CreateEntity", new GenericDelegates.VoidFunc<EntityID, string, ResourceID, IDictionary>(CreateEntity), "", policy);
            manager.RegisterFunction("SetEntityProperties", new GenericDelegates.VoidFunc<EntityID, IDictionary>(SetEntityProperties), "", policy);
            manager.RegisterFunction("DeleteEntity", new GenericDelegates.VoidFunc<EntityID>(id => entities.Remove(id)), "", policy);
            manager.RegisterFunction("SetUpdateState", new GenericDelegates.VoidFunc<bool>(state => updating = state), "", policy);
            manager.RegisterFunction("SetPlaySpeedModifier", new GenericDelegates.VoidFunc<float>(speed => playSpeed = speed), "", policy);
            manager.RegisterFunction("SetSurfaceSize", new GenericDelegates.VoidFunc<uint, uint>(SetSurfaceSize), "", policy);
            manager.RegisterFunction("ExecuteConfigCommand", new GenericDelegates.VoidFunc<string, string>((name, value) => Log("ExecuteConfigCommand", name, value)), "", policy);
            manager.RegisterFunction("SetCameraProjection", new GenericDelegates.VoidFunc<bool>(orthographic => Log("SetCameraProjection", orthographic)), "", policy);
            manager.RegisterFunction("SetCameraTransform", new GenericDelegates.VoidFunc<Matrix43>(transform => Log("SetCameraTransform", transform)), "", policy);
            manager.RegisterFunction("SetCameraLock", new GenericDelegates.VoidFunc<EntityID, bool, bool>((id, translation, rotation) => Log("SetCameraLock", id, translation, rotation)), "", policy);
            manager.RegisterFunction("SetDisplayCharacterPosition", new GenericDelegates.VoidFunc<bool>(display => Log("SetDisplayCharacterPosition", display)), "", policy);
            manager.RegisterFunction("SignalInputPin", new GenericDelegates.VoidFunc<EntityID, string, object>((id, pin, parameter) => Log("SignalInputPin", id, pin, parameter)), "", policy);
        }

        static void Log(string function, params object[] args)
        {
            Console.WriteLine("engine_lite: " + function + " " + string.Join(", ", args));
        }

        void CreateEntity(EntityID id, string name, ResourceID typeId, IDictionary properties)
        {
            entities[id] = new Entity();
            SetEntityProperties(id, properties);
        }

        /// <summary>
        /// Each SManagedPropertyDesc sets the property to its start value; observed properties
        /// are reported back with the value they now hold.
        /// </summary>
        void SetEntityProperties(EntityID id, IDictionary properties)
        {
            Entity entity;
            if (!entities.TryGetValue(id, out entity))
                return;
            foreach (DictionaryEntry property in properties)
            {
                var name = (string)property.Key;
                entity.Values[name] = Field(property.Value, "m_initValue");
                if ((bool)Field(property.Value, "m_bNotifyChange"))
                    entity.Observed.Add(name);
                Report(id, entity, name);
            }
        }

        void SetSurfaceSize(uint width, uint height)
        {
            RemoteCallManager.Instance.CallNoReturn(connection, "SurfaceDescChanged", 0L, width, height);
        }

        /// <summary>
        /// One frame: every playing animation player moves its time on by the frame's length.
        /// </summary>
        void Update(double seconds)
        {
            if (!updating)
                return;
            foreach (var pair in entities)
            {
                object playing, time;
                if (pair.Value.Values.TryGetValue("m_bPlaying", out playing) && playing is bool && (bool)playing
                    && pair.Value.Values.TryGetValue("m_fAnimTime", out time))
                {
                    pair.Value.Values["m_fAnimTime"] = Convert.ToDouble(time) + seconds * playSpeed;
                    Report(pair.Key, pair.Value, "m_fAnimTime");
                }
            }
        }

        void Report(EntityID id, Entity entity, string name)
        {
            if (entity.Observed.Contains(name))
                RemoteCallManager.Instance.CallNoReturn(connection, "EntityPropertyChanged", id, name, entity.Values[name]);
        }

        /// <summary>
        /// A field of a property description, found by its G2 name.
        /// </summary>
        static object Field(object desc, string g2Name)
        {
            foreach (FieldInfo field in desc.GetType().GetFields())
                foreach (G2NameAttribute attribute in field.GetCustomAttributes(typeof(G2NameAttribute), false))
                    if (attribute.name == g2Name)
                        return field.GetValue(desc);
            return null;
        }
    }
}
