using RENNOTIX.Editor.RepositoryMigration;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model.Issues;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model.Files;
using System;

namespace RENNOTIX.Editor.RepositoryMigration
{
    /// <summary>
    /// Moves each flagged actor onto the current template, keeping its outfit repository ID.
    /// </summary>
    class ActorTemplateFixer : ISceneIssueFixer
    {
        public static readonly ActorTemplateFixer Instance = new ActorTemplateFixer();

        private static readonly ResourceID NPC_ACTOR_RESOURCE = new ResourceID("[assembly:/templates/gameplay/ai2/actors.template?/NPCActor.entitytemplate].entitytype");
        private const string OUTFIT_PROPERTY = "m_OutfitRepositoryID";

        public void Fix(Scene scene, IEnumerable<SceneIssue> issues)
        {
            using (var scope = new CompositeCommandScope("Migrating deprecated item tokens"))
            {
                var actorEntities = AppliesTo(issues).Select(i => i.FromEntity).Where(e => e != null);
                foreach (var entity in actorEntities)
                {
                    // When we change the template id, we force the outfit-repositoryId property to
                    // be reevaluated against the new template entity schema.
                    entity.TryGetPropertyValue(OUTFIT_PROPERTY, out var outfitRepoId);
                    // Writing the same value back is done before the type replacement so the
                    // command sequence carries the outfit ID into the new schema. When the property
                    // is absent or holds no Guid, no outfit ID is carried over.
                    if (outfitRepoId is Guid outfitRepoIdGuid)
                        CoreEntityCommands.SetProperty(entity, OUTFIT_PROPERTY, outfitRepoIdGuid);

                    // Perform the template change
                    CoreEntityCommands.ReplaceEntityType(entity, NPC_ACTOR_RESOURCE);
                }
                scope.CommitIfNonEmpty();
            }
        }

        public IEnumerable<EntityFile> FilesToCheckout(IEnumerable<SceneIssue> issues)
        {
            var actorEntities = AppliesTo(issues).Select(i => i.FromEntity).Where(e => e != null);
            // Only the actors' own files need checkout; this fixer touches no other entities.
            return actorEntities.Select(e => e.StorageManager).ToHashSet();
        }

        public string GetHeader(int issueCount)
        {
            if (issueCount == 1)
            {
                return "Fix deprecated ActorTemplate";
            }

            return string.Format("{0} ActorTemplates ({1})", "Fix deprecated ", issueCount);
        }

        public bool AppliesTo(SceneIssue issue)
        {
            return issue.Type == IssueType.DeprecatedActorTemplate;
        }

        public IEnumerable<SceneIssue> AppliesTo(IEnumerable<SceneIssue> issues)
        {
            return issues.Where(AppliesTo).ToList();
        }
    }
}
