/*
 * A condition set directly through Value; a non-empty id registers it with ActionManager, whose
 * SetCondition casts back to this type.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.ActionSystem
{
    public class SimpleCondition : Condition, IObservableProperty<bool>, IReadOnlyObservableProperty<bool>, IObservableProperty
    {
        public SimpleCondition(string id)
            : base(false)
        {
            if (!string.IsNullOrEmpty(id))
                Singleton<ActionManager>.Instance.RegisterCondition(id, this);
        }
        public SimpleCondition(string id, bool state)
            : base(state)
        {
            if (!string.IsNullOrEmpty(id))
                Singleton<ActionManager>.Instance.RegisterCondition(id, this);
        }

        /// <summary>
        /// Hides the base Value to add a setter that goes through SetState, so changes raise
        /// Changed.
        /// </summary>
        public new bool Value
        {
            get { return State; }
            set { SetState(value); }
        }
    }
}
