using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using memorytracker;
using NUnit.Framework;

namespace Tests.MemoryTracker
{
	/// <summary>An object of a type that is no part of a saved state; it notes when it is made.</summary>
	[Serializable]
	public sealed class NotAProcessState : IDeserializationCallback
	{
		public static bool Made;

		public void OnDeserialization(object sender)
		{
			Made = true;
		}
	}

	/// <summary>
	/// The tracker's Server and Processor receiving the stream of the game stand-in
	/// (stubs/MemoryTrackedGame, bin/game.exe).
	/// </summary>
	[TestFixture, NonParallelizable]
	public class MemoryTrackerTests
	{
		private const int PORT = 15471;

		private sealed class Context : IMemoryTrackerContext
		{
			public volatile string Status = string.Empty;
			public void SetTitle(string text) { }
			public void SetStatusMessage(string text) { Status = text; }
			public void SetReceived(int count, ulong bytes) { }
			public void SetAvailableMemory(ulong[] available) { }
			public void SetProcessed(int count) { }
			public void OnDataChange() { }
			public void Reset() { }
			public void SuspendTree(AutoResetEvent evt) { }
			public void ResumeTree(AutoResetEvent evt) { }
			public bool AllowReset { get { return true; } }
			public bool ProcessData { get { return true; } }
			public string RemoteAddress { get { return "127.0.0.1"; } }
			public void SetProcessing(bool p) { }
		}

