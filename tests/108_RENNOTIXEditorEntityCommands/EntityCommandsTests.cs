/*
 * Checks the undoable entity commands: deleting, moving and renaming entities and pasting cut or
 * copied entities from clipboard text. Each test gets a new command context in SetUp, and TearDown
 * destroys it. Undo and Redo therefore act only on the commands of the running test, and pin
 * connections are checked to travel with the entities they join.
 */
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using Tests.EditorModel;

namespace Tests.EntityCommands
{
	[TestFixture]
	public class EntityCommandsTests
	{
		[SetUp]
		public void SetUp()
		{
			// A new context gives each test an empty undo history.
			CommandManager.SetCommandContext(new CommandContext());
		}

		[TearDown]
		public void TearDown()
		{
			CommandManager.DestroyCommandContext();
		}

		[Test]
		public void DeleteTakesTheConnectionsAlongAndUndoRestoresBoth()
		{
			Scene scene = Scene.CreateScene();
			Entity a = SceneModelTests.AddLamp(scene, "A");
			Entity b = SceneModelTests.AddLamp(scene, "B");
			var connection = new PinConnection(a.ID, "Level", b.ID, "TurnOn");
			// The connection is stored on the scene, the common parent of both lamps.
			scene.AddPinConnections(new[] { connection });

			// Deleting an entity also removes the connection that touches it.
			CoreEntityCommands.DeleteEntity(b);
			Assert.IsNull(scene.FindEntity(b.ID));
			CollectionAssert.IsEmpty(scene.PinConnections.ToList());

			CommandManager.Undo();
			// A single undo restores both the entity under its old parent and the connection.
			Assert.AreSame(scene, scene.FindEntity(b.ID).Parent);
			CollectionAssert.AreEqual(new[] { connection }, scene.PinConnections.ToList());

			CommandManager.Redo();
			Assert.IsNull(scene.FindEntity(b.ID));
		}

		[Test]
		public void MoveCarriesConnectionsWithinTheMovedSetAndUndoPutsThemBack()
		{
			Scene scene = Scene.CreateScene();
			Entity group = SceneModelTests.AddLamp(scene, "Group");
			Entity a = SceneModelTests.AddLamp(scene, "A");
			Entity b = SceneModelTests.AddLamp(scene, "B");
			var connection = new PinConnection(a.ID, "Level", b.ID, "TurnOn");
			scene.AddPinConnections(new[] { connection });

			// Both ends move into the group, so their connection moves from the scene's list to
			// the group's.
			CoreEntityCommands.MoveEntities(scene, new[] { a, b }, group);
			Assert.AreSame(group, a.Parent);
			Assert.AreSame(group, b.Parent);
			CollectionAssert.IsEmpty(scene.PinConnections.ToList());
			CollectionAssert.AreEqual(new[] { connection }, group.PinConnections.ToList());

			CommandManager.Undo();
			Assert.AreSame(scene, a.Parent);
			Assert.AreSame(scene, b.Parent);
			CollectionAssert.AreEqual(new[] { connection }, scene.PinConnections.ToList());
			// Undo returns the connection to the scene and leaves the group with none.
			CollectionAssert.IsEmpty(group.PinConnections.ToList());
		}

		[Test]
		public void RenameIsUndoneAndRedone()
		{
			Scene scene = Scene.CreateScene();
			Entity lamp = SceneModelTests.AddLamp(scene, "Lamp");

			CoreEntityCommands.RenameEntity(lamp, "Torch");
			// After the rename the scene finds the same entity by its new name.
			Assert.AreSame(lamp, scene.FindEntityByName("Torch"));

			CommandManager.Undo();
			Assert.AreEqual("Lamp", lamp.Name);
			CommandManager.Redo();
			Assert.AreEqual("Torch", lamp.Name);
		}

		[Test]
		public void CutEntitiesPassTheClipboardTextAndPasteMovesThemUndoably()
		{
			Scene scene = Scene.CreateScene();
			Entity group = SceneModelTests.AddLamp(scene, "Group");
			Entity lamp = SceneModelTests.AddLamp(scene, "Lamp");

			string text = EntityCopyPasteData.Create(new[] { lamp }, CopyMethod.Cut, true).ToString();
			Assert.IsTrue(EntityCopyPasteData.IsValidCopyPasteData(text));
			// A CopyData element with no content is not valid paste data.
			Assert.IsFalse(EntityCopyPasteData.IsValidCopyPasteData("<CopyData/>"));

			// Pasting cut data moves the original entity instance into the group rather than
			// creating a copy, and it can be undone.
			CollectionAssert.AreEqual(new[] { lamp }, EntityCopyPasteData.FromString(text).PasteInto(scene, group).ToList());
			Assert.AreSame(group, lamp.Parent);

			CommandManager.Undo();
			Assert.AreSame(scene, lamp.Parent);
		}

		[Test]
		public void CopiedEntitiesKeepTheirChildrenInTheClipboardText()
		{
			Scene scene = Scene.CreateScene();
			Entity group = SceneModelTests.AddLamp(scene, "Group");
			SceneModelTests.AddLamp(group, "Lamp");

			string text = EntityCopyPasteData.Create(new[] { group }, CopyMethod.Copy, true).ToString();
			// Copied data keeps the group's children in the clipboard text.
			EntityData copied = EntityCopyPasteData.FromString(text).GetEntityDataForStoredEntities(scene).Single();

			Assert.AreEqual("Group", copied.Name);
			CollectionAssert.AreEqual(new[] { "Lamp" }, copied.Children.Select(child => child.Name).ToList());
		}
	}
}
