/*
 * Keeps an action-system condition in step with the engine view, so it is true only while both
 * move and angle snapping are enabled.
 */
using RENNOTIX.Tools.ActionSystem;

namespace RENNOTIX.Tools.Editor.Views.Engine
{
    public class SnappingCondition : Condition
    {
        private readonly EngineView engineView;

        internal SnappingCondition(EngineView engineView)
        {
            this.engineView           = engineView;
            engineView.AngleSnappingEnabledChanged += OnSnappingChanged;
            engineView.MoveSnappingEnabledChanged  += OnSnappingChanged;
        }

        private void OnSnappingChanged(bool newValue)
        {
            // The passed value is ignored because either toggle can trigger this handler, so both
            // settings are read again.
            SetState(engineView.GetMoveSnapping() && engineView.GetAngleSnapping());
        }
    }
}
