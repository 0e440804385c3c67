/*
 * Migrates actors flagged with ActorInventoryToken issues from item-token references to item-key
 * references. Fix takes the actors from the matching issues and gathers the token entities they
 * reference. Inside one composite command scope it loads the repository and its token-to-record
 * mapping and has TokenFixerHelpers create item keys for the tokens. Only then does
 * SetItemKeyReferences rewrite each actor's properties to point at those keys. FilesToCheckout
 * returns the storage files of both the actors and the token entities they reference.
 */
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model.Issues;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;

namespace RENNOTIX.Editor.RepositoryMigration
{
    public class ActorInventoryFixer : ISceneIssueFixer
    {
        /// <summary>
        /// Single shared instance; ActorInventoryChecker attaches it to every issue it raises.
        /// </summary>
        public static readonly ActorInventoryFixer Instance = new ActorInventoryFixer();

        private const string ITEMREPOSITORYKEY_RESOURCE = "[modules:/game.item.moduleinfo?ZItemRepositoryKeyEntity.class].entitytype";
        private const string ACTOR_TYPE = "ZActor";
        private const string CHARACTER_TEMPLATE_ASPECT_TYPE = "ZCharacterTemplateAspect";

        private const string INVENTORY_TOKENS_PROPERTY_NAME = "m_InventoryTokens";
        private const string LEFT_HAND_TOKEN_PROPERTY_NAME = "m_LeftHandItemToken";
        private const string RIGHT_HAND_TOKEN_PROPERTY_NAME = "m_RightHandItemToken";

        private const string INVENTORY_KEYS_PROPERTY_NAME = "m_InventoryItemKeys";
        private const string LEFT_HAND_INVENTORY_KEY_PROPERTY_NAME = "m_LeftHandItemKey";
        private const string RIGHT_HAND_INVENTORY_KEY_PROPERTY_NAME = "m_RightHandItemKey";

        public void Fix(Scene scene, IEnumerable<SceneIssue> issues)
        {
            // ToList runs the query once, because the actor list is used both to gather tokens and
            // to rewrite references; issues with no FromEntity are dropped.
            var actorEntities = AppliesTo(issues).Select(i => i.FromEntity).Where(e=>e != null).ToList();
            var tokenEntities = GetTokenEntities(actorEntities);

            // All property changes made below are grouped into this one composite command.
            using (var scope = new CompositeCommandScope("Migrating deprecated inventory item tokens"))
            {
                Repository repository = MigrationUtils.GetRepository();
                var tokenToRepositoryId = MigrationUtils.GetTokenToRepositoryIdMapping(repository);

                // Key creation runs before the reference rewrite in the same scope, and both use
                // the same tokenToRepositoryId mapping.
                TokenFixerHelpers.CreateItemKeysForTokens(tokenEntities, tokenToRepositoryId);
                SetItemKeyReferences(actorEntities, tokenToRepositoryId);
                
                scope.CommitIfNonEmpty();
            }
        }

        /// <summary>
        /// Extracts the token string, looks up its repository record and asks TokenFixerHelpers for
        /// the item-key entity beside the token. A null token string, or a string with no entry in
        /// the mapping (for example "X" absent from it), gives null.
        /// </summary>
        private Entity FindKeyForTokenEntity(Entity tokenEntity, Dictionary<string, Record> tokenRepositoryIdMapping)
        {
            string tokenValue = TokenFixerHelpers.ExtractTokenString(tokenEntity);
            Record itemRecord = null;
            // The ContainsKey test avoids a lookup failure; an entry whose value is null also ends
            // in the null return below.
            if (tokenValue != null && tokenRepositoryIdMapping.ContainsKey(tokenValue))
            {
                itemRecord = tokenRepositoryIdMapping[tokenValue];
            }
            if (itemRecord == null)
            {
                return null;
            }

            return TokenFixerHelpers.FindItemKeySibling(tokenEntity, itemRecord);
        }

