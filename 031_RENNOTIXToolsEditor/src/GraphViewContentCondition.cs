using RENNOTIX.Editor.Conditions;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Tools.Editor
{
  /// <summary>
  /// The enabled state of several UI features depends on whether the context entity is a graph view. This condition
  /// notifies listeners whenever the context entity is set or changed.
  /// </summary>
  class GraphViewContentCondition : SceneContentCondition
  {
    public GraphViewContentCondition(string id, SceneConditionDelegate condition) : base(id, condition)
    {
    }

    protected override void Bind(Scene scene)
    {
      base.Bind(scene);

      scene.ContextEntityChanged += new Scene.ContextEntityChangedEventHandler(OnContextEntityChanged);
    }

    protected override void UnBind(Scene scene)
    {
      // A fresh delegate instance still removes the handler because delegates compare equal by
      // target and method. Unsubscribing before base.UnBind reverses the order used in Bind.
      scene.ContextEntityChanged -= new Scene.ContextEntityChangedEventHandler(OnContextEntityChanged);

      base.UnBind(scene);
    }

    void OnContextEntityChanged(Entity oldContextEntity, Entity newContextEntity)
    {
      // Both entities are ignored, so every change triggers a full re-evaluation.
      Recalc();
    }
  }
}
