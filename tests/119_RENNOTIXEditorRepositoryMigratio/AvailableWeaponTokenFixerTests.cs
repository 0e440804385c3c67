/*
 * Checks that the available-weapon and allowed-weapon token fixers drop a token made from a
 * template whose token has no name. The test registers the entity reference types, then runs the
 * body through RepositoryEditor. The body writes a template file into the project and builds an
 * outfit kit that references the token. It then creates both checkers, collects issues with
 * CheckEntitiesValid and applies every fixer found.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.RepositoryMigration;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using Tests.ResourceLoading.Repository;

namespace Tests.ResourceLoading.RepositoryMigration
{
	[TestFixture, Timeout(120000)]
	public class AvailableWeaponTokenFixerTests
	{
		/// <summary>
		/// Type ID of the reference array properties. It is registered with
		/// RepositoryEditor.AddType before Run so the kit's properties of this type resolve.
		/// </summary>
		static readonly ResourceID EntityRefArrayType = new ResourceID("[modules:/test.moduleinfo?ZEntityRefArray.class].pc_typeinfo");

		/// <summary>
		/// An outfit kit whose available and allowed weapons hold a token made from a template whose
		/// token has no name yet: the scene issues the checkers report are fixed by dropping that
		/// token, as a token without a repository record is dropped (the fixers threw
		/// ArgumentNullException looking up the missing name).
		/// </summary>
		[Test]
		public void TokenWithoutANameIsDroppedByTheOutfitKitFixes()
		{
			RepositoryEditor.AddType(EntityReference.resourceID, new BuiltinType("ZEntityRef", "ZEntityRef"));
			RepositoryEditor.AddType(EntityRefArrayType, new BuiltinType("TArray<ZEntityRef>", "TArray<ZEntityRef>"));
			// Both types are registered before Run executes the body.
			RepositoryEditor.Run(FixKitWithNamelessToken);
		}

		static void FixKitWithNamelessToken()
		{
			Scene scene = RepositoryEditor.Scene;
			// A token template whose exposed token has no name yet.
			File.WriteAllText(Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(new ResourceID("assembly:/templates/weapontoken.template")),
				"<EntityGraphData xmlns=\"http://entityscene.example/EntitySceneVersion123.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
				"xsi:schemaLocation=\"http://entityscene.example/EntitySceneVersion123.xsd EntitySceneVersion123.xsd\"><Version>127</Version><Content>" +
				"<Entity Name=\"Scene\" Type=\"$Scene\" ID=\"SCENE\" Parent=\"\" />" +
				"<Entity Name=\"WeaponToken\" Type=\"[modules:/runtime.entity.moduleinfo?ZCompositeEntity.class].entitytype\" ID=\"00000000000000000000000000000001\" Parent=\"SCENE\">" +
				"<ExposedInterface Interface=\"ZTokenIDEntity\">00000000000000000000000000000002</ExposedInterface></Entity>" +
				"<Entity Name=\"Token\" Type=\"" + TokenFixerHelpers.TOKEN_ID_RESOURCE + "\" ID=\"00000000000000000000000000000002\" Parent=\"00000000000000000000000000000001\" />" +
				"</Content></EntityGraphData>");
			// Only the four reference-array properties are declared, and all four, the key arrays
			// included, are checked empty at the end.
			var kitType = new EntityType("ZGlobalOutfitKit");
			kitType.SupportedTypes.Add("ZGlobalOutfitKit");
			foreach (string name in new[] { "m_AvailableWeaponTokens", "m_AvailableWeaponKeys", "m_aAllowedWeapons", "m_aAllowedWeaponKeys" })
				kitType.PropertyInfos.Add(new PropertyInfo(name, EntityRefArrayType, new Dictionary<string, string>()));
			Entity kit = Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?ZGlobalOutfitKit.class].entitytype"), kitType, "Kit");
			scene.AddChild(kit);
			// The type resource points into the template written above, whose exposed token entity
			// has no name set.
			Entity token = Entity.CreateEntity(new ResourceID("[assembly:/templates/weapontoken.template?/WeaponToken.entitytemplate].entitytype"), new EntityType("WeaponToken"), "Token");
			// The token is a child of the kit, and both the available and the allowed array
			// reference it. The key arrays are never set.
			kit.AddChild(token);
			kit.EntityData.SetPropertyValue("m_AvailableWeaponTokens", new List<EntityReference> { new EntityReference(token.ID) });
			kit.EntityData.SetPropertyValue("m_aAllowedWeapons", new List<EntityReference> { new EntityReference(token.ID) });

			// Both checkers are created before CheckEntitiesValid runs, and the test keeps no
			// reference to them.
			new AvailableWeaponTokenChecker(null);
			new OutfitKitAllowedWeaponTokenChecker(null);
			var issues = new List<SceneIssue>();
			BrickValidationConstraints.CheckEntitiesValid(scene, new[] { kit }, null, null, new SceneIssueFactory(issues));
			// Exactly two reported issues carry a fixer. Issues without one are ignored here and
			// below.
			Assert.AreEqual(2, issues.Count(i => i.Fixer != null));

			foreach (SceneIssue issue in issues.Where(i => i.Fixer != null))
				issue.Fixer.Fix(scene, new[] { issue });

			// Every array must read back as an empty list after both fixes. A null value would
			// fail this check as well.
			foreach (string name in new[] { "m_AvailableWeaponTokens", "m_AvailableWeaponKeys", "m_aAllowedWeapons", "m_aAllowedWeaponKeys" })
				CollectionAssert.IsEmpty((List<EntityReference>)kit.GetPropertyValue(name), name);
		}
	}
}