        private void SetItemKeyReferences(IEnumerable<Entity> actors, Dictionary<string, Record> tokenRepositoryIdMapping)
        {
            foreach (var actorEntity in actors)
            {
                var inventoryTokens = actorEntity.GetPropertyValue(INVENTORY_TOKENS_PROPERTY_NAME) as List<EntityReference>;
                if (inventoryTokens != null)
                {
                    // The new list starts as a copy of the existing key list, or empty when that
                    // property is absent or of another type. Token keys are appended to it without
                    // removing duplicates. Example: keys [K1] and tokens [T1 mapping to K2, T2
                    // unmapped] give [K1, K2].
                    List<EntityReference> newInventoryTokenRefs = new List<EntityReference>(actorEntity.GetPropertyValue(INVENTORY_KEYS_PROPERTY_NAME) as List<EntityReference> ?? new List<EntityReference>());
                    // Null-marked token references are skipped, matching the filter in the
                    // checker.
                    inventoryTokens = inventoryTokens.Where(inventoryToken => !inventoryToken.IsNull).ToList();
                    foreach (var tokenReference in inventoryTokens)
                    {
                        // Token references that do not resolve in the scene, or whose token has no
                        // repository record or item key, are left out of the new key list, not
                        // carried over, as the other token fixers drop unmapped tokens.
                        var tokenEntity = actorEntity.Scene.FindEntity(tokenReference.entityID);
                        if (tokenEntity != null)
                        {
                            var keyEntity = FindKeyForTokenEntity(tokenEntity, tokenRepositoryIdMapping);
                            if (keyEntity != null)
                                newInventoryTokenRefs.Add(new EntityReference(keyEntity.ID));
                        }
                    }
                    // The token list is cleared and the key list set to the earlier keys followed by
                    // the keys of the tokens.
                    CoreEntityCommands.SetProperty(actorEntity, INVENTORY_TOKENS_PROPERTY_NAME, null);
                    CoreEntityCommands.SetProperty(actorEntity, INVENTORY_KEYS_PROPERTY_NAME, newInventoryTokenRefs);

                }

                // For each hand the token slot is cleared even when no key is found. An unmapped
                // hand token is therefore dropped, and the hand key slot keeps whatever it held
                // before.
                EntityReference leftHandTokenReference = actorEntity.GetPropertyValue(LEFT_HAND_TOKEN_PROPERTY_NAME) as EntityReference;
                if (leftHandTokenReference != null && !leftHandTokenReference.IsNull)
                {
                    var tokenEntity = actorEntity.Scene.FindEntity(leftHandTokenReference.entityID);
                    var keyEntity = FindKeyForTokenEntity(tokenEntity, tokenRepositoryIdMapping);
                    // The token is cleared before the key is written, so both changes land in the
                    // same composite command.
                    CoreEntityCommands.SetProperty(actorEntity, LEFT_HAND_TOKEN_PROPERTY_NAME, null);
                    if (keyEntity != null)
                        CoreEntityCommands.SetProperty(actorEntity, LEFT_HAND_INVENTORY_KEY_PROPERTY_NAME, new EntityReference(keyEntity.ID));
                }
                EntityReference rightHandTokenReference = actorEntity.GetPropertyValue(RIGHT_HAND_TOKEN_PROPERTY_NAME) as EntityReference;
                if (rightHandTokenReference != null && !rightHandTokenReference.IsNull)
                {
                    var tokenEntity = actorEntity.Scene.FindEntity(rightHandTokenReference.entityID);
                    var keyEntity = FindKeyForTokenEntity(tokenEntity, tokenRepositoryIdMapping);
                    CoreEntityCommands.SetProperty(actorEntity, RIGHT_HAND_TOKEN_PROPERTY_NAME, null);
                    if (keyEntity != null)
                        CoreEntityCommands.SetProperty(actorEntity, RIGHT_HAND_INVENTORY_KEY_PROPERTY_NAME, new EntityReference(keyEntity.ID));
                }
            }
        }

