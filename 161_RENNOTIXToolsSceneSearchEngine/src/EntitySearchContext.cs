using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    /// <summary>
    /// Search context of a live entity of the open scene; its data is the entity's own, so the
    /// expressions reach the entity through its proxy.
    /// </summary>
    public sealed class EntitySearchContext : EntityDataSearchContext
    {
        public EntitySearchContext(Entity entity, DocumentStore documentStore)
            : base(entity.EntityData, documentStore)
        {
            Entity = entity;
        }

        public Entity Entity { get; private set; }
    }
}
