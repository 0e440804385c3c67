using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Windows.Controls;

namespace Tests.AnimationTool2
{
    /// <summary>
    /// The engine view's link to engine_lite.exe (stubs/Engine): EngineView itself is a WPF control
    /// that Mono cannot load, so its start-up (listen on loopback, start the engine with
    /// "-ao CON_PORT", accept, register the "Engine" site) and its transmits are done here with the
    /// same calls, for the animation player that EngineViewModel creates, on the main dispatcher
    /// that AnimationTool2's Main sets.
    /// </summary>
    [TestFixture, Timeout(60000)]
    public class EngineViewEngineTests
    {
        // Typed loosely on purpose: NUnit reads every method signature of Tests.dll while it explores it, and an
        // EngineViewItemProperty there would load RENNOTIX.Apps.AnimationTool2 (WPF) into the test domain, where
        // 027's CompositionHost then catalogs it for every AnimationMetadata.
        private static object Descs(System.Collections.IEnumerable properties)
        {
            var descs = new Dictionary<string, ManagedPropertyDesc>();
            foreach (EngineViewItemProperty p in properties)
                descs.Add(p.Name, new ManagedPropertyDesc { InitValue = p.InitValue, RuntimeValue = p.RuntimeValue, NofityChange = p.IsRuntimeObserved });
            return descs;
        }

        [Test]
        public void EngineReportsSeekAndPlaybackOfTheAnimationPlayer()
        {
            var manager = RemoteCallManager.Instance;
            IDispatcher previous = RemoteCallManager.GetMainDispatcher();
            // As AnimationTool2's Main sets it: main-thread remote calls run on this thread's WPF dispatcher.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            RemoteCallManager.SetMainDispatcher(new WpfDispatcher(dispatcher));
            var player = new EngineViewItem(new EntityID("AnimPlayer"), "AnimPlayer", new ResourceID(@"[modules:/runtime.morpheme.moduleinfo?ZAnimPlayerEntity.class].pc_entitytype"));
            var playing = new EngineViewItemProperty(player, "m_bPlaying", false, false);
            var time = new EngineViewItemProperty(player, "m_fAnimTime", 0.0, true);
            player.Properties.Add(playing);
            player.Properties.Add(time);
            var reported = new List<double>();
            var played = new DispatcherFrame();
            bool onDispatcherThread = true;
            // Registered as EngineView registers it.
            manager.RegisterFunction("EntityPropertyChanged", new GenericDelegates.VoidFunc<EntityID, string, object>((id, name, value) =>
            {
                onDispatcherThread &= dispatcher.CheckAccess();
                if (player.Id.Equals(id) && name == "m_fAnimTime") reported.Add((double)value);
                played.Continue = reported.Count <= 3;
            }), "", RemoteCallManager.CallThreadPolicy.MainThread);

            var listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listenSocket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            listenSocket.Listen(1);
            int port = ((IPEndPoint)listenSocket.LocalEndPoint).Port;
            var engine = Process.Start(new ProcessStartInfo(Path.Combine(TestContext.CurrentContext.TestDirectory, "engine_lite.exe"), "-ao CON_PORT " + port) { UseShellExecute = false });
            Connection connection = null;
            try
            {
                // EngineView accepts and registers the "Engine" site off the UI thread, then connects on it.
                var connected = new DispatcherFrame();
                ThreadPool.QueueUserWorkItem(state =>
                {
                    connection = new ServerConnection(listenSocket).Accept();
                    manager.RegisterIncomingRemoteSite(connection, "Engine", TimeSpan.FromSeconds(30));
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => connected.Continue = false));
                });
                Dispatcher.PushFrame(connected);
                manager.CallNoReturn(connection, "CreateEntity", player.Id, player.Name, player.TypeId, Descs(player.Properties));

                // A seek and then play, as EngineViewModel's CurrentTime and IsPlaying send them.
                time.InitValue = 1.5;
                manager.CallNoReturn(connection, "SetEntityProperties", player.Id, Descs(new[] { time }));
                playing.InitValue = true;
                manager.CallNoReturn(connection, "SetEntityProperties", player.Id, Descs(new[] { playing }));
                Dispatcher.PushFrame(played);

                Assert.AreEqual(new[] { 0.0, 1.5 }, reported.Take(2).ToArray());
                Assert.Greater(reported.Last(), 1.5);
                Assert.IsTrue(onDispatcherThread);
            }
            finally
            {
                if (connection != null)
                    connection.Disconnect();
                listenSocket.Close();
                manager.UnregisterFunction("EntityPropertyChanged", "");
                RemoteCallManager.SetMainDispatcher(previous);
                if (!engine.WaitForExit(10000))
                    engine.Kill();
            }
        }
    }
}
