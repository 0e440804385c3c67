using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.RepositoryMigration;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using Tests.ResourceLoading.Repository;

namespace Tests.ResourceLoading.RepositoryMigration
{
	[TestFixture, Timeout(120000)]
	public class ActorInventoryFixerTests
	{
		static readonly ResourceID EntityRefArrayType = new ResourceID("[modules:/test.moduleinfo?ZEntityRefArray.class].pc_typeinfo");

		/// <summary>
		/// An actor whose inventory and left hand hold a token that the example project's Pro.repo
		/// has no record for (it has KNIFE and COIN): the scene issue the checker reports is fixed
		/// by dropping that token, as the other token fixers do.
		/// </summary>
		[Test]
		public void TokenWithoutRepositoryRecordIsDroppedByTheFix()
		{
			RunWithTypes(FixActorWithUnknownToken);
		}

		/// <summary>
		/// An actor reported for its hand token only, whose token inventory is empty and whose key
		/// inventory already holds a key: the fix keeps that key (it replaced the key list by an
		/// empty one).
		/// </summary>
		[Test]
		public void FixKeepsTheInventoryKeysTheActorHad()
		{
			RunWithTypes(FixActorWithHandTokenAndInventoryKey);
		}

		static void RunWithTypes(System.CrossAppDomainDelegate body)
		{
			RepositoryEditor.AddType(EntityReference.resourceID, new BuiltinType("ZEntityRef", "ZEntityRef"));
			RepositoryEditor.AddType(EntityRefArrayType, new BuiltinType("TArray<ZEntityRef>", "TArray<ZEntityRef>"));
			RepositoryEditor.Run(body);
		}

		static void FixActorWithUnknownToken()
		{
			Scene scene = RepositoryEditor.Scene;
			Entity spoon = AddToken(scene);
			Entity guard = AddActor(scene);
			guard.EntityData.SetPropertyValue("m_InventoryTokens", new List<EntityReference> { new EntityReference(spoon.ID) });
			guard.EntityData.SetPropertyValue("m_LeftHandItemToken", new EntityReference(spoon.ID));

			Fix(scene, guard);

			CollectionAssert.IsEmpty((List<EntityReference>)guard.GetPropertyValue("m_InventoryTokens"));
			CollectionAssert.IsEmpty((List<EntityReference>)guard.GetPropertyValue("m_InventoryItemKeys"));
			Assert.IsTrue(((EntityReference)guard.GetPropertyValue("m_LeftHandItemToken")).IsNull);
			Assert.IsTrue(((EntityReference)guard.GetPropertyValue("m_LeftHandItemKey")).IsNull);
		}

		static void FixActorWithHandTokenAndInventoryKey()
		{
			Scene scene = RepositoryEditor.Scene;
			Entity spoon = AddToken(scene);
			Entity coinKey = Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?ZEntity.class].entitytype"), new EntityType("ZEntity"), "ItemKey_Coin");
			scene.AddChild(coinKey);
			Entity guard = AddActor(scene);
			guard.EntityData.SetPropertyValue("m_InventoryTokens", new List<EntityReference>());
			guard.EntityData.SetPropertyValue("m_InventoryItemKeys", new List<EntityReference> { new EntityReference(coinKey.ID) });
			guard.EntityData.SetPropertyValue("m_RightHandItemToken", new EntityReference(spoon.ID));

			Fix(scene, guard);

			CollectionAssert.AreEqual(new[] { coinKey.ID }, ((List<EntityReference>)guard.GetPropertyValue("m_InventoryItemKeys")).Select(r => r.entityID));
		}

		/// <summary>
		/// A token the example project's Pro.repo has no record for (it has KNIFE and COIN).
		/// </summary>
		static Entity AddToken(Scene scene)
		{
			var tokenType = new EntityType("ZTokenIDEntity");
			tokenType.PropertyInfos.Add(new PropertyInfo("m_sName", TypeInfoManager.stringTypeID, new Dictionary<string, string>()));
			Entity spoon = Entity.CreateEntity(new ResourceID(TokenFixerHelpers.TOKEN_ID_RESOURCE), tokenType, "Spoon");
			scene.AddChild(spoon);
			spoon.EntityData.SetPropertyValue("m_sName", "SPOON");
			return spoon;
		}

		static Entity AddActor(Scene scene)
		{
			var actorType = new EntityType("ZActor");
			actorType.SupportedTypes.Add("ZActor");
			foreach (string name in new[] { "m_InventoryTokens", "m_InventoryItemKeys" })
				actorType.PropertyInfos.Add(new PropertyInfo(name, EntityRefArrayType, new Dictionary<string, string>()));
			foreach (string name in new[] { "m_LeftHandItemToken", "m_LeftHandItemKey", "m_RightHandItemToken", "m_RightHandItemKey" })
				actorType.PropertyInfos.Add(new PropertyInfo(name, EntityReference.resourceID, new Dictionary<string, string>()));
			Entity guard = Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?ZActor.class].entitytype"), actorType, "Guard");
			scene.AddChild(guard);
			return guard;
		}

		/// <summary>
		/// Fixes the scene issue the checker reports for the actor, as the editor's issue list does.
		/// </summary>
		static void Fix(Scene scene, Entity actor)
		{
			new ActorInventoryChecker(null);
			var issues = new List<SceneIssue>();
			BrickValidationConstraints.CheckEntitiesValid(scene, new[] { actor }, null, null, new SceneIssueFactory(issues));
			SceneIssue issue = issues.Single(i => i.Type == IssueType.ActorInventoryToken);
			issue.Fixer.Fix(scene, new[] { issue });
		}
	}
}
