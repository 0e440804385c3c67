using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.EngineInterface.BatchCalls;

namespace Tests.ResourceLoading.EngineModel
{
	/// <summary>
	/// The editor's active engine against the engine stand-in (bin/engine.exe, stubs/Engine): the
	/// connection attempt starts it with "-ao CON_PORT", it calls back, registers and reports ready.
	/// The form plays the editor's main window (its thread is the main thread).
	/// </summary>
	[TestFixture, Timeout(150000)]
	public class EngineConnectionTests
	{
		private sealed class EngineHostForm : Form, IEngineHost
		{
			public ActiveEngineController Engine { get; set; }
		}

		private static void PumpUntil(Func<bool> done, int timeoutMs)
		{
			var stopwatch = Stopwatch.StartNew();
			while (!done() && stopwatch.ElapsedMilliseconds < timeoutMs)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Stopped, the engines take the "while stopped" settings: no game output, so the main
		/// active camera is the editor's camera and no engine is asked for it.
		/// </summary>
		[Test]
		public void StoppedEnginesWithoutConnectionGiveTheEditorsCamera()
		{
			using (var engines = new EngineControllerList(null))
			{
				engines.PlayMode = PlayMode.Stopped;
				IEngineController engine = engines.ActiveEngine;
				Assert.IsFalse(engines.GameOutputEnabled);
				Assert.AreEqual(engine.Camera.DefaultCamera, engine.Camera.MainActiveCamera);
			}
		}

		/// <summary>
		/// Playing, game output is on, so the engine is asked for its camera; one that does not
		/// answer (here: not connected) gives the null reference.
		/// </summary>
		[Test]
		public void PlayingEngineThatDoesNotAnswerGivesTheNullCamera()
		{
			using (var engines = new EngineControllerList(null))
			{
				engines.PlayMode = PlayMode.Playing;
				Assert.IsTrue(engines.GameOutputEnabled);
				Assert.IsTrue(((IEngineController)engines.ActiveEngine).Camera.MainActiveCamera.IsNull);
			}
		}

		[Test]
		public void RefreshedPostfilterOverrideFollowsThePlayMode()
		{
			using (var engines = new EngineControllerList(null))
			{
				engines.OverridePostfilterWhileNotStopped = false;
				engines.PlayMode = PlayMode.Playing;
				engines.RefreshActivePostfilter();
				Assert.IsFalse(engines.OverridePostfilter);
			}
		}

		/// <summary>
		/// The engine numbers the connections of a batch from the first interception ID it is
		/// given; a connection already intercepted still takes its place in that row.
		/// </summary>
		[Test]
		public void InterceptedBatchesAfterAnAlreadyInterceptedConnectionAreTaken()
		{
			using (var engines = new EngineControllerList(null))
			{
				var scene = engines.ActiveEngine.Scene;
				var first = new CreateConnectionBatch(new List<ulong>());
				first.CreateConnection(new EntityID("a"), "Out", new EntityID("b"), "In");
				scene.CommitBatch(first, true);
				var second = new CreateConnectionBatch(new List<ulong>());
				second.CreateConnection(new EntityID("a"), "Out", new EntityID("b"), "In");
				second.CreateConnection(new EntityID("c"), "Out", new EntityID("d"), "In");
				scene.CommitBatch(second, true);
				var third = new CreateConnectionBatch(new List<ulong>());
				third.CreateConnection(new EntityID("e"), "Out", new EntityID("f"), "In");
				Assert.DoesNotThrow(() => scene.CommitBatch(third, true));
			}
		}

		[Test]
		public void ActiveEngineIsStartedSynchronizedAndQuitOnDisconnect()
		{
			CurrentOperations.Initialize();
			IDispatcher oldDispatcher = RemoteCallManager.GetMainDispatcher() ?? new ThreadPoolDispatcher();
			var oldSynchronizer = SafeAsyncOperationManager.Synchronizer;
			using (var host = new EngineHostForm())
			{
				IntPtr hostHandle = host.Handle;
				SafeAsyncOperationManager.Synchronizer = host;
				RemoteCallManager.SetMainDispatcher(new SynchronizedDispatcher(host));
				var engines = new EngineControllerList(null);
				try
				{
					var states = new List<EngineConnectionStatus>();
					engines.ConnectActiveEngineToControl(host);
					engines.Connection.ActiveEngineConnectionChanged += (engine, status) => states.Add(status);

					engines.Connection.ConnectActive();
					PumpUntil(() => states.Count > 0, 100000);

					CollectionAssert.AreEqual(new[] { EngineConnectionStatus.Connected }, states);
					EngineConnectionController connection = engines.ActiveEngine.Connection;
					Assert.IsTrue(connection.IsConnected);
					Assert.AreSame(engines.ActiveEngine, host.Engine);
					Assert.AreEqual("engine", connection.ProcessName);
					Process engineProcess = Process.GetProcessById(connection.ProcessID);

					// A resync of a scene recreates the editor camera in the engine and keeps its
					// transform; the engine answers the synchronization.
					Scene scene = Scene.CreateScene();
					var lampType = new EntityType("ZLamp");
					lampType.SupportedTypes.Add("ZLamp");
					scene.AddChild(Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?ZLamp.class].entitytype"), lampType, "Lamp"));
					var cameraTransform = new Matrix43(1, 2, 3);
					engines.Camera.DefaultCameraWorldTransform = cameraTransform;
					bool synchronized = false;
					engines.SceneSynchronizedComplete += engine => synchronized = true;
					using (new ResyncManager(engines, new ResourceID("[assembly:/scenes/test.entity].entitytemplate"), scene, new List<ulong>(), null))
					{
						PumpUntil(() => synchronized, 20000);
						Assert.IsTrue(synchronized);
						Assert.AreEqual(cameraTransform, engines.ActiveEngine.Scene.GetObjectToWorldMatrices(new[] { EngineControllerUtil.DEFAULT_CAMERA_ENTITYID })[0]);
					}

					Assert.IsTrue(engines.Connection.Disconnect());
					PumpUntil(() => states.Count > 1, 20000);
					CollectionAssert.AreEqual(new[] { EngineConnectionStatus.Connected, EngineConnectionStatus.NotConnected }, states);
					Assert.IsTrue(engineProcess.WaitForExit(10000), "the engine quits");
				}
				finally
				{
					engines.Dispose();
					RemoteCallManager.SetMainDispatcher(oldDispatcher);
					SafeAsyncOperationManager.Synchronizer = oldSynchronizer;
				}
			}
		}
	}
}
