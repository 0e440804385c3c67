using System.Collections.Generic;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.PackResourceGraph
{
  /// <summary>
  /// What the streaming-state and template-root trackers report of each entity: the streaming
  /// states it belongs to, its streaming root and its template root.
  /// </summary>
  internal sealed class EntityNodeStateCollection : Dictionary<Entity, EntityNodeStateCollection.EntityNodeState>, IStreamingStateBinding, ITemplateRootBinding
  {
    internal sealed class EntityNodeState
    {
      public readonly Set<Entity> States = new Set<Entity>();
      public Entity StreamingRoot;
      public Entity TemplateRoot;
    }

    public void UpdateStreamingStateReferences(Entity entity, DiffList<Entity> states, Entity root)
    {
      var state = this.GetValueOrAddNew(entity);
      if (states != null)
      {
        state.States.RemoveRange(states.Removed);
        state.States.AddRange(states.Added);
      }
      state.StreamingRoot = root;
    }

    public void UpdateTemplateRootReferences(Entity entity, Entity templateRoot)
    {
      this.GetValueOrAddNew(entity).TemplateRoot = templateRoot;
    }
  }
}
