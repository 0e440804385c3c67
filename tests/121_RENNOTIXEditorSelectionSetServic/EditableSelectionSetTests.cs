/*
 * Checks how an editable selection set follows entities removed from and re-added to the scene.
 * Removing a parent drops the members below it, and re-adding it brings back only those. In these
 * cases the calls return true when membership changed and false otherwise.
 */
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.SelectionSetServices;
using RENNOTIX.Tools.Editor.Model;
using Tests.EditorModel;

namespace Tests.SelectionSetServices
{
	[TestFixture]
	public class EditableSelectionSetTests
	{
		[Test]
		public void DeletingAParentDropsMembersBelowItAndUndeletingBringsOnlyThoseBack()
		{
			Scene scene = Scene.CreateScene();
			Entity house = SceneModelTests.AddLamp(scene, "House");
			Entity lamp = SceneModelTests.AddLamp(house, "Lamp");
			Entity other = SceneModelTests.AddLamp(house, "Other");
			Entity street = SceneModelTests.AddLamp(scene, "Street");
			var set = new EditableSelectionSet(new[] { lamp, street });

			Assert.IsTrue(set.OnEntitiesRemovedFromScene(new[] { house }));
			CollectionAssert.AreEqual(new[] { street }, set.Entities.ToList());
			// Other was never a member, so removing it changes nothing.
			Assert.IsFalse(set.OnEntitiesRemovedFromScene(new[] { other }));

			Assert.IsTrue(set.OnEntitiesAddedToScene(new[] { house }));
			CollectionAssert.AreEquivalent(new[] { street, lamp }, set.Entities.ToList());
			// Adding the same parent again finds nothing left to restore.
			Assert.IsFalse(set.OnEntitiesAddedToScene(new[] { house }));
		}
	}
}
