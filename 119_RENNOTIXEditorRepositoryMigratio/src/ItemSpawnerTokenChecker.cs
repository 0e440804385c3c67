/*
 * Flags item spawner entities whose token reference still leads to a named token, reporting them
 * as deprecated constructs with ItemSpawnerTokenFixer attached. The constructor adds the instance
 * to the shared checker list. Check follows the spawner's token reference into the scene. If the
 * token entity's type is the token ID resource itself, its own data holds the name. Otherwise the
 * entity is treated as a composite whose template exposes a token ID entity, and
 * GetTokenIDEntityFromTemplate finds it. A non-empty name raises the issue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.RepositoryMigration
{
    [PluginService(Description="ItemSpawnerTokenChecker", Version="1.0.0.0")]
    public class ItemSpawnerTokenChecker : ISceneIssueEntityChecker, IPlugin
    {
        private const string TOKEN_DISPLAY_NAME = "Main Item Token";
        private const string TOKEN_NAME_PROPERTY = "m_sName";
        private const string ITEMSPAWNER_TYPE ="ZItemSpawner";
        private const string TOKEN_PROPERTY     = "m_TokenToSpawn";
        private const string TOKEN_ID_TYPE    = "ZTokenIDEntity";
        /// <summary>
        /// Public, so other code can compare type resources against the same token ID entity type.
        /// </summary>
        public  const string TOKEN_ID_RESOURCE = "[modules:/game.utils.moduleinfo?ZTokenIDEntity.class].entitytype";

        [PluginStartup]
        public ItemSpawnerTokenChecker(IServiceManager manager)
        {
            BrickValidationConstraints.sceneIssueCheckers.Add(this);
        }

        public void Check(Scene scene, Entity entity, IEnumerable<KeyValuePair<string,object>> invalidProperties, IEnumerable<KeyValuePair<string,object>> validProperties, IIssueFactory issueFactory)
        {
            if (!entity.SupportedTypes.Contains(ITEMSPAWNER_TYPE))
            {
                return;
            }
            var tokenReference = entity.GetPropertyValue(TOKEN_PROPERTY) as EntityReference;
            if (tokenReference == null) return;

            var tokenEntity = scene.FindEntity(tokenReference);
            if (tokenEntity == null) return;

            var tokenResource = new ResourceID(TOKEN_ID_RESOURCE);

            var tokenData = tokenEntity.EntityData;
            // When the type resource differs, the name lives on a nested token ID entity inside
            // the template rather than on the referenced entity.
            if (tokenEntity.TypeResource != tokenResource) // The entity is a composite type
                tokenData = GetTokenIDEntityFromTemplate(tokenEntity);
            
            // Null here covers a template that failed to load, lacks the interface, or lacks the
            // nested entity. Each case raises no issue.
            if (tokenData == null) return;

            var tokenName = tokenData.GetPropertyValue(TOKEN_NAME_PROPERTY) as string;
                
            if (!tokenName.IsNullOrEmpty())
            {
                //Found an offending Item Spawner
                issueFactory.Create(IssueType.DeprecatedConstruct,
                    IssueSeverity.INFO,
                    entity, null, entity.ContainingBrickFile, null, ItemSpawnerTokenFixer.Instance,
                    TOKEN_PROPERTY, TOKEN_DISPLAY_NAME,
                    "ItemSpawner has token reference set - ItemRepositoryKeys should be used instead");
            }
        }

        /// <summary>
        /// Loads the template root of the entity's innermost source resource and returns the entity
        /// exposed as the token ID type. It returns null on any failure along the way.
        /// </summary>
        private static EntityData GetTokenIDEntityFromTemplate(Entity toEntity)
        {
            EntityData rootEntity;
            try
            {
                rootEntity = EntityTemplateUtil.LoadTemplateRoot(toEntity.TypeResource.InnermostSourceResourceID, null);
            }
            catch (ApplicationException ex) // WORKAROUND: Entities that contain non-design time classes fail to load
            {
                return null;
            }

            if (rootEntity == null) return null;

            // ExposedInterfaces maps a type name to a reference. Its entityID is then searched for
            // through the whole template tree.
            if (!rootEntity.ExposedInterfaces.TryGetValue(TOKEN_ID_TYPE, out var tokenID))
            {
                return null;
            }

            var tokenData = rootEntity.FindEntityRecursive(tokenID.entityID);

            return tokenData;
        }
    }
}
