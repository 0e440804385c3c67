/*
 * An EntityNode backed by a live editor Entity. The base class receives the entity's ID and the
 * shared graph state. Path, Name and the streaming state are not stored; each access reads them
 * from the entity or from StreamingStateTracker.
 */
namespace RENNOTIX.Apps.Editor.View.ResourceProfiler;

using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.Editor.Model;

internal sealed class LiveEntityNode : EntityNode
{
    #region Construction
    #region Public Construction
    public LiveEntityNode(Entity entity, GlobalResourceGraphState globalResourceGraphState)
        : base(entity.ID, globalResourceGraphState)
    {
        this.entity = entity;
    }

    #endregion
    #endregion
    #region Public Properties

    public Entity Entity
    {
        get { return entity; }
    }

    #region IRuntimeResourceGraphNode
    public override string Path
    {
        get { return entity.Path; }
    }

    public override string Name
    {
        get { return entity.Name; }
    }

    protected override bool IsStreaming
    {
        // Asked of StreamingStateTracker on every read, so it reflects the entity's current state.
        get { return StreamingStateTracker.IsStreaming(entity); }
    }
    #endregion
    #endregion
    #region Private Members
    private readonly Entity entity;
    #endregion
}
