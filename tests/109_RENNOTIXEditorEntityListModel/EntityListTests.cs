/*
 * Checks how entity list items record an entity's scene and storing file, and how EntityListUtil
 * groups items by document. A scene is attached to a town file, and a house with a lamp is moved
 * into a brick file. Items built from a live entity take their names and files from it. Items
 * built from stored fields can name entities that are missing or that belong to another document.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using Tests.EditorModel;

namespace Tests.EntityListModel
{
	[TestFixture]
	public class EntityListTests
	{
		[Test]
		public void ItemsOfAPlacedEntityLeadBackToItInItsDocumentOnly()
		{
			// The test body is run through ProjectDomain.Run rather than called directly.
			ProjectDomain.Run(DocumentBody);
		}

		static void DocumentBody()
		{
			Scene scene = Scene.CreateScene();
			var town = new ResourceID("assembly:/town.entity");
			EntityFile.AttachFileTo(scene, town);
			Entity house = SceneModelTests.AddLamp(scene, "House");
			Entity lamp = SceneModelTests.AddLamp(house, "Lamp");
			var brick = EntityFile.CreateNewBrickFile(new ResourceID("assembly:/street.brick"));
			// Making the house a root of the brick is what gives the lamp the brick as its storing
			// file.
			brick.AddRootEntities(new[] { house });

			var item = new EntityListItem(lamp);
			// The arguments are ID, path, type, scene file, storing file, comments, errors and
			// entity. This item names an entity the scene does not have.
			var gone = new EntityListItem(new EntityID("gone"), "House\\Gone", ResourceID.Empty, town, town, "", "", null);
			// The non-empty error text makes HasErrors true, and the scene file points to a
			// different document.
			var elsewhere = new EntityListItem(lamp.ID, "Lamp", ResourceID.Empty, new ResourceID("assembly:/other.entity"), town, "", "bad", null);
			var items = new[] { item, gone, elsewhere };

			Assert.AreEqual("Lamp", item.EntityName);
			Assert.AreEqual(town, item.SceneResourceID);
			Assert.AreEqual(brick.ResourceID, item.StoredInResourceID);
			Assert.IsFalse(item.HasErrors);
			Assert.IsTrue(elsewhere.HasErrors);
			// Main documents are the distinct scene files of the items, and referenced documents
			// add the storing files, with duplicates collapsed.
			CollectionAssert.AreEquivalent(new[] { town, new ResourceID("assembly:/other.entity") }, EntityListUtil.GetMainDocumentResourceIDsFromItems(items).ToList());
			CollectionAssert.AreEquivalent(new[] { town, brick.ResourceID, new ResourceID("assembly:/other.entity") }, EntityListUtil.GetReferencedDocumentResourceIDsFromItems(items).ToList());
			// Items are matched to a document by their scene file, so the item from the other
			// document is left out.
			CollectionAssert.AreEqual(new[] { item, gone }, EntityListUtil.GetItemsInDocument(items, town).ToList());
			// Only the lamp resolves to a live entity; the missing entity yields nothing.
			CollectionAssert.AreEqual(new[] { lamp }, EntityListUtil.GetEntitiesInDocument(items, new Document(scene, town)).ToList());
		}

		/// <summary>
		/// A minimal document over a scene for the lookup above. Its events have empty accessors,
		/// so handlers are dropped.
		/// </summary>
		class Document : IEntityDocument
		{
			public Document(Scene scene, ResourceID resource)
			{
				SceneEntity = scene;
				MainResource = resource;
			}

			public G2DocumentType DocumentType { get; set; }
			public Scene SceneEntity { get; private set; }
			public IEnumerable<Entity> RootEntities { get { return SceneEntity.Children; } }
			public ResourceID MainResource { get; private set; }
			public event TransactionDelegate RootTransactionBegun { add { } remove { } }
			public event TransactionDelegate RootTransactionEnded { add { } remove { } }
			public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
		}
	}
}
