/*
 * Tests saving and loading flight recordings, how recorded times survive a change of culture,
 * breakpoints across new recordings, repeated situation groups and the tree selection in the
 * flight recorder window. InstanceCharacters and InstanceSituations are shared. Reset replaces the
 * shared instance with a new one while the old object keeps its nodes. The tests therefore reset
 * before recording and read their results from the object they still hold.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.ToolsBase.View.AIDebugger;

namespace Tests.AIDebuggerView
{
	[TestFixture]
	public class EventSequenceTests
	{
		/// <summary>
		/// Records two blocks of an actor (the first ends successfully, the second fails), saves the
		/// recording as an .ailog and loads it into a fresh sequence.
		/// </summary>
		[Test]
		public void ActorItems_SaveAndLoadKeepTracksTimesAndErrors()
		{
			// A GUID in the file name keeps concurrent runs from sharing a recording file.
			string path = Path.Combine(Path.GetTempPath(), "flight_" + Guid.NewGuid().ToString("N") + ".ailog");
			EventSequence.InstanceCharacters.Reset();
			var actor = new ER64(42, "Guard");
			EventSequence recording = EventSequence.InstanceCharacters;
			// Each AddActorItem starts an item on the actor's Behavior track; Shoot starting at
			// 3.0 ends Patrol there, so Patrol is 3.0 − 1.0 = 2.0 long.
			recording.AddActorItem(actor, "Guard", "", "Behavior", "Patrol", 1.0, "1.0", ER64.Null);
			recording.AddActorItem(actor, "Guard", "", "Behavior", "Shoot", 3.0, "3.0", ER64.Null);
			// Ending at 3.5 with false marks Shoot as failed and gives it a length of 0.5.
			recording.EndActorItem(actor, "Behavior", 3.5, false, "3.5");
			recording.Save(path);

			recording.Reset();
			EventSequence loaded = EventSequence.InstanceCharacters;
			// Reset made InstanceCharacters a new sequence, so the recording is loaded into an
			// empty one.
			Assert.AreNotSame(recording, loaded);
			try
			{
				loaded.Load(path);
			}
			finally
			{
				// The file is deleted and the sequence reset even if loading throws; the loaded
				// object stays readable for the checks below.
				File.Delete(path);
				loaded.Reset();
			}

			// The loaded sequence nests one group, then the actor group, then that group's single
			// track.
			ISequenceNode actorGroup = loaded.SubNodes.Single().SubNodes.Single();
			Assert.AreEqual("Guard", actorGroup.Name);
			var items = ((ITrack)actorGroup.SubNodes.Single()).Items.Cast<EventTrackItem>().ToArray();
			CollectionAssert.AreEqual(new[] { "Patrol", "Shoot" }, items.Select(i => i.DisplayText));
			CollectionAssert.AreEqual(new[] { 1.0, 3.0 }, items.Select(i => i.Start));
			Assert.AreEqual(2.0, items[0].Length, 1e-9);
			Assert.AreEqual(0.5, items[1].Length, 1e-9);
			CollectionAssert.AreEqual(new[] { false, true }, items.Select(i => i.ErrorItem));
		}

		/// <summary>
		/// A recording saved on a machine whose numbers use a decimal comma is opened on one that
		/// uses a decimal point.
		/// </summary>
		[Test]
		public void SaveAndLoadUnderOtherCultures_KeepsTimes()
		{
			string path = Path.Combine(Path.GetTempPath(), "flight_" + Guid.NewGuid().ToString("N") + ".ailog");
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			EventSequence loaded;
			try
			{
				// Under de-DE, 1.5 is formatted as 1,5; the test expects the file to read back
				// correctly under en-US all the same.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				EventSequence.InstanceCharacters.Reset();
				var actor = new ER64(42, "Guard");
				EventSequence recording = EventSequence.InstanceCharacters;
				recording.AddActorItem(actor, "Guard", "", "Behavior", "Patrol", 1.5, "1.5", ER64.Null);
				recording.EndActorItem(actor, "Behavior", 2.25, true, "2.25");
				recording.Save(path);

				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
				recording.Reset();
				loaded = EventSequence.InstanceCharacters;
				loaded.Load(path);
				loaded.Reset();
			}
			finally
			{
				// The original culture is restored even if a step throws, so later tests run under
				// it.
				Thread.CurrentThread.CurrentCulture = culture;
				File.Delete(path);
			}

			// The play length equals the end time of 2.25, and the item runs from 1.5 for 0.75.
			Assert.AreEqual(2.25, loaded.PlayLength, 1e-9);
			var item = (EventTrackItem)((ITrack)loaded.SubNodes.Single().SubNodes.Single().SubNodes.Single()).Items.Single();
			Assert.AreEqual(1.5, item.Start, 1e-9);
			Assert.AreEqual(0.75, item.Length, 1e-9);
		}

		/// <summary>
		/// A breakpoint set on an actor's track is set again on that track when a new recording
		/// empties both timelines, as the flight recorder does when recording starts.
		/// </summary>
		[Test]
		public void NewRecording_KeepsTheTracksBreakpoints()
		{
			EventSequence.InstanceSituations.Reset();
			EventSequence.InstanceCharacters.Reset();
			var actor = new ER64(42, "Guard");
			EventTrackItem item = EventSequence.InstanceCharacters.AddActorItem(actor, "Guard", "", "Behavior", "Patrol", 1.0, "1.0", ER64.Null);
			((EventTrack)item.Track).AddBreakpoint(new TrackBreakpoint { Condition = "Shoot", Check = BreakpointCheck.BC_ITEM, Operation = BreakpointOperation.BO_PAUSE });

			// These two resets are what starting a new recording does; the breakpoint on the Guard
			// track must survive them.
			EventSequence.InstanceSituations.Reset();
			EventSequence.InstanceCharacters.Reset();
			// The track of this new item is the one whose breakpoint is checked below.
			item = EventSequence.InstanceCharacters.AddActorItem(actor, "Guard", "", "Behavior", "Patrol", 1.0, "1.0", ER64.Null);
			EventSequence.InstanceCharacters.Reset();

			TrackBreakpoint breakpoint = ((EventTrack)item.Track).Breakpoint;
			Assert.IsNotNull(breakpoint);
			Assert.AreEqual("Shoot", breakpoint.Condition);
		}

		/// <summary>
		/// The game begins and ends a situation of the same name twice; each end closes the
		/// situation begun last.
		/// </summary>
		[Test]
		public void TrackGroupEnd_EndsTheSituationBegunAgain()
		{
			EventSequence.InstanceCharacters.Reset();
			using (new AIFlightRecorderWindow())
			{
				EventSequence sequence = EventSequence.InstanceCharacters;
				sequence.TrackGroupBegin("Ambush");
				sequence.TrackGroupEnd("Ambush");
				// The second begin opens a new group of the same name; the end that follows must
				// close it rather than the first, leaving both inactive.
				sequence.TrackGroupBegin("Ambush");
				sequence.TrackGroupEnd("Ambush");
				sequence.Reset();

				CollectionAssert.AreEqual(new[] { false, false }, sequence.SubNodes.Cast<TrackGroup>().Select(g => g.Active));
			}
		}

		/// <summary>
		/// The user shows the second of two evaluated trees, then evaluates an actor that runs a
		/// single tree.
		/// </summary>
		[Test]
		public void EvaluatingFewerTreesAfterPickingALaterOne_ShowsTheFirst()
		{
			var a = new ResourceID("[assembly:/ai/a.aibt].pc_aibt");
			var b = new ResourceID("[assembly:/ai/b.aibt].pc_aibt");
			using (var window = new AIFlightRecorderWindow())
			{
				// The method's first parameter is an array; mapType is its element type, and
				// instances of it are built through reflection.
				MethodInfo set = typeof(AIFlightRecorderWindow).GetMethod("SetEvaluatedBehaviorTreeData");
				Type mapType = set.GetParameters()[0].ParameterType.GetElementType();
				// Wraps one map, listing the given tree files in SourceFiles, in a one-element
				// array.
				Func<ResourceID[], Array> maps = files =>
				{
					object map = Activator.CreateInstance(mapType);
					((List<ResourceID>)mapType.GetField("SourceFiles").GetValue(map)).AddRange(files);
					Array array = Array.CreateInstance(mapType, 1);
					array.SetValue(map, 0);
					return array;
				};
				// The log lists only tree a and has no entries; the same log is passed to both
				// calls.
				var log = new SBehaviorTreeEvaluationLog { m_BehaviorTrees = new List<ResourceID> { a }, m_Entries = new List<SBehaviorTreeEvaluationLogEntry>() };
				// The combo box and the source text box are read as non-public fields by name, so
				// renaming them in the window breaks this test.
				var combo = (ToolStripComboBox)typeof(AIFlightRecorderWindow).GetField("cmbShowTree", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
				var source = (RichTextBox)typeof(AIFlightRecorderWindow).GetField("tbSource", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);

				set.Invoke(window, new object[] { maps(new[] { a, b }), log, new Dictionary<ResourceID, string> { { a, "tree a" }, { b, "tree b" } } });
				// Choosing index 1 shows the source of tree b.
				combo.SelectedIndex = 1;
				Assert.AreEqual("tree b", source.Text);

				// With one tree left, the earlier index 1 is out of range; the window is expected
				// to fall back to index 0 and show tree a.
				set.Invoke(window, new object[] { maps(new[] { a }), log, new Dictionary<ResourceID, string> { { a, "tree a" } } });
				Assert.AreEqual(0, combo.SelectedIndex);
				Assert.AreEqual("tree a", source.Text);
			}
		}
	}
}
