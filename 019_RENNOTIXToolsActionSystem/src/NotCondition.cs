/*
 * A condition whose state is always the inverse of its source, refreshed on each source change;
 * the id overload also registers it with ActionManager.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.ActionSystem
{
    public class NotCondition : Condition
    {
        public NotCondition(Condition source)
            : base()
        {
            this.source = source;

            source.Changed += source_Changed;

            // Set here so the state is correct before the source first changes.
            SetState(!(bool)source);
        }
        public NotCondition(string id, Condition source)
            : this(source)
        {
            Singleton<ActionManager>.Instance.RegisterCondition(id, this);
        }

        private void source_Changed(Condition sender) { SetState(!(bool)source); }

        private Condition source;
    }
}
