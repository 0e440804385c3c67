/*
 * Checks at plugin startup that each stash point entity links to an entity of the cloth bundle
 * spawn type. When the link is missing or wrong, it reports an INFO issue that has no automatic
 * fix. The constructor registers the checker in the static scene issue checker list, and Check is
 * then called for each entity.
 */
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.RepositoryMigration
{
	/// <summary>
	/// Check whether a stashpoint has a valid clothbundlespawnentity associated.
	/// If that's not the case it issues an information for the user to place such an entity in the scene
	/// and connect it to the stashpoint.
	/// </summary>
	[PluginService(Description = "StashPointClothBundleChecker", Version = "1.0.0.0")]
	public class StashPointClothBundleChecker : ISceneIssueEntityChecker, IPlugin
	{
		private static readonly ResourceID STASHPOINT_TYPE = new ResourceID("[assembly:/_pro/design/stashpoint.template?/StashPoint.entitytemplate].entitytype");
		private const string CLOTHBUNDLESPAWN_PROPERTY = "m_ClothBundleSpawn";

		[PluginStartup]
		public StashPointClothBundleChecker(IServiceManager manager)
		{
			BrickValidationConstraints.sceneIssueCheckers.Add(this);
		}

		public void Check(Scene scene, Entity entity, IEnumerable<KeyValuePair<string, object>> invalidProperties, IEnumerable<KeyValuePair<string, object>> validProperties, IIssueFactory issueFactory)
		{
			// Compares the entity's exact type resource with the stash point template, so other
			// entity types are skipped at once.
			if(entity.TypeResource != STASHPOINT_TYPE)
				return;

			// This default message stays when the property is absent, is not a reference, or is a
			// null reference.
			string issueDescription = "StashPoint has no associated ClothBundleSpawnEntity.";
			object clothBundleSpawn;
			if(entity.TryGetPropertyValue(CLOTHBUNDLESPAWN_PROPERTY, out clothBundleSpawn)) {
				EntityReference clothBundleSpawnRef = clothBundleSpawn as EntityReference;

				if(clothBundleSpawnRef != null && !clothBundleSpawnRef.IsNull) {
					// Reports the link as fine only if the reference resolves in the scene and the
					// target supports ZClothBundleSpawnEntity. A resolved entity of another type
					// gives the invalid type message, and an unresolved reference gives the
					// invalid reference message.
					Entity referencedClothBundleSpawnEntity = scene.FindEntity(clothBundleSpawnRef);
					if(referencedClothBundleSpawnEntity != null) {
						if(referencedClothBundleSpawnEntity.SupportedTypes.Contains("ZClothBundleSpawnEntity")) {
							//Entity is of right type
							return;
						} else {
							issueDescription = "Cloth bundle has invalid type.";
						}
					} else {
						issueDescription = "StashPoint has invalid ClothBundleSpawnEntity reference.";
					}
				}
			}

			// The advice is appended to whichever message was chosen. A wrongly typed target gives
			// "Cloth bundle has invalid type. Place a ClothBundleSpawnEntity in the Scene and link
			// it with the StashPointEntity".
			issueDescription += " Place a ClothBundleSpawnEntity in the Scene and link it with the StashPointEntity";
			// NoFix means the user has to resolve this issue by hand. The property name is passed
			// in the two string slots.
			issueFactory.Create(IssueType.Authoring_StashPoint_MissingClothBundleSpawn, IssueSeverity.INFO, entity, null, entity.ContainingBrickFile, null, NoFix.Instance, CLOTHBUNDLESPAWN_PROPERTY, CLOTHBUNDLESPAWN_PROPERTY, issueDescription);
		}
	}
}