        /// <summary>
        /// Gathers actors plus the token entities they reference; the hash set collapses entities
        /// that share one storage file into a single entry.
        /// </summary>
        public IEnumerable<EntityFile> FilesToCheckout(IEnumerable<SceneIssue> issues)
        {
            var entities = GetActorAndTokenEntities(issues);

            return entities.Select(e => e.StorageManager).ToHashSet();
        }

        /// <summary>
        /// One issue gives the singular header; otherwise the count is appended, for example 3
        /// gives a header ending in "tokens (3)".
        /// </summary>
        public string GetHeader(int issueCount)
        {
            if (issueCount == 1)
            {
                return "Fix deprecated actor inventory item " + " token";
            }
                
            return "Fix deprecated actor inventory item  " + string.Format("tokens ({0})", issueCount);
        }

        /// <summary>
        /// Matches only issues of the type raised by ActorInventoryChecker.
        /// </summary>
        public bool AppliesTo(SceneIssue issue)
        {
            return issue.Type == IssueType.ActorInventoryToken;
        }

        public IEnumerable<SceneIssue> AppliesTo(IEnumerable<SceneIssue> issues)
        {
            // The filtered issues are materialized into a list.
            return issues.Where(AppliesTo).ToList();
        }

        private IEnumerable<Entity> GetActorAndTokenEntities(IEnumerable<SceneIssue> issues)
        {
            // This query is lazy and is enumerated twice, once by GetTokenEntities and once by
            // Concat.
            var actorEntities = AppliesTo(issues).Select(i => i.FromEntity).Where(e => e != null);
            return actorEntities.Concat(GetTokenEntities(actorEntities));
        }

        private IEnumerable<Entity> GetTokenEntities(IEnumerable<Entity> actorEntities)
        {
            // Token entities from all actors are added to one Set before being returned as a list.
            var result = new Set<Entity>();
            foreach (var entity in actorEntities)
            {
                var tokenEntities = GetTokenEntities(entity);
                result.AddRange(tokenEntities);
            }
            return result.ToList();
        }

        private IEnumerable<Entity> GetTokenEntities(Entity actorEntity)
        {
            var result = new Set<Entity>();

            // Uses the same type gate as the checker; other entities contribute no tokens.
            if (!actorEntity.SupportedTypes.Contains(CHARACTER_TEMPLATE_ASPECT_TYPE) && !actorEntity.SupportedTypes.Contains(ACTOR_TYPE))
            {
                return result;
            }

            // Unlike SetItemKeyReferences, IsNull is not tested here; a reference is skipped only
            // when FindEntity fails to resolve it.
            EntityReference leftHandTokenReference = actorEntity.GetPropertyValue(LEFT_HAND_TOKEN_PROPERTY_NAME) as EntityReference;
            if (leftHandTokenReference != null)
            {
                var pseudoToken = actorEntity.Scene.FindEntity(leftHandTokenReference.entityID);
                if (pseudoToken != null)
                {
                    result.Add(pseudoToken);
                }
            }
            EntityReference rightHandTokenReference = actorEntity.GetPropertyValue(RIGHT_HAND_TOKEN_PROPERTY_NAME) as EntityReference;
            if (rightHandTokenReference != null)
            {
                var pseudoToken = actorEntity.Scene.FindEntity(rightHandTokenReference.entityID);
                if (pseudoToken != null)
                {
                    result.Add(pseudoToken);
                }
            }

            // Every list entry that resolves is included, whether or not it is marked IsNull.
            var inventoryTokenReferences = actorEntity.GetPropertyValue(INVENTORY_TOKENS_PROPERTY_NAME) as List<EntityReference>;
            if (inventoryTokenReferences != null)
            {
                foreach (var reference in inventoryTokenReferences)
                {
                    var pseudoToken = actorEntity.Scene.FindEntity(reference.entityID);
                    if (pseudoToken != null)
                    {
                        result.Add(pseudoToken);
                    }
                }
            }
            return result;
        }
    }
}
