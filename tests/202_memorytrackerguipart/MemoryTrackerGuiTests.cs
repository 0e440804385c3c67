using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using memorytracker;
using NUnit.Framework;

namespace Tests.MemoryTrackerGui
{
	/// <summary>
	/// memorytrackerguipart.exe (its window under Xvfb) receiving the game stand-in's stream; the
	/// game asks the tracker for a snapshot at the end, which shows what the tracker received.
	/// </summary>
	[TestFixture, NonParallelizable]
	public class MemoryTrackerGuiTests
	{
		private const int PORT = 15481;

		private static Process Start(string exe, string arguments)
		{
			var start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestContext.CurrentContext.TestDirectory, exe) + "\" " + arguments) { UseShellExecute = false };
			return Process.Start(start);
		}

		[Test]
		public void TrackerWindowReceivesTheGameStreamAndSavesTheRequestedSnapshot()
		{
			string snapshot = Path.Combine(Path.GetTempPath(), "memorytrackergui-" + Guid.NewGuid().ToString("N"));
			string savedSnapshot = snapshot + ".mtsnapshot.gz";
			using (Process tracker = Start("memorytrackerguipart.exe", "-p " + PORT))
			{
				try
				{
					using (Process game = Start("game.exe", "-port " + PORT + " -allocations 150 -snapshot \"" + snapshot + "\""))
					{
						Assert.IsTrue(game.WaitForExit(60000), "The game stand-in did not finish.");
						Assert.AreEqual(0, game.ExitCode, "The game found no tracker.");
					}
					for (int i = 0; i < 300 && !File.Exists(savedSnapshot); ++i)
						Thread.Sleep(100);
					Thread.Sleep(1000);
					Assert.IsFalse(tracker.HasExited, "The tracker window closed.");

					ProcessState state = DiskStorage.LoadProcessStateFrom(savedSnapshot);
					Assert.AreEqual(100, state.AllocationMap.Count);
					Assert.AreEqual("System", state.Pools.Single().Name);
					Assert.AreEqual("Loaded", state.AppState["StreamingState"]);
				}
				finally
				{
					if (!tracker.HasExited)
						tracker.Kill();
					File.Delete(savedSnapshot);
				}
			}
		}

		[Test]
		public void SecondGameAgainstTheOpenTrackerWindowGetsAWholeSnapshotOfItsOwn()
		{
			string snapshot = Path.Combine(Path.GetTempPath(), "memorytrackergui-" + Guid.NewGuid().ToString("N"));
			using (Process tracker = Start("memorytrackerguipart.exe", "-p " + PORT))
			{
				try
				{
					// The window's "Allow reset" is ticked as it starts: the second game resets the state.
					foreach (int allocations in new[] { 150, 240 })
						using (Process game = Start("game.exe", "-port " + PORT + " -allocations " + allocations + " -snapshot \"" + snapshot + allocations + "\""))
							Assert.IsTrue(game.WaitForExit(60000) && game.ExitCode == 0, "The game stand-in failed.");
					for (int i = 0; i < 300 && !File.Exists(snapshot + "240.mtsnapshot.gz"); ++i)
						Thread.Sleep(100);
					Thread.Sleep(1000);
					Assert.IsFalse(tracker.HasExited, "The tracker window closed.");
					Assert.AreEqual(160, DiskStorage.LoadProcessStateFrom(snapshot + "240.mtsnapshot.gz").AllocationMap.Count);
				}
				finally
				{
					if (!tracker.HasExited)
						tracker.Kill();
					File.Delete(snapshot + "150.mtsnapshot.gz");
					File.Delete(snapshot + "240.mtsnapshot.gz");
				}
			}
		}
	}
}
