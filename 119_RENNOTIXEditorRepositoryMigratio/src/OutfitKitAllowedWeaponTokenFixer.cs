/*
 * Migrates outfit kits from weapon token references to item key entities that carry repository
 * IDs. Fix selects the entities behind the matching issues and builds one token-to-record map from
 * the repository. Inside a single composite command scope, it then rewrites each outfit. For each
 * token, ExecuteCreateItemKeys creates a key entity next to the token and points it at the
 * matching record. It then clears the token list and stores the new key references.
 * FilesToCheckout reports the storage of the same entities, so their files can be checked out
 * before Fix changes them.
 */
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;

namespace RENNOTIX.Editor.RepositoryMigration
{
	public class OutfitKitAllowedWeaponTokenFixer : ISceneIssueFixer
	{
		private const string ITEMREPOSITORYKEY_ENTITYTYPE = "[modules:/game.item.moduleinfo?ZItemRepositoryKeyEntity.class].entitytype";

		private const string ALLOWED_WEAPON_TOKENS_PROPERTY_NAME = "m_aAllowedWeapons";
		private const string ALLOWED_WEAPON_KEYS_PROPERTY_NAME = "m_aAllowedWeaponKeys";


		private const string REPOSITORY_ID_PROPERTY_NAME = "m_RepositoryId";

		private const string GRAPH_LOCAL_POSITION = "GraphLocalPosition";


		/// <summary>
		/// Shared instance that the checker attaches to the issues it raises.
		/// </summary>
		public static readonly OutfitKitAllowedWeaponTokenFixer Instance = new OutfitKitAllowedWeaponTokenFixer();


		public bool AppliesTo(SceneIssue issue)
		{
			return (issue.Type == IssueType.Authoring_GlobalOutfitKitWithWeaponToken);
		}

		public IEnumerable<SceneIssue> AppliesTo(IEnumerable<SceneIssue> issues)
		{
			// The result is materialised with ToList, so Fix and FilesToCheckout each get a fixed
			// list rather than a query that runs again.
			return issues.Where(AppliesTo).ToList();
        }

		public void Fix(Scene scene, IEnumerable<SceneIssue> issues)
		{
			// Issues with no source entity are skipped.
			var entities = AppliesTo(issues).Select(i => i.FromEntity).Where(e => null != e);

			var tokenToRecordMap = MigrationUtils.GetTokenToRepositoryIdMapping(MigrationUtils.GetRepository());

			// Groups the changes for all outfits into one changeset, named by the text shown,
			// instead of one command per property edit.
			using (CompositeCommandScope changeset = new CompositeCommandScope("Migrating deprecated item tokens for allowed weapons"))
			{
				foreach (var entity in entities)
				{
					ExecuteCreateItemKeys(entity, tokenToRecordMap);
				}

				changeset.CommitIfNonEmpty();
			}
		}


		/// <summary>
		/// A token is converted only if its entity exists in the scene, is a descendant of the
		/// outfit, yields a token string, and that string is a key of the map. Any other token
		/// produces no key.
		/// </summary>
		private void ExecuteCreateItemKeys(Entity outfitEntity, Dictionary<string, Record> tokenToRecordMap)
		{
			var allowedWeaponTokens = outfitEntity.GetPropertyValue(ALLOWED_WEAPON_TOKENS_PROPERTY_NAME) as System.Collections.Generic.List<EntityReference>;

			// Create ItemKey entities for all tokens
			if (null != allowedWeaponTokens)
			{
				var itemKeyRefs = new List<EntityReference>();

				foreach (var tokenRef in allowedWeaponTokens)
				{
					var referencedTokenEntity = outfitEntity.Scene.FindEntity(tokenRef.entityID);
					if (null != referencedTokenEntity && outfitEntity.IsAncestorOf(referencedTokenEntity))
					{
						// Get the token string (either from the entity name or, if that is blank, the EntityName property)
						var tokenName = TokenFixerHelpers.ExtractTokenString(referencedTokenEntity);

						if (tokenName != null && tokenToRecordMap.ContainsKey(tokenName))
						{
							var itemKey = CreateItemKeyEntity(tokenToRecordMap[tokenName], referencedTokenEntity);
							itemKeyRefs.Add(new EntityReference(itemKey.ID));
						}
					}
				}

				// Holds only when every token was converted. A skipped token leaves fewer keys
				// than tokens.
				G2Debug.Assert(itemKeyRefs.Count == allowedWeaponTokens.Count);

				// Replace Allowed Weapon tokens with keys
				CoreEntityCommands.SetProperty(outfitEntity, ALLOWED_WEAPON_TOKENS_PROPERTY_NAME, null);
				// The token property is cleared before the keys are written, so the outfit ends up
				// with keys only.
				CoreEntityCommands.SetProperty(outfitEntity, ALLOWED_WEAPON_KEYS_PROPERTY_NAME, itemKeyRefs);
			}
		}

		/// <summary>
		/// Builds the name from the record's CommonName: "Pistol" gives "ItemKey_Pistol". An empty
		/// CommonName falls back to the token entity's name. The name is then made valid and unique
		/// among the token's siblings. The key is created under the token's parent, in the token's
		/// brick file, with m_RepositoryId set to the record ID.
		/// </summary>
		private Entity CreateItemKeyEntity(Record record, Entity tokenEntity)
		{
			var resourceID = new ResourceID(ITEMREPOSITORYKEY_ENTITYTYPE);
            var resourceName = record.GetStringValueOrEmptyString("CommonName");
			var nameCandidate = "ItemKey_" + resourceName;

			if (EnumerableUtil.IsNullOrEmpty(resourceName))
			{
				nameCandidate = "ItemKey_" + tokenEntity.Name;
			}

			nameCandidate = EntityNaming.GetValidEntityName(nameCandidate);
			nameCandidate = EntityNaming.GetUniqueEntityName(tokenEntity.Parent, nameCandidate);

			var overridenProperties = new Dictionary<string, object>();

			overridenProperties.Add(REPOSITORY_ID_PROPERTY_NAME, record.ID_);

			var entity = CoreEntityCommands.CreateEntity(tokenEntity.Parent, resourceID, nameCandidate, overridenProperties, true, tokenEntity.ContainingBrickFile);

			// Copies the token's graph position, when it has one, so the new key appears where the
			// token was in the graph view.
			var newGraphPos = tokenEntity.GetExtraData(GRAPH_LOCAL_POSITION, null) as PointD?;
			if (newGraphPos.HasValue)
			{
				CoreEntityCommands.SetExtraData("Setting graph position", entity, GRAPH_LOCAL_POSITION, newGraphPos.Value);
			}

			return entity;
		}


		public IEnumerable<EntityFile> FilesToCheckout(IEnumerable<SceneIssue> issues)
		{
			var entities = AppliesTo(issues).Select(i => i.FromEntity).Where(e => null != e);
			// The storage managers are gathered into a set, so a file shared by several outfits
			// appears once.
			return entities.Select(e => e.StorageManager).ToHashSet();
		}

		public string GetHeader(int issueCount)
		{
			// With 1 issue this gives "Fix deprecated allowed weapon token"; with 3 it gives "Fix
			// deprecated allowed weapon tokens (3)".
			return issueCount == 1 ? "Fix deprecated allowed weapon token" : "Fix deprecated allowed weapon " + string.Format("tokens ({0})", issueCount);
		}

	}
}
