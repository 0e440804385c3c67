/*
 * Flags actor and character-template-aspect entities that still hold item-token references,
 * looking at the inventory token list and both hand token slots. It raises one warning per entity,
 * and the warning names ActorInventoryFixer as its fix. The checker adds itself to a shared
 * checker list when the plugin starts, and Check then runs once per entity.
 */
using RENNOTIX.Editor.RepositoryMigration;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.ToolsBase.Model.PluginServices;
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;

namespace RENNOTIX.Editor.RepositoryMigration
{
    [PluginService(Description = "ActorInventoryChecker", Version = "1.0.0.0")]
    public class ActorInventoryChecker : ISceneIssueEntityChecker, IPlugin
    {
        private const string CHARACTER_TEMPLATE_ASPECT_TYPE = "ZCharacterTemplateAspect";
        private const string ACTOR_TYPE = "ZActor";

        private const string INVENTORY_TOKENS_PROPERTY_NAME = "m_InventoryTokens";
        private const string LEFT_HAND_TOKEN_PROPERTY_NAME = "m_LeftHandItemToken";
        private const string RIGHT_HAND_TOKEN_PROPERTY_NAME = "m_RightHandItemToken";

        [PluginStartup]
        public ActorInventoryChecker(IServiceManager manager)
        {
            // Registration happens in the constructor, so each constructed instance adds one more
            // entry to the static sceneIssueCheckers list.
            BrickValidationConstraints.sceneIssueCheckers.Add(this);
        }

        public void Check(Scene scene, Entity entity, IEnumerable<KeyValuePair<string, object>> invalidProperties, IEnumerable<KeyValuePair<string, object>> validProperties, IIssueFactory issueFactory)
        {
            // Either type is enough to be checked; an entity supporting neither is skipped without
            // any property reads.
            if (!entity.SupportedTypes.Contains(CHARACTER_TEMPLATE_ASPECT_TYPE) && !entity.SupportedTypes.Contains(ACTOR_TYPE))
            {
                return;
            }

            bool wasInvalid = false;
            List<EntityReference> inventoryTokenReferences = entity.GetPropertyValue(INVENTORY_TOKENS_PROPERTY_NAME) as List<EntityReference>;
            if (inventoryTokenReferences != null)
            {
                // Null-marked entries are filtered out first, so a list holding only null
                // references (for example two of them) ends with Count 0 and raises nothing.
                inventoryTokenReferences = inventoryTokenReferences.Where(inventoryToken => !inventoryToken.IsNull).ToList();
                if (inventoryTokenReferences.Count > 0)
                {
                    wasInvalid = true;
                }
                
            }

            // The as cast gives null when the property is missing or of another type, so a missing
            // slot and a reference marked IsNull both count as empty.
            EntityReference leftHandTokenReference = entity.GetPropertyValue(LEFT_HAND_TOKEN_PROPERTY_NAME) as EntityReference;
            if (leftHandTokenReference != null && !leftHandTokenReference.IsNull)
            {
                wasInvalid = true;
            }
            EntityReference rightHandTokenReference = entity.GetPropertyValue(RIGHT_HAND_TOKEN_PROPERTY_NAME) as EntityReference;
            if (rightHandTokenReference != null && !rightHandTokenReference.IsNull)
            {
                wasInvalid = true;
            }

            if (wasInvalid)
            {
                // At most one issue is raised per entity, even when the list and both hands all
                // hold tokens; the shared fixer instance is attached to it.
                issueFactory.Create(IssueType.ActorInventoryToken, IssueSeverity.WARNING, entity, null, entity.ContainingBrickFile, null, ActorInventoryFixer.Instance, "", "", "Actor has inventory containing item tokens - remove tokens and use repository IDs");
            }
        }
    }
}
