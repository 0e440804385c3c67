/*
 * Warns on every ZActor entity whose type resource differs from the NPCActor template. The warning
 * names ActorTemplateFixer as its fix, and that fixer replaces the entity type with this template.
 */
using RENNOTIX.Editor.RepositoryMigration;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.ToolsBase.Model.PluginServices;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.RepositoryMigration
{
    [PluginService(Description = "ActorTemplateChecker", Version = "1.0.0.0")]
    public class ActorTemplateChecker : ISceneIssueEntityChecker, IPlugin
    {
        /// <summary>
        /// Entities already using this type resource are left alone by the check below.
        /// </summary>
        private static readonly ResourceID NPC_ACTOR_RESOURCE = new ResourceID("[assembly:/templates/gameplay/ai2/actors.template?/NPCActor.entitytemplate].entitytype");

        private const string ACTOR_TYPE = "ZActor";

        [PluginStartup]
        public ActorTemplateChecker(IServiceManager manager)
        {
            BrickValidationConstraints.sceneIssueCheckers.Add(this);
        }

        public void Check(Scene scene, Entity entity, IEnumerable<KeyValuePair<string, object>> invalidProperties, IEnumerable<KeyValuePair<string, object>> validProperties, IIssueFactory issueFactory)
        {
            if (!entity.SupportedTypes.Contains(ACTOR_TYPE))
            {
                return;
            }

            // Only actors of a different type resource go on to raise an issue.
            if (entity.TypeResource == NPC_ACTOR_RESOURCE)
            {
                return;
            }

            // The message carries the entity's current type resource, so the warning shows which
            // template it is using.
            issueFactory.Create(IssueType.DeprecatedActorTemplate, IssueSeverity.WARNING, entity, null, entity.ContainingBrickFile, null, ActorTemplateFixer.Instance, "", "", "Actor has discontinued template " + entity.TypeResource);
        }
    }
}
