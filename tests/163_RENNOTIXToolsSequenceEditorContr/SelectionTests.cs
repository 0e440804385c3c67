using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.ToolsBase.View.AIDebugger;
using SequenceSelection = RENNOTIX.Tools.SequenceEditorControl.Selection;

namespace Tests.SequenceEditorControl
{
	[TestFixture]
	public class SelectionTests
	{
		/// <summary>
		/// The selection holds one kind at a time, and nodes only under one parent; the tracks and
		/// items are those of the AI flight recorder's sequence.
		/// </summary>
		[Test]
		public void Selection_KeepsOneKindAndNodesOfOneParent()
		{
			EventSequence.InstanceCharacters.Reset();
			EventSequence sequence = EventSequence.InstanceCharacters;
			var guard = new ER64(1, "Guard");
			var sniper = new ER64(2, "Sniper");
			EventTrackItem patrol = sequence.AddActorItem(guard, "Guard", "", "Behavior", "Patrol", 1.0, "1.0", ER64.Null);
			EventTrackItem aim = sequence.AddActorItem(sniper, "Sniper", "", "Behavior", "Aim", 1.0, "1.0", ER64.Null);
			ISequenceNode guardGroup = sequence.GetCurrentActorTrack(guard, false);
			ISequenceNode sniperGroup = sequence.GetCurrentActorTrack(sniper, false);
			ISequenceNode guardTrack = guardGroup.SubNodes.Single();
			sequence.Reset();

			var selection = new SequenceSelection();
			int changes = 0;
			selection.Changed += items => changes++;

			selection.Set(guardGroup);
			selection.Add(sniperGroup);
			selection.Add(guardTrack);
			selection.Add(patrol);
			Assert.AreEqual(SelectionType.Node, selection.Type);
			CollectionAssert.AreEqual(new object[] { guardGroup, sniperGroup }, selection.Items);

			selection.Set(patrol);
			selection.Add(aim);
			selection.Add(patrol);
			selection.Add(sniperGroup);
			Assert.AreEqual(SelectionType.Item, selection.Type);
			CollectionAssert.AreEqual(new object[] { patrol, aim }, selection.Items);
			Assert.AreEqual(8, changes);
		}
	}
}
