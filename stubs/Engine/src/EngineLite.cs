// Stands in for the game engine as the Animation Tool 2 engine view runs it (engine_lite.exe
// "-ao CON_PORT <port>"): it connects to the tool on 127.0.0.1:<port> over the project's
// RemoteCallManager protocol (part 141), keeps the entities and properties the tool creates and
// sets, plays animation players (m_fAnimTime advances while m_bPlaying is set and updates are on,
// scaled by the play speed) and reports the observed properties back through
// "EntityPropertyChanged". It draws nothing: "SurfaceDescChanged" reports the requested size with
// no surface handle. Having no animation data, it neither wraps looping players at the clip's end
// nor computes footsteps; view settings and pin signals are only written to the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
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
        Connection connection;
        bool updating = true;
        double playSpeed = 1.0;

        /// <summary>
        /// Serves the tool listening on the port until the connection drops or the parent ends.
        /// </summary>
        public static int Run(int port, Func<bool> parentAlive)
        {
            var engine = new EngineLite();
            // Calls from the tool are queued and run by the update loop on this thread, in order.
            var mainThread = new ManualDispatcher(Thread.CurrentThread);
            RemoteCallManager.SetMainDispatcher(mainThread);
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
