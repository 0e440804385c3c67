/*
 * Flags outfit kit entities that still list allowed weapons as token entity references, which are
 * meant to be replaced by repository IDs. The constructor runs at plugin startup and adds the
 * instance to the static list of scene issue checkers, so Check is then called for each validated
 * entity. When an outfit kit holds at least one non-null token reference, Check raises an INFO
 * issue. The issue carries the fixer singleton, which can then perform the migration.
 */
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.RepositoryMigration
{
	[PluginService(Description = "OutfitKitAllowedWeaponTokenChecker", Version = "1.0.0.0")]
	public class OutfitKitAllowedWeaponTokenChecker : ISceneIssueEntityChecker, IPlugin
	{
		private const string OUTFITKIT_TYPE = "ZGlobalOutfitKit";
		private const string ALLOWED_WEAPON_TOKEN_PROPERTY_NAME = "m_aAllowedWeapons";


		[PluginStartup]
		public OutfitKitAllowedWeaponTokenChecker(IServiceManager manager)
		{
			BrickValidationConstraints.sceneIssueCheckers.Add(this);
		}

		public void Check(Scene scene, Entity entity, System.Collections.Generic.IEnumerable<KeyValuePair<string, object>> invalidProperties, System.Collections.Generic.IEnumerable<KeyValuePair<string, object>> validProperties, IIssueFactory issueFactory)
		{
			// Matches any entity whose supported types include the outfit kit type, not only
			// entities whose exact type it is.
			if (!entity.SupportedTypes.Contains(OUTFITKIT_TYPE))
				return;

			// Check if it has the allowed weapons property
			var allowedWeaponsTokenRefs = entity.GetPropertyValue(ALLOWED_WEAPON_TOKEN_PROPERTY_NAME) as System.Collections.Generic.List<EntityReference>;
			
			if (null != allowedWeaponsTokenRefs)
			{
				// Null references are dropped first, so a list made only of empty slots does not
				// count as having tokens.
				allowedWeaponsTokenRefs = allowedWeaponsTokenRefs.Where(weaponToken => !weaponToken.IsNull).ToList();

				if (allowedWeaponsTokenRefs.Count > 0)
				{
					issueFactory.Create(
										IssueType.Authoring_GlobalOutfitKitWithWeaponToken,
										IssueSeverity.INFO,
										entity,
										null,
										entity.ContainingBrickFile,
										null,
										OutfitKitAllowedWeaponTokenFixer.Instance,
										"",
										"",
										"OutfitKit has allowed weapon tokens - remove tokens and use repository IDs");
				}
			}
		}
	}
}
