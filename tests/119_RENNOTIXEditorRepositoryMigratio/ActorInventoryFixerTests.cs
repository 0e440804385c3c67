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
			RepositoryEditor.AddType(EntityReference.resourceID, new BuiltinType("ZEntityRef", "ZEntityRef"));
			RepositoryEditor.AddType(EntityRefArrayType, new BuiltinType("TArray<ZEntityRef>", "TArray<ZEntityRef>"));
			RepositoryEditor.Run(FixActorWithUnknownToken);
		}

		static void FixActorWithUnknownToken()
		{
			Scene scene = RepositoryEditor.Scene;
			var tokenType = new EntityType("ZTokenIDEntity");
			tokenType.PropertyInfos.Add(new PropertyInfo("m_sName", TypeInfoManager.stringTypeID, new Dictionary<string, string>()));
			Entity spoon = Entity.CreateEntity(new ResourceID(TokenFixerHelpers.TOKEN_ID_RESOURCE), tokenType, "Spoon");
			scene.AddChild(spoon);
			spoon.EntityData.SetPropertyValue("m_sName", "SPOON");

			var actorType = new EntityType("ZActor");
			actorType.SupportedTypes.Add("ZActor");
			foreach (string name in new[] { "m_InventoryTokens", "m_InventoryItemKeys" })
				actorType.PropertyInfos.Add(new PropertyInfo(name, EntityRefArrayType, new Dictionary<string, string>()));
			foreach (string name in new[] { "m_LeftHandItemToken", "m_LeftHandItemKey", "m_RightHandItemToken", "m_RightHandItemKey" })
				actorType.PropertyInfos.Add(new PropertyInfo(name, EntityReference.resourceID, new Dictionary<string, string>()));
			Entity guard = Entity.CreateEntity(new ResourceID("[modules:/test.moduleinfo?ZActor.class].entitytype"), actorType, "Guard");
			scene.AddChild(guard);
			guard.EntityData.SetPropertyValue("m_InventoryTokens", new List<EntityReference> { new EntityReference(spoon.ID) });
			guard.EntityData.SetPropertyValue("m_LeftHandItemToken", new EntityReference(spoon.ID));

			new ActorInventoryChecker(null);
			var issues = new List<SceneIssue>();
			BrickValidationConstraints.CheckEntitiesValid(scene, new[] { guard }, null, null, new SceneIssueFactory(issues));
			SceneIssue issue = issues.Single(i => i.Type == IssueType.ActorInventoryToken);

			issue.Fixer.Fix(scene, new[] { issue });

			CollectionAssert.IsEmpty((List<EntityReference>)guard.GetPropertyValue("m_InventoryTokens"));
			CollectionAssert.IsEmpty((List<EntityReference>)guard.GetPropertyValue("m_InventoryItemKeys"));
			Assert.IsTrue(((EntityReference)guard.GetPropertyValue("m_LeftHandItemToken")).IsNull);
			Assert.IsTrue(((EntityReference)guard.GetPropertyValue("m_LeftHandItemKey")).IsNull);
		}
	}
}
