/*
 * Flags ZActorItemCondition entities still tied to item tokens. It raises two kinds of warning,
 * both of the same issue type and both with NoFix, so neither can be fixed automatically. The
 * first fires when the entity's schema exposes the token property but not the repository-key
 * property. The second fires when the token reference resolves to a token entity whose token
 * string is not empty.
 */
using RENNOTIX.Editor.RepositoryMigration;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.ToolsBase.Model.PluginServices;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.RepositoryMigration
{
    [PluginService(Description = "ActorItemConditionChecker", Version = "1.0.0.0")]
    public class ActorItemConditionChecker : ISceneIssueEntityChecker, IPlugin
    {
        private const string ACTORITEMCONDITION_TYPE = "ZActorItemCondition";

        private const string TOKEN_TO_FIND_PROPERTY = "m_TokenToFind";

        [PluginStartup]
        public ActorItemConditionChecker(IServiceManager manager)
        {
            // Registers this checker in the shared list at plugin startup.
            BrickValidationConstraints.sceneIssueCheckers.Add(this);
        }

        public void Check(Scene scene, Entity entity, IEnumerable<KeyValuePair<string, object>> invalidProperties, IEnumerable<KeyValuePair<string, object>> validProperties, IIssueFactory issueFactory)
        {
            if (!entity.SupportedTypes.Contains(ACTORITEMCONDITION_TYPE))
            {
                return;
            }

            // This is a schema test on property info and does not depend on property values; an
            // entity lacking both properties is not flagged.
            if (!entity.HasPropertyInfo("m_rRepositoryKeyToFind") && entity.HasPropertyInfo(TOKEN_TO_FIND_PROPERTY))
            {
                issueFactory.Create(IssueType.ActorItemConditionNoKey, IssueSeverity.WARNING, entity, null, entity.ContainingBrickFile, null, NoFix.Instance, "", "", "ActorItemCondition - exposes token but not repository item key");
            }

            // A missing property or a value of another type gives null, and the value checks stop
            // here.
            var tokenReference = entity.GetPropertyValue(TOKEN_TO_FIND_PROPERTY) as EntityReference;
            if (tokenReference == null)
            {
                return;
            }
            // The reference itself is passed to FindEntity here, not its entityID; an unresolved
            // reference raises nothing more.
            var pseudoToken = scene.FindEntity(tokenReference);
            if (pseudoToken == null)
            {
                return;
            }

            string tokenValue = TokenFixerHelpers.ExtractTokenString(pseudoToken);
            // A null or empty token string suppresses the second warning. An entity can therefore
            // get two issues of type ActorItemConditionNoKey.
            if (!EnumerableUtil.IsNullOrEmpty(tokenValue))
            {
                issueFactory.Create(IssueType.ActorItemConditionNoKey, IssueSeverity.WARNING, entity, null, entity.ContainingBrickFile, null, NoFix.Instance, "", "", "ActorItemCondition - has m_TokenToFind set - change to item key");
            }
        }
    }
}
