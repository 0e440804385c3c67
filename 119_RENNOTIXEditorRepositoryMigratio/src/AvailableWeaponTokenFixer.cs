/*
 * Migrates outfit kits from weapon token references to references to newly created item key
 * entities. Fix takes the source entity of each matching issue and loads one
 * token-to-repository-id mapping. For each entity, it resolves every token, creates a key entity
 * for each mapped token, clears the token property and stores the new references. All of this runs
 * in one composite command scope. FilesToCheckout picks entities through the same issue filter and
 * returns the storage files they need, and GetHeader builds the label text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xceed.DockingWindows;

using RENNOTIX.Tools;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.ToolsBase;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.ActionSystem;

namespace RENNOTIX.Editor.RepositoryMigration
{
    public class AvailableWeaponTokenFixer : ISceneIssueFixer
    {
        private const string ITEMREPOSITORYKEY_ENTITYTYPE = "[modules:/game.item.moduleinfo?ZItemRepositoryKeyEntity.class].entitytype";
        private const string AVAILABLE_WEAPON_TOKENS_PROPERTY_NAME = "m_AvailableWeaponTokens";
        private const string AVAILABLE_WEAPON_KEYS_PROPERTY_NAME = "m_AvailableWeaponKeys";

        /// <summary>
        /// The fixer holds no per-call state, so the checker passes this single instance with every
        /// issue it creates.
        /// </summary>
        public static readonly AvailableWeaponTokenFixer Instance = new AvailableWeaponTokenFixer();

        public bool AppliesTo(SceneIssue issue)
        {
            // Matching uses the issue type alone, so any EntityPropertyDataInvalid issue is
            // accepted. Entities without a token list are then passed over in Fix.
            return issue.Type == IssueType.EntityPropertyDataInvalid;
        }

        public IEnumerable<SceneIssue> AppliesTo(IEnumerable<SceneIssue> issues)
        {
            return issues.Where(issue => AppliesTo(issue)).ToList();
        }

        public void Fix(Scene scene, IEnumerable<SceneIssue> issues)
        {
            // Issues with no source entity are dropped. The query is lazy and is only enumerated
            // by the loop inside the command scope.
            var entities = AppliesTo(issues).Select(i => i.FromEntity).Where(e => e != null);
            // The mapping is built once and shared by every entity in this run.
            var tokenmapping = MigrationUtils.GetTokenToRepositoryIdMapping(MigrationUtils.GetRepository());

            // Key entity creation and both property changes for all entities are recorded under
            // this one composite command.
            using(var command = new CompositeCommandScope("Migrating deprecated item tokens for available weapons"))
            {
                foreach(var entity in entities)
                {
                    var newEntityReferences = new List<EntityReference>();

                    // Get the weapon tokens we need to fix
                    var availableWeaponTokens = entity.GetPropertyValue(AVAILABLE_WEAPON_TOKENS_PROPERTY_NAME) as List<EntityReference>;
                    if(availableWeaponTokens != null)
                    {
                        foreach(var weaponToken in availableWeaponTokens)
                        {
                            var weaponEntity = entity.Scene.FindEntity(weaponToken.entityID);
                            // A token is converted only when its entity is found in the scene and
                            // lies below the outfit kit. Any other token gets no entry in the new
                            // list.
                            if(weaponEntity != null && entity.IsAncestorOf(weaponEntity))
                            {
                                var tokenstr = TokenFixerHelpers.ExtractTokenString(weaponEntity);
                                // A token with no extractable string or no mapping entry is also
                                // skipped, so the new list can be shorter than the old one.
                                if(tokenstr != null && tokenmapping.ContainsKey(tokenstr))
                                {
                                    var keyEntity = TokenFixerHelpers.CreateItemKeyEntity(tokenmapping[tokenstr], weaponEntity);
                                    newEntityReferences.Add(new EntityReference(keyEntity.ID));
                                }
                            }
                        }
                    
                        // This expects one key per token. With 3 tokens and one unmapped, the
                        // counts are 2 against 3, and the properties are still written below.
                        G2Debug.Assert(newEntityReferences.Count == availableWeaponTokens.Count);

                        // Setting the token property to null means that a later Check on this
                        // entity finds no list and raises no issue.
                        CoreEntityCommands.SetProperty(entity, AVAILABLE_WEAPON_TOKENS_PROPERTY_NAME, null);
                        CoreEntityCommands.SetProperty(entity, AVAILABLE_WEAPON_KEYS_PROPERTY_NAME, newEntityReferences);
                    }
                }

                // If no entity had a token list, nothing was recorded and nothing is committed.
                command.CommitIfNonEmpty();
            }
        }

        public IEnumerable<EntityFile> FilesToCheckout(IEnumerable<SceneIssue> issues)
        {
            var entities = AppliesTo(issues).Select(i => i.FromEntity).Where(e => e != null);
            // ToHashSet merges duplicates, so two issues on entities stored in the same file yield
            // that file once.
            return entities.Select(e => e.StorageManager).ToHashSet();
        }

        public string GetHeader(int issueCount)
        {
            // For example, a count of 3 gives "Fix deprecated available weapon tokens (3)".
            if(issueCount == 1)
                return "Fix deprecated available weapon token";

            return "Fix deprecated available weapon " + $"tokens ({issueCount})";
        }
    }
}
