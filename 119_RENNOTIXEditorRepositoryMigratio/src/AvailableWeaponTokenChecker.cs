/*
 * Raises a warning on outfit-kit entities whose m_AvailableWeaponTokens list still holds at least
 * one set reference. The constructor adds the checker to a static list of scene issue checkers,
 * and validation then calls Check for each entity. Each warning carries the shared
 * AvailableWeaponTokenFixer instance, so the editor can offer that migration as the fix.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.RepositoryMigration
{
    [PluginService(
        Description = "AvailableWeaponTokenChecker",
        Version     = "1.0.0.0")]
    public class AvailableWeaponTokenChecker : ISceneIssueEntityChecker, IPlugin
    {
        private const string OUTFITKIT_TYPE = "ZGlobalOutfitKit";
        private const string AVAILABLE_WEAPON_TOKEN_PROPERTY_NAME = "m_AvailableWeaponTokens";

        [PluginStartup]
        public AvailableWeaponTokenChecker(IServiceManager manager)
        {
            // Registration happens only when the plugin framework runs this startup constructor,
            // so the checker takes part in validation only after that.
            Tools.Editor.Model.Constraints.BrickValidationConstraints.sceneIssueCheckers.Add(this);
        }

        public void Check(Scene scene, Entity entity, IEnumerable<KeyValuePair<string, object>> invalidProperties, IEnumerable<KeyValuePair<string, object>> validProperties, IIssueFactory issueFactory)
        {
            // Any entity that does not support ZGlobalOutfitKit returns here and raises no issue.
            if(entity.SupportedTypes.Contains(OUTFITKIT_TYPE) == false)
                return;

            // The "as" cast gives null when the value is absent or is not a List<EntityReference>,
            // and in that case no issue is raised.
            var availableWeaponTokens = entity.GetPropertyValue(AVAILABLE_WEAPON_TOKEN_PROPERTY_NAME) as List<EntityReference>;
            if(availableWeaponTokens != null)
            {
                // Null references are dropped first, so a list of two null references counts as
                // empty, while one set reference among three is enough to warn.
                availableWeaponTokens = availableWeaponTokens.Where(weaponToken => weaponToken.IsNull == false).ToList();
                if(availableWeaponTokens.Count > 0)
                {
                    issueFactory.Create(
                        IssueType.EntityPropertyDataInvalid,
                        IssueSeverity.WARNING,
                        entity,
                        null,
                        entity.ContainingBrickFile,
                        null,
                        AvailableWeaponTokenFixer.Instance,
                        "", "",
                        "OutfitKit has m_AvailableWeaponTokens - remove tokens and use repository IDs");
                }
            }
        }   
    }
}