		private static void RunGame(string arguments)
		{
			var start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestContext.CurrentContext.TestDirectory, "game.exe") + "\" -port " + PORT + " " + arguments) { UseShellExecute = false };
			using (var game = Process.Start(start))
			{
				Assert.IsTrue(game.WaitForExit(60000), "The game stand-in did not finish.");
				Assert.AreEqual(0, game.ExitCode);
			}
		}

		private static void WaitFor(Func<bool> condition)
		{
			var watch = Stopwatch.StartNew();
			while (!condition() && watch.ElapsedMilliseconds < 30000)
				Thread.Sleep(50);
			Assert.IsTrue(condition(), "The tracker did not get there in time.");
		}

		/// <summary>
		/// Runs <paramref name="test"/> with a started Server on PORT that dumps a snapshot into a
		/// folder of its own on every streaming state change.
		/// </summary>
		private static void RunServer(DomainStatistics domains, Action<Server, Context, string> test)
		{
			string dumps = Path.Combine(Path.GetTempPath(), "memorytracker-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dumps);
			var context = new Context();
			var server = new Server(context, domains, PORT,
				new ProcessorStartupOptions { EnableDumpOnStreamingStateChange = true, AutoDumpPath = dumps });
			try
			{
				server.Start();
				test(server, context, dumps);
			}
			finally
			{
				server.Stop();
				Directory.Delete(dumps, true);
			}
		}

		[Test]
		public void ServerTracksTheGameStreamAndDumpsSnapshotsOnStreamingStateChange()
		{
			RunServer(new DomainStatistics(), (server, context, dumps) =>
			{
				RunGame("-allocations 300 -state Loaded");

				// 300 allocations of 64..1024 bytes, every third one freed again.
				string dump = Path.Combine(dumps, "state-Loaded-PC.mtsnapshot.gz");
				WaitFor(() => File.Exists(dump) && server.Processor.Model.Root.Count == 200);
				WaitFor(() => context.Status == "client disconnected");

				var processor = server.Processor;
				Assert.AreEqual("System", processor.Pools.Single().Name);
				Assert.AreEqual("PC", processor.CurrentPlatform);
				Assert.AreEqual("engine.dll!Scene::Load", processor.ResolveAddress(0x7FF600000210));
				Assert.AreEqual("engine.dll+0x500", processor.ResolveAddress(0x7FF600000500));

				// The tree: pool, then code domain (no rules configured: "Other"), then stack frames.
				var root = processor.Model.Root;
				var pool = root.Children.Single();
				Assert.AreEqual("System", pool.Name);
				var domain = pool.Children.Single();
				Assert.AreEqual("Other", domain.Name);
				Assert.AreEqual(root.Size, domain.Size);
				Assert.AreEqual(new[] { "engine.dll!Physics::CreateBody", "engine.dll!Renderer::CreateTexture" },
					domain.Children.Select(child => child.Name).OrderBy(name => name).ToArray());

				ProcessState state = DiskStorage.LoadProcessStateFrom(dump);
				Assert.AreEqual(200, state.AllocationMap.Count);
				Assert.AreEqual(root.Size, (ulong)state.AllocationMap.Values.Sum(a => (long)a.SizeIncludingOverhead));
				Assert.AreEqual("assembly:/Scenes/Level1/level1.entity", state.AppState["SceneResourceID"]);
				Assert.AreEqual("Main Thread", state.ThreadName(1));
				Assert.AreEqual(1, state.loadedResources.Count);

				// Loading the snapshot back gives the same tree, its "All" row counting only the loaded allocations.
				ulong size = root.Size;
				processor.LoadSnapshot(dump);
				WaitFor(() => processor.Model.Root.Count == 200 && processor.Model.Root.Size == size && processor.Model.Root.TotalCount == 200);
			});
		}

		private static string Counts(IMemoryTreeNode node)
		{
			return node.Name + " " + node.Count + " (" + string.Join(", ", node.Children.Select(Counts).OrderBy(text => text)) + ")";
		}

		[Test]
		public void AllocationsSentWithoutAStackLoadBackFromTheSnapshotInTheirOwnPlaces()
		{
			var domains = new DomainStatistics();
			domains.ParseConfiguration(Path.Combine(TestContext.CurrentContext.TestDirectory, "DomainMemoryConfig.txt"));
			RunServer(domains, (server, context, dumps) =>
			{
				// Allocations 0, 100, 200 and 300 without a stack (100 is freed again), then a game that sends no stacks.
				foreach (var game in new[] { new { Arguments = "-allocations 301 -nostack 100", Live = 201ul, Stackless = 3 }, new { Arguments = "-allocations 30 -nostack 1", Live = 20ul, Stackless = 20 } })
				{
					context.Status = string.Empty;
					string state = game.Live.ToString();
					RunGame(game.Arguments + " -state " + state);
					string dump = Path.Combine(dumps, "state-" + state + "-PC.mtsnapshot.gz");
					WaitFor(() => File.Exists(dump) && server.Processor.Model.Root.Count == game.Live && context.Status == "client disconnected");
					string live = Counts(server.Processor.Model.Root);
					StringAssert.Contains("Other " + game.Stackless + " (", live);

					server.Processor.LoadSnapshot(dump);
					WaitFor(() => server.Processor.Model.Root.TotalCount == game.Live);
					Assert.AreEqual(live, Counts(server.Processor.Model.Root), game.Arguments);
				}
			});
		}

		[Test]
		public void ASnapshotSavedOverALargerOneHoldsOnlyTheNewState()
		{
			RunServer(new DomainStatistics(), (server, context, dumps) =>
			{
				// Two games save their snapshot under one name, the second with fewer allocations.
				string snapshot = Path.Combine(dumps, "snapshot");
				foreach (string arguments in new[] { "-allocations 300 -state Big", "-allocations 30 -state Small" })
				{
					context.Status = string.Empty;
					RunGame(arguments + " -snapshot " + snapshot);
					WaitFor(() => context.Status == "client disconnected");
				}

				// The load comes after the saves; the snapshot is then the same as the second game's state dump.
				server.Processor.LoadSnapshot(snapshot + ".mtsnapshot.gz");
				WaitFor(() => server.Processor.Model.Root.TotalCount == 20);
				CollectionAssert.AreEqual(File.ReadAllBytes(Path.Combine(dumps, "state-Small-PC.mtsnapshot.gz")), File.ReadAllBytes(snapshot + ".mtsnapshot.gz"));
			});
		}

		[Test]
		public void TheTreeFollowsEachScopeModeChosenAfterTheStream()
		{
			RunServer(new DomainStatistics(), (server, context, dumps) =>
			{
				RunGame("-allocations 30");
				WaitFor(() => server.Processor.Model.Root.Count == 20 && context.Status == "client disconnected");

				// The allocations, made in the scope of the game's scene, come first under "Resource", then
				// their pool; back without scopes, the pool comes first again.
				server.Processor.SetCategorization(ScopeMode.Raw);
				WaitFor(() => server.Processor.Model.Root.Children.Single().Name == "Resource");
				server.Processor.SetCategorization(ScopeMode.None);
				WaitFor(() => server.Processor.Model.Root.Children.Single().Name == "System");
			});
		}

		[Test]
		public void TheFirstSymbolOfAModuleIsFoundAtItsStart()
		{
			var first = new Symbol(0, 0x10, "first");
			var module = new Module(0x1000, 0x100, "game.exe", null, new System.Collections.Generic.List<Symbol> { first, new Symbol(0x20, 0x10, "second") });

			Assert.AreSame(first, module.FindSymbolByAddress(0x1000));
		}

		[Test]
		public void AStateFileHoldingAnotherTypeIsRefusedBeforeThatTypeIsMade()
		{
			string file = Path.Combine(Path.GetTempPath(), "memorytracker-" + Guid.NewGuid().ToString("N") + ".mtsnapshot");
			using (var stream = File.Create(file))
				new BinaryFormatter().Serialize(stream, new NotAProcessState());
			try
			{
				NotAProcessState.Made = false;
				Assert.Throws<SerializationException>(() => DiskStorage.LoadProcessStateFrom(file));
				Assert.IsFalse(NotAProcessState.Made);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
