using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.Exchange;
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
			string path = Path.Combine(Path.GetTempPath(), "flight_" + Guid.NewGuid().ToString("N") + ".ailog");
			EventSequence.InstanceCharacters.Reset();
			var actor = new ER64(42, "Guard");
			EventSequence recording = EventSequence.InstanceCharacters;
			recording.AddActorItem(actor, "Guard", "", "Behavior", "Patrol", 1.0, "1.0", ER64.Null);
			recording.AddActorItem(actor, "Guard", "", "Behavior", "Shoot", 3.0, "3.0", ER64.Null);
			recording.EndActorItem(actor, "Behavior", 3.5, false, "3.5");
			recording.Save(path);

			recording.Reset();
			EventSequence loaded = EventSequence.InstanceCharacters;
			Assert.AreNotSame(recording, loaded);
			try
			{
				loaded.Load(path);
			}
			finally
			{
				File.Delete(path);
				loaded.Reset();
			}

			ISequenceNode actorGroup = loaded.SubNodes.Single().SubNodes.Single();
			Assert.AreEqual("Guard", actorGroup.Name);
			var items = ((ITrack)actorGroup.SubNodes.Single()).Items.Cast<EventTrackItem>().ToArray();
			CollectionAssert.AreEqual(new[] { "Patrol", "Shoot" }, items.Select(i => i.DisplayText));
			CollectionAssert.AreEqual(new[] { 1.0, 3.0 }, items.Select(i => i.Start));
			Assert.AreEqual(2.0, items[0].Length, 1e-9);
			Assert.AreEqual(0.5, items[1].Length, 1e-9);
			CollectionAssert.AreEqual(new[] { false, true }, items.Select(i => i.ErrorItem));
		}
	}
}
