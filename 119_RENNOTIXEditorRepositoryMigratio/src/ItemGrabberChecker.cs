/*
 * Flags item grabber entities that still point at a token instead of a repository key, so a fix
 * can be offered in the editor. The constructor adds the instance to the shared list of scene
 * issue checkers, and Check then runs once per entity. A grabber that has the token property but
 * no repository key property gets an informational issue with no automatic fix. For other
 * grabbers, Check follows the token reference into the scene and loads that entity's template. It
 * then finds the token ID entity that the template exposes and reads its name. A non-empty name
 * raises an issue bound to ItemGrabberFixer.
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
    [PluginService(Description="ItemGrabberChecker", Version="1.0.0.0")]
    public class ItemGrabberChecker : ISceneIssueEntityChecker, IPlugin
    {
        private const string ITEMGRABBER_TYPE = "ZItemGrabber";
        private const string TOKEN_ID_TYPE    = "ZTokenIDEntity";
        private const string TOKEN_NAME_PROPERTY = "m_sName";
        private const string TOKEN_PROPERTY     = "m_TokenToFind";
        private const string ITEM_DISPLAY_NAME = "m_TokenToFind";

        [PluginStartup]
        public ItemGrabberChecker(IServiceManager manager)
        {
            // Registration happens as a side effect of construction, so every constructed instance
            // is added to the static checker list.
            BrickValidationConstraints.sceneIssueCheckers.Add(this);
        }

        public void Check(Scene scene, Entity entity, IEnumerable<KeyValuePair<string, object>> invalidProperties, IEnumerable<KeyValuePair<string, object>> validProperties, IIssueFactory issueFactory)
        {
            // First of all, if we're not an ItemGrabber, return
            if (!((IEnumerable<string>)entity.SupportedTypes).Contains(ITEMGRABBER_TYPE))
            {
                return;
            }

            // Then, report grabbers that expose the token but no repository key property
            if (!entity.HasPropertyInfo("m_rRepositoryKeyToFind") && entity.HasPropertyInfo(TOKEN_PROPERTY))
            {
                // Because NoFix is attached, this issue offers no automatic fix. The early return
                // keeps such grabbers out of the token-name check below.
                issueFactory.Create(IssueType.TokenForEntityNeverSpawned, IssueSeverity.INFO, 
                    entity, null, entity.ContainingBrickFile, null, NoFix.Instance, TOKEN_PROPERTY, ITEM_DISPLAY_NAME,
                    $"{ITEMGRABBER_TYPE} exposes token but not repository ID ");
                return;
            }
            
            // The `as` cast gives null when the property is unset or holds another kind of value,
            // and the check then stops silently.
            var tokenReference = entity.GetPropertyValue(TOKEN_PROPERTY) as EntityReference;
            if (tokenReference == null) return;

            var tokenEntity = scene.FindEntity(tokenReference);
            if (tokenEntity == null) return;
            
            // The token is treated as a template instance. Its root exposes the token ID entity
            // through ExposedInterfaces, keyed by the type name.
            var tokenData = EntityTemplateUtil.LoadTemplateRoot(tokenEntity.TypeResource.InnermostSourceResourceID, null);
            if (tokenData == null) return;
            
            if (!tokenData.ExposedInterfaces.TryGetValue(TOKEN_ID_TYPE, out var tokenIDReference)) return;

            var tokenIDEntity = tokenData.FindEntityRecursive(tokenIDReference.entityID);
            if (tokenIDEntity == null) return;

            // Only a name for which IsNullOrEmpty is false raises the fixable issue.
            var tokenName = tokenIDEntity.GetPropertyValue(TOKEN_NAME_PROPERTY) as string;
            if (!tokenName.IsNullOrEmpty())
            {
                issueFactory.Create(IssueType.TokenForEntityNeverSpawned,
                    IssueSeverity.INFO, entity, null, entity.ContainingBrickFile, null, ItemGrabberFixer.Instance,
                    TOKEN_PROPERTY, ITEM_DISPLAY_NAME, "ItemGrabber has token reference set");
            }
        }
    }
}
