/*
 * Checks the model's naming rules, entity reference helpers and type-info mapping. Names are
 * checked as valid, repaired one character at a time and numbered so that they don't clash,
 * ignoring case. The reference tests check a list value with one entry dropped and how a tracker
 * combines flags per edge. Only the test that needs the resource database runs in its own domain
 * through ProjectDomain.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace Tests.EditorModel
{
	/// <summary>
	/// Only ClashingNamesGetTheNextFreeNumberIgnoringCase runs in a separate domain.
	/// </summary>
	[TestFixture]
	public class ModelRulesTests
	{
		[Test]
		public void InvalidNamesAreMendedCharacterByCharacter()
		{
			Assert.IsTrue(EntityNaming.IsValidName("Door 1_a"));
			// A trailing space makes a name invalid.
			Assert.IsFalse(EntityNaming.IsValidName("Door "));
			// "#" becomes "_" and the trailing space is dropped, so "Door#1 " becomes "Door_1".
			Assert.AreEqual("Door_1", EntityNaming.GetValidEntityName("Door#1 "));
			// An empty name falls back to "Invalid Name".
			Assert.AreEqual("Invalid Name", EntityNaming.GetValidEntityName(""));
		}

		[Test]
		public void ClashingNamesGetTheNextFreeNumberIgnoringCase()
		{
			// The type's initial name is asked of the resource database: a domain of its own keeps
			// that database out of this one.
			ProjectDomain.Run(ClashingNamesBody);
		}

		static void ClashingNamesBody()
		{
			var existing = new HashSet<string> { "Lamp", "lamp01", "Tank7" };

			// "Lamp" and "lamp01" are taken, the comparison ignores case, so the next free one is
			// "Lamp02".
			Assert.AreEqual("Lamp02", EntityNaming.GetUniqueEntityName(ResourceID.Empty, existing, "Lamp"));
			// A name ending in a number is counted on from that number: "Tank7" becomes "Tank8".
			Assert.AreEqual("Tank8", EntityNaming.GetUniqueEntityName(ResourceID.Empty, existing, "Tank7"));
			// A name that is free is returned as it is.
			Assert.AreEqual("Crate", EntityNaming.GetUniqueEntityName(ResourceID.Empty, existing, "Crate"));
		}

		[Test]
		public void SiblingsDecideWhetherANameIsInUse()
		{
			Scene scene = Scene.CreateScene();
			Entity lamp = SceneModelTests.AddLamp(scene, "Lamp");

			// A null entity checks against the scene's roots, where "LAMP" matches "Lamp" ignoring
			// case.
			Assert.IsTrue(EntityNaming.IsNameInUse(null, scene, "LAMP"));
			// An entity does not clash with its own name.
			Assert.IsFalse(EntityNaming.IsNameInUse(lamp, scene, "Lamp"));
			Assert.AreEqual("Lamp01", EntityNaming.GetUniqueEntityName(scene, "Lamp"));
		}

		[Test]
		public void WikiNamesDropEngineSuffixesAndGenericArguments()
		{
			// Wiki names drop a trailing underscore, a generic argument in angle brackets, or a
			// "_FLOAT" suffix, but keep an underscore inside a name.
			Assert.AreEqual("CTransformAspect", HelpTopicUtils.GetEntityWikiName("CTransformAspect_"));
			Assert.AreEqual("ZObjectRef", HelpTopicUtils.GetEntityWikiName("ZObjectRef<CTransformAspect>"));
			Assert.AreEqual("Value", HelpTopicUtils.GetEntityWikiName("Value_FLOAT"));
			Assert.AreEqual("Door_Left", HelpTopicUtils.GetEntityWikiName("Door_Left"));
		}

		[Test]
		public void RemovingAReferenceFromAListKeepsTheRepeatsOfTheOthers()
		{
			var door = new EntityReference(new EntityID("Door"));
			var lamp = new EntityReference(new EntityID("Lamp"));
			var targets = new List<EntityReference> { door, lamp, lamp };
			// The reference at index 0, door, is the one taken out.
			var info = new EntityReferenceInfo(null, "Targets", targets, 0);

			// Only door goes; both copies of lamp remain.
			CollectionAssert.AreEqual(new[] { lamp, lamp }, (List<EntityReference>)info.GetValueWithoutReferences(targets));
		}

		[Test]
		public void ReferenceFlagsAccumulatePerEdgeAndAreQueriedBitByBit()
		{
			var tracker = new EntityReferenceTrackerBase<string>();
			// Flags on the same edge a→b are added together, not replaced.
			tracker.AddReference("a", "b", EReferenceType.BREAKABLE);
			tracker.AddReference("a", "b", EReferenceType.RESYNC);
			tracker.AddReference("c", "b", EReferenceType.INITANDRESYNC);
			// An edge with a null target is added but never matches "b".
			tracker.AddReference("d", null, EReferenceType.RESYNC);

			CollectionAssert.AreEquivalent(new[] { "a", "c" }, tracker.GetResyncReferencesTo("b").ToList());
			CollectionAssert.AreEquivalent(new[] { "a" }, tracker.GetBreakableReferencesTo("b").ToList());
			// Only the INITANDRESYNC edge counts as an init dependency.
			CollectionAssert.AreEqual(new[] { new KeyValuePair<string, string>("c", "b") }, tracker.GetInitDependencies().ToList());
		}

		[Test]
		public void TypesMapToTheirTypeInfoResourcesAndTypeIDsResolveToTheirPcTypeInfo()
		{
			// float maps to its fixed float32 type id, and System.Uri is not a known type.
			Assert.AreEqual(TypeInfoManager.float32TypeID, TypeInfoManager.GetResourceID(typeof(float)));
			Assert.IsFalse(TypeInfoManager.IsKnownType(typeof(System.Uri)));
			// A relative name that already has a resource path resolves to that path with the
			// pc_typeinfo extension, whatever the base id.
			Assert.AreEqual(new ResourceID("[modules:/other.moduleinfo?Bar.class].pc_typeinfo"),
				TypeInfoManager.ResolveRelativeTypeName(TypeInfoManager.int8TypeID, "modules:/other.moduleinfo?Bar.class"));
		}
	}
}
