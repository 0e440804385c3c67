/*
 * Pairs an entity with a keyword string in one record.
 */
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.KeywordServices
{
    public class EntityKeyword
    {
        public Entity entity;
        public string keyword;
    }
}
