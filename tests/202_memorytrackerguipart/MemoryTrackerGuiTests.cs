using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using memorytracker;
using NUnit.Framework;
using Tests.Editor;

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

		/// <summary>
		/// Runs the game stand-in against the window on PORT and, when it asks for a snapshot,
		/// loads the snapshot the window writes.
		/// </summary>
		private static ProcessState RunGame(int allocations, string snapshot)
		{
			using (Process game = Start("game.exe", "-port " + PORT + " -allocations " + allocations + (snapshot == null ? "" : " -snapshot \"" + snapshot + "\"")))
				Assert.IsTrue(game.WaitForExit(60000) && game.ExitCode == 0, "The game stand-in failed.");
			if (snapshot == null)
				return null;
			for (int i = 0; i < 300 && !File.Exists(snapshot + ".mtsnapshot.gz"); ++i)
				Thread.Sleep(100);
			Thread.Sleep(1000);
			return DiskStorage.LoadProcessStateFrom(snapshot + ".mtsnapshot.gz");
		}

		[Test]
		public void TrackerWindowReceivesTheGameStreamAndSavesTheRequestedSnapshot()
		{
			string snapshot = Path.Combine(Path.GetTempPath(), "memorytrackergui-" + Guid.NewGuid().ToString("N"));
			using (Process tracker = Start("memorytrackerguipart.exe", "-p " + PORT))
			{
				try
				{
					ProcessState state = RunGame(150, snapshot);
					Assert.IsFalse(tracker.HasExited, "The tracker window closed.");
					Assert.AreEqual(100, state.AllocationMap.Count);
					Assert.AreEqual("System", state.Pools.Single().Name);
					Assert.AreEqual("Loaded", state.AppState["StreamingState"]);
				}
				finally
				{
					if (!tracker.HasExited)
						tracker.Kill();
					File.Delete(snapshot + ".mtsnapshot.gz");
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
					RunGame(150, snapshot + "150");
					ProcessState second = RunGame(240, snapshot + "240");
					Assert.IsFalse(tracker.HasExited, "The tracker window closed.");
					Assert.AreEqual(160, second.AllocationMap.Count);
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

		/// <summary>
		/// A game against a window started with a snapshot (README's start) has the window to
		/// itself, as a second game has: the game's events went into the loaded snapshot's pool,
		/// whose history has no pool info, and the window ended at the game's first commit.
		/// </summary>
		[Test]
		public void GameAgainstAWindowOpenedOnASnapshotGetsAWholeSnapshotOfItsOwn()
		{
			string snapshot = Path.Combine(Path.GetTempPath(), "memorytrackergui-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (Process tracker = Start("memorytrackerguipart.exe", "-p " + PORT))
				{
					RunGame(120, snapshot + "120");
					if (!tracker.HasExited)
						tracker.Kill();
				}
				using (Process tracker = Start("memorytrackerguipart.exe", "-p " + PORT + " \"" + snapshot + "120.mtsnapshot.gz\""))
				{
					Thread.Sleep(3000);
					ProcessState state = RunGame(45, snapshot + "45");
					bool closed = tracker.HasExited;
					if (!closed)
						tracker.Kill();
					Assert.IsFalse(closed, "The tracker window closed.");
					Assert.AreEqual(30, state.AllocationMap.Count);
				}
			}
			finally
			{
				File.Delete(snapshot + "120.mtsnapshot.gz");
				File.Delete(snapshot + "45.mtsnapshot.gz");
			}
		}

		/// <summary>
		/// Commands > Save Snapshot with Allocation History... after a game (XTest: a click on the
		/// menu, the file name typed in the dialog) writes a snapshot that a window started with it
		/// opens (plain frees were saved with an empty stack that loading could not find). The
		/// window opens at (22, 22) on Xvfb with no window manager, so Commands is at (80, 36).
		/// </summary>
		[Test]
		public void SnapshotSavedWithAllocationHistoryOpensInAWindowStartedWithIt()
		{
			string snapshot = "/tmp/mthistory" + Guid.NewGuid().ToString("N");
			try
			{
				using (Process tracker = Start("memorytrackerguipart.exe", "-p " + PORT))
				{
					RunGame(150, null);
					Thread.Sleep(2000);
					IntPtr display = EditorTests.XOpenDisplay(null);
					EditorTests.ClickAt(display, 80, 36, 1);
					Thread.Sleep(1000);
					EditorTests.PressKeys(display, new[] { "Down", "Down", "Return" });
					Thread.Sleep(2000);
					var names = new Dictionary<char, string> { { '/', "slash" } };
					EditorTests.PressKeys(display, snapshot.Select(c => names.ContainsKey(c) ? names[c] : c.ToString()).Concat(new[] { "Return" }));
					EditorTests.XCloseDisplay(display);
					for (int i = 0; i < 100 && !File.Exists(snapshot + ".mtsnapshot.gz"); ++i)
						Thread.Sleep(100);
					Thread.Sleep(1000);
					if (!tracker.HasExited)
						tracker.Kill();
				}
				using (Process tracker = Start("memorytrackerguipart.exe", "-p " + PORT + " " + snapshot + ".mtsnapshot.gz"))
				{
					Thread.Sleep(4000);
					bool closed = tracker.HasExited;
					if (!closed)
						tracker.Kill();
					Assert.IsFalse(closed, "The window started with the snapshot closed.");
				}
				ProcessState state = DiskStorage.LoadProcessStateFrom(snapshot + ".mtsnapshot.gz");
				Assert.AreEqual(100, state.AllocationMap.Count);
				Assert.AreEqual(2, state.PoolAllocationHistories.Single().NamedMarkerCount);
			}
			finally
			{
				File.Delete(snapshot + ".mtsnapshot.gz");
			}
		}

		/// <summary>
		/// Runs memorytrackerguipart.exe's Main here (on PORT) and calls <paramref name="tick"/>
		/// every half second with its window and processor until the window is closed.
		/// </summary>
		private static void RunWindow(Action<Form, IProcessor> tick)
		{
			Assembly program = Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "memorytrackerguipart.exe"));
			using (var timer = new System.Windows.Forms.Timer { Interval = 500 })
			{
				timer.Tick += (sender, e) =>
				{
					Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "MemoryTracker");
					if (form != null)
						tick(form, ((Server)form.GetType().GetField("server", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Processor);
				};
				timer.Start();
				program.EntryPoint.Invoke(null, new object[] { new[] { "-p", PORT.ToString() } });
			}
		}

		private static void ClickOnTab(IntPtr display, Form form, string name)
		{
			var tabs = (TabControl)form.Controls.Find("tabControl1", true).Single();
			Rectangle tab = tabs.GetTabRect(tabs.TabPages.IndexOfKey(name));
			Point at = tabs.PointToScreen(new Point(tab.X + tab.Width / 2, tab.Y + tab.Height / 2));
			EditorTests.ClickAt(display, at.X, at.Y, 1);
		}

		/// <summary>
		/// The point of named marker <paramref name="index"/>'s label on the time line, which shows
		/// 16 events a column from its left border (50) and has the marker labels between 15 and 30.
		/// </summary>
		private static Point MarkerLabel(Form form, IProcessor processor, int index)
		{
			Control timeLine = form.Controls.Find("timeLine", true).Single();
			return timeLine.PointToScreen(new Point(50 + processor.GetHistory(0).GetNamedMarker(index).Key / 16 + 3, 22));
		}

		/// <summary>
		/// Alt+click (XTest) on a named marker of the Allocation History tab makes the Memory tree
		/// show the allocations live at that marker, and on the last marker those live at the end:
		/// 1500 allocations, every third freed, "Half loaded" after 750 of them.
		/// </summary>
		[Test, Apartment(ApartmentState.STA)]
		public void AltClickOnAMarkerShowsTheAllocationsLiveThereInTheMemoryTree()
		{
			IntPtr display = EditorTests.XOpenDisplay(null);
			Process game = null;
			int step = 0;
			Point marker = Point.Empty;
			uint alt = EditorTests.XKeysymToKeycode(display, EditorTests.XStringToKeysym("Alt_L"));
			bool altHeld = false;
			var stopwatch = Stopwatch.StartNew();
			RunWindow((form, processor) =>
			{
				if (altHeld)
				{
					// Let go in a tick of its own, while the window is open to take it: Mono
					// keeps the key down for every later window of this process otherwise.
					EditorTests.XTestFakeKeyEvent(display, alt, false, UIntPtr.Zero);
					EditorTests.XFlush(display);
					altHeld = false;
				}
				else if (step == 0)
				{
					game = Start("game.exe", "-port " + PORT + " -allocations 1500");
					step = 1;
				}
				else if (step == 1 && game.HasExited && processor.Pools.Count == 1 && processor.GetHistory(0).NamedMarkerCount == 2)
				{
					ClickOnTab(display, form, "tabAllocHistory");
					step = 2;
				}
				else if (step == 2 || (step == 4 && processor.Model.Root.Count == 500))
				{
					// The pointer first, so the time line has the focus when Alt is pressed.
					marker = MarkerLabel(form, processor, step / 4);
					EditorTests.XTestFakeMotionEvent(display, -1, marker.X, marker.Y, UIntPtr.Zero);
					EditorTests.XFlush(display);
					step++;
				}
				else if (step == 3 || step == 5)
				{
					// Alt is let go a tick later (above): the window reads it as it handles the click.
					EditorTests.XTestFakeKeyEvent(display, alt, true, UIntPtr.Zero);
					EditorTests.ClickAt(display, marker.X, marker.Y, 1);
					altHeld = true;
					step++;
				}
				else if (step == 6 && processor.Model.Root.Count == 1000)
					step = 7;
				if (!altHeld && (step == 7 || stopwatch.Elapsed > TimeSpan.FromSeconds(60)))
					form.Close();
			});
			EditorTests.XCloseDisplay(display);
			Assert.Greater(step, 4, "The tree did not show the 500 allocations live at \"Half loaded\"");
			Assert.AreEqual(7, step, "The tree did not show the 1000 allocations live at \"Scene loaded\"");
		}

		/// <summary>
		/// A filter typed in the Allocation History tab before any game (Max size 256, Return) holds
		/// for the game that comes after it: a click on "Half loaded" lists the 30 allocations of at
		/// most 256 bytes live there (of 50; 150 allocations of 64..1024 bytes, every third freed).
		/// The filter's re-selection ran on the empty time line and ended the window.
		/// </summary>
		[Test, Apartment(ApartmentState.STA)]
		public void FilterSetBeforeAnyGameHoldsForTheGameThatComesAfterIt()
		{
			IntPtr display = EditorTests.XOpenDisplay(null);
			Process game = null;
			int step = 0;
			var stopwatch = Stopwatch.StartNew();
			RunWindow((form, processor) =>
			{
				if (step == 0)
				{
					ClickOnTab(display, form, "tabAllocHistory");
					step = 1;
				}
				else if (step == 1)
				{
					// The box lies beyond a 640x480 screen (xvfb-run's), so it gets the focus here.
					form.Controls.Find("textBoxMaxSize", true).Single().Focus();
					step = 2;
				}
				else if (step == 2)
				{
					EditorTests.PressKeys(display, new[] { "End", "BackSpace", "2", "5", "6", "Return" });
					step = 3;
				}
				else if (step == 3)
				{
					game = Start("game.exe", "-port " + PORT + " -allocations 150");
					step = 4;
				}
				else if (step == 4 && game.HasExited && processor.Pools.Count == 1 && processor.GetHistory(0).NamedMarkerCount == 2)
				{
					Point marker = MarkerLabel(form, processor, 0);
					EditorTests.ClickAt(display, marker.X, marker.Y, 1);
					step = 5;
				}
				else if (step == 5)
				{
					object view = form.GetType().GetField("memoryStateView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
					var listed = (IEnumerable<KeyValuePair<ulong, int>>)view.GetType().GetField("eventIndices", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
					if (listed != null && listed.Count() == 30)
						step = 6;
				}
				if (step == 6 || stopwatch.Elapsed > TimeSpan.FromSeconds(60))
					form.Close();
			});
			EditorTests.XCloseDisplay(display);
			Assert.AreEqual(6, step, "The Allocation History did not list the 30 allocations of at most 256 bytes live at \"Half loaded\"");
		}
	}
}
