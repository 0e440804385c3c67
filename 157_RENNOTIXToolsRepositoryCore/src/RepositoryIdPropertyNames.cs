/*
 * Holds the property names under which different item kinds store their repository id, and checks
 * a name against them.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Repository.Core
{
    public static class RepositoryIdPropertyNames
    {
        public static bool IsIdProperty(string propertyName)
        {
            G2Debug.AssertHasValue(propertyName);
            // OrdinalIgnoreCase makes "repositoryid" match ON_ACTOR_TEMPLATE.
            return ALL_NAMES.Contains(propertyName, System.StringComparer.OrdinalIgnoreCase);
        }

        public const string ON_REPOSITORYITEM_ENTITY = "m_sId";
        public const string ON_ACTOR_TEMPLATE = "RepositoryId";
        public const string ON_OTHER_TEMPLATES = "m_sRepositoryId";

        public static readonly IEnumerable<string> ALL_NAMES = new string[]
        {
            ON_REPOSITORYITEM_ENTITY,
            ON_ACTOR_TEMPLATE,
            ON_OTHER_TEMPLATES
        };
    }
}
