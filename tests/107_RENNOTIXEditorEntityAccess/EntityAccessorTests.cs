/*
 * Checks that the shared accessor manager registers the name and attribute accessors, and what
 * they return for a lamp entity with attribute overrides.
 */
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.EntityAccess;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EntityAccess
{
	[TestFixture]
	public class EntityAccessorTests
	{
		[Test]
		public void RegisteredAccessors_ReadAnEntitysNameAndAttributes()
		{
			Scene scene = Scene.CreateScene();
			Entity lamp = Tests.EditorModel.SceneModelTests.AddLamp(scene, "Lamp");
			lamp.EntityData.AttributeOverrides.Add("Hidden", "True");
			// The expected text writes a True value as the bare name, a null value as empty
			// parentheses and other values as quoted strings.
			lamp.EntityData.AttributeOverrides.Add("Group", null);
			lamp.EntityData.AttributeOverrides.Add("Tag", "red");

			var manager = EntityAccessorManager.Instance;
			CollectionAssert.IsSubsetOf(new[] { "(Name)", "(Attributes)" }, manager.Accessors.Select(a => a.Name).ToList());

			IEntityAccessor name, attributes;
			Assert.IsTrue(manager.TryGetAccessor("(Name)", out name));
			// The name accessor exposes exactly one field, and reading it gives the entity's name.
			Assert.AreEqual("Lamp", name.GetValue(lamp, name.GetFields(lamp).Single().Name));
			Assert.IsTrue(manager.TryGetAccessor("(Attributes)", out attributes));
			Assert.AreEqual("Hidden Group() Tag(\"red\")", attributes.GetValue(lamp, "(attributes)"));
			// An unregistered name returns false rather than throwing.
			Assert.IsFalse(manager.TryGetAccessor("(Missing)", out name));
		}
	}
}
