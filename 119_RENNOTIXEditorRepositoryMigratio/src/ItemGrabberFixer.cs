/*
 * Migrates grabbers flagged with TokenForEntityNeverSpawned from a token reference to an item
 * repository key. Fix first gathers the flagged grabbers and the distinct token entities they
 * reference. It then fetches the repository and its token-string-to-record mapping. Inside one
 * composite command scope it creates item keys for those tokens and then rewires each grabber to
 * its key. The order matters, because rewiring looks up the key created next to each token.
 * FilesToCheckout returns the storage of both the grabbers and the tokens, since both are edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Editor.Services.Repository;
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
    /// <summary>
    /// Attempts to resolve deprecated ZItemGrabber instances to proper ItemKeys
    /// </summary>
    internal class ItemGrabberFixer : ISceneIssueFixer
    {
        /// <summary>
        /// The single shared instance that ItemGrabberChecker attaches to the issues it creates.
        /// </summary>
        public static readonly ItemGrabberFixer Instance = new ItemGrabberFixer();
        
        private const string ITEMGRABBER_TYPE = "ZItemGrabber";
        private const string ITEM_KEY_PROPERTY    = "m_rRepositoryKeyToFind";
        private const string TOKEN_PROPERTY     = "m_TokenToFind";
        
        public void Fix(Scene scene, IEnumerable<SceneIssue> issues)
        {
            // Issues without a source entity are dropped. ToList materialises the grabbers because
            // they are enumerated twice, once for tokens and once for rewiring.
            var grabberEntities = AppliesTo(issues).Select(i => i.FromEntity).Where(e => e != null).ToList();
            var tokenEntities = GetTokenEntities(grabberEntities);
            
            var repository = MigrationUtils.GetRepository();
            var tokenRepositoryIdMapping = MigrationUtils.GetTokenToRepositoryIdMapping(repository);
            // `using var` keeps the scope open until Fix returns, so all entity commands below are
            // issued inside it.
            using var composite = new CompositeCommandScope("Migrating deprecated item tokens for ItemGrabber");
            // Keys must exist before SetItemKeyReferences runs, because it finds each grabber's
            // key as a sibling of the token entity.
            TokenFixerHelpers.CreateItemKeysForTokens(tokenEntities, tokenRepositoryIdMapping);

            SetItemKeyReferences(grabberEntities, tokenRepositoryIdMapping);

            // Nothing is committed when no command was issued, for example when no grabber's token
            // had a repository record.
            composite.CommitIfNonEmpty();
        }

        private void SetItemKeyReferences(IEnumerable<Entity> grabberEntities, Dictionary<string, Record> tokenRepositoryIdMapping)
        {
            foreach (var grabberEntity in grabberEntities)
            {
                if (!(grabberEntity.GetPropertyValue(TOKEN_PROPERTY) is EntityReference entityReference)) continue;

                var entity = grabberEntity.Scene.FindEntity(entityReference.entityID);
                if (entity == null) continue;
                
                var tokenString = TokenFixerHelpers.ExtractTokenString(entity);
                
                // A token with no repository record got no key during key creation, so its
                // grabber is left as it is.
                if (tokenString == null || !tokenRepositoryIdMapping.ContainsKey(tokenString)) continue;
                // For a token present in the mapping, the creation step above is expected to have
                // produced this sibling key.
                var itemKeyEntity = TokenFixerHelpers.FindItemKeySibling(entity, tokenRepositoryIdMapping[tokenString]);
                G2Debug.Assert(itemKeyEntity != null);
                
                // The token reference is cleared first, then the grabber is pointed at the item
                // key by its entity ID.
                EntityCommands.CoreEntityCommands.SetProperty(grabberEntity, TOKEN_PROPERTY, null);
                EntityCommands.CoreEntityCommands.SetProperty(grabberEntity, ITEM_KEY_PROPERTY, new EntityReference(itemKeyEntity.ID));
            }
        }
        
        private IEnumerable<Entity> GetTokenEntities(IEnumerable<Entity> grabberEntities)
        {
            // A Set keeps a token that is referenced by several grabbers from being handed to key
            // creation more than once.
            var tokenEntities = new Set<Entity>();
            foreach (var entity in grabberEntities)
            {
                var tokenEntity = GetTokenEntity(entity);
                if (tokenEntity != null) tokenEntities.Add(tokenEntity);
            }

            return tokenEntities.ToList();
        }

        private Entity GetTokenEntity(Entity grabberEntity)
        {
            // Issues are matched by type only, so non-grabber entities can reach this point. They
            // yield null and contribute no token.
            if (!grabberEntity.SupportedTypes.Contains(ITEMGRABBER_TYPE)) return null;

            if (!(grabberEntity.GetPropertyValue(TOKEN_PROPERTY) is EntityReference tokenReference)) return null;

            return grabberEntity.Scene.FindEntity(tokenReference.entityID);
        }
        
        public IEnumerable<EntityFile> FilesToCheckout(IEnumerable<SceneIssue> issues)
        {
            var issueEntities = AppliesTo(issues).Select(i => i.FromEntity).Where(e => e != null).ToList();
            // Token entities are added because key creation edits near them, so their files must
            // be checked out too.
            issueEntities = issueEntities.Concat(GetTokenEntities(issueEntities)).ToList();
            // ToHashSet leaves each storage manager once, even when several entities share a file.
            return issueEntities.Select(e => e.StorageManager).ToHashSet();
        }
        
        public string GetHeader(int issueCount)
        {
            // With 1 issue the header is "Fix deprecated ZItemGrabber token". With 3 it is "Fix
            // deprecated ZItemGrabber tokens (3)".
            if (issueCount == 1) return $"Fix deprecated {ITEMGRABBER_TYPE} token";

            return $"{"Fix deprecated ZItemGrabber "} tokens ({issueCount})";
        }

        public bool AppliesTo(SceneIssue issue)
        {
            return issue.Type == IssueType.TokenForEntityNeverSpawned;
        }

        public IEnumerable<SceneIssue> AppliesTo(IEnumerable<SceneIssue> issues)
        {
            return issues.Where(AppliesTo).ToList();
        }
    }
}
