/*
 * Writes brick files from scene entities and loads them back through EntityFile, each body inside
 * ProjectDomain so that "assembly:/" resolves into the temporary project. The checks cover names,
 * ids, children and pin connections after the round trip, parent ids that are not written out, and
 * the load exceptions for missing or unknown files.
 */
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EditorModel
{
	/// <summary>
	/// Each body reads ProjectDomain.Project, so it must run inside ProjectDomain.Run.
	/// </summary>
	[TestFixture]
	public class EntityFileTests
	{
		[Test]
		public void ABrickWrittenOutLoadsBackWithItsEntitiesAndConnections()
		{
			ProjectDomain.Run(RoundTripBody);
		}

		static void RoundTripBody()
		{
			Scene scene = Scene.CreateScene();
			// Bulb is a child of Lamp, so the file holds one root with one child.
			Entity lamp = SceneModelTests.AddLamp(scene, "Lamp");
			Entity bulb = SceneModelTests.AddLamp(lamp, "Bulb");
			// The connection goes from the child to its own parent, so both ends are inside the
			// file.
			bulb.AddPinConnections(new[] { new PinConnection(bulb.ID, "Level", lamp.ID, "TurnOn") });
			var resource = new ResourceID("assembly:/room.brick");
			BrickFile brick = EntityFile.CreateNewBrickFile(resource);
			brick.AddRootEntities(new[] { lamp });
			// The "assembly" protocol maps to the project's assembly folder, so this is where the
			// resource is loaded from.
			File.WriteAllText(Path.Combine(ProjectDomain.Project, "assembly", "room.brick"), brick.XmlText);

			ReadingContext loaded = null;
			// The cause of a load failure is its inner exception, and that is what the failure
			// message shows.
			try { loaded = EntityFile.LoadFile(resource); } catch (System.Exception ex) { Assert.Fail(ex.InnerException.ToString()); }

			Assert.IsInstanceOf<BrickFile>(loaded.GetEntityFile());
			Assert.AreEqual(resource, loaded.GetEntityFile().ResourceID);
			EntityData root = loaded.TopLevelEntities.Single();
			Assert.AreEqual("Lamp", root.Name);
			Assert.AreEqual(lamp.ID, root.ID);
			EntityData child = root.Children.Single();
			Assert.AreEqual("Bulb", child.Name);
			// The pin connection comes back with the parent's id as its target.
			Assert.AreEqual(lamp.ID, child.PinConnections.Single().ToEntity);
		}

		[Test]
		public void WritingAFileKeepsEntitiesInTheUnresolvedFolder()
		{
			ProjectDomain.Run(UnresolvedBody);
		}

		static void UnresolvedBody()
		{
			Scene scene = Scene.CreateScene();
			Entity lost = SceneModelTests.AddLamp(scene, "Lost");
			// As for an entity whose parent was not found on loading.
			lost.EntityData.ParentId = EntitySceneData.UNRESOLVED_FOLDER_ENTITY_ID;
			BrickFile brick = EntityFile.CreateNewBrickFile(new ResourceID("assembly:/lost.brick"));
			brick.AddRootEntities(new[] { lost });

			// The placeholder parent is not written into the XML.
			StringAssert.DoesNotContain("UNRESOLVED_FOLDER", brick.XmlText);
			// Writing does not reset the entity's parent id.
			Assert.AreEqual(EntitySceneData.UNRESOLVED_FOLDER_ENTITY_ID, lost.EntityData.ParentId);
		}

		[Test]
		public void MissingOrUnknownFilesFailWithTheirResource()
		{
			ProjectDomain.Run(FailuresBody);
		}

		static void FailuresBody()
		{
			var missing = new ResourceID("assembly:/missing.brick");
			var unknown = new ResourceID("assembly:/notes.txt");
			// The file exists but has an extension that is not a brick, unlike the missing file.
			File.WriteAllText(Path.Combine(ProjectDomain.Project, "assembly", "notes.txt"), "x");

			// Both cases throw EntityFileLoadException, and for the unknown type the message names
			// the file.
			Assert.Throws<EntityFileLoadException>(() => EntityFile.LoadFile(missing));
			var e = Assert.Throws<EntityFileLoadException>(() => EntityFile.LoadFile(unknown));
			StringAssert.Contains("notes.txt", e.Message);
		}
	}
}
